// Üreticinin CY çatısının yerine geçen kod: belge içeriği (parçaların sıralı listesi) ve belge yazıcısı.
namespace CY.Belge;

using System.Text;

/// <summary>Belge parçalarını sırayla toplayan içerik; IkiSutun ve Kutu geri çağrılarına da bu verilir.</summary>
public class BelgeIcerigi
{
    internal List<Parca> Parcalar { get; } = [];

    internal void Ekle(Parca parca) => Parcalar.Add(parca);

    public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> satirlar) =>
        Ekle(new TanimParca(satirlar.Select(s => (s.Etiket ?? "", s.Deger ?? "")).ToList()));

    public void Bolum(string baslik) => Ekle(new BolumParca(baslik ?? ""));

    public void Tablo(IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IReadOnlyCollection<int>? saglar = null,
                      IReadOnlyList<string>? toplamSatiri = null, IReadOnlyList<float>? genislikler = null) =>
        Ekle(new TabloParca(basliklar.ToList(), satirlar.Select(s => (IReadOnlyList<string>)s.ToList()).ToList(),
                            (saglar ?? []).ToHashSet(), toplamSatiri?.ToList(), genislikler?.ToList()));
}

/// <summary>Belge yazıcısı: üst bilgi ve tüm parçalar; DisaAktar.Pdf bunu A4 PDF'e çizer.</summary>
public class BelgeYazici : BelgeIcerigi
{
    /// <summary>Üst bilgisi olmayan boş belge.</summary>
    public BelgeYazici() { }

    /// <summary>İşletme bilgisi, başlık, alt başlık ve tarih taşıyan üst bilgiyle başlayan belge.</summary>
    public BelgeYazici(string firma, string baslik, string? altBaslik, string tarih, string? adres = null, string? telefon = null)
    {
        Firma = firma;
        Baslik = baslik;
        Ekle(new UstParca(firma, adres, telefon, baslik, altBaslik, tarih));
    }

    public string Firma { get; } = "";
    public string Baslik { get; } = "";

    public void IkiSutun(Action<BelgeIcerigi> sol, Action<BelgeIcerigi> sag)
    {
        var s = new BelgeIcerigi();
        var g = new BelgeIcerigi();
        sol(s);
        sag(g);
        Ekle(new IkiSutunParca(s.Parcalar, g.Parcalar));
    }

    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar) =>
        Ekle(new ToplamlarParca(satirlar.Select(s => (s.Etiket ?? "", s.Deger ?? "")).ToList()));

    public void Not(string metin) => Ekle(new NotParca(metin ?? ""));

    public void Paragraf(string metin) => Ekle(new ParagrafParca(metin ?? ""));

    public void UzunMetin(string baslik, string metin) => Ekle(new UzunMetinParca(baslik ?? "", metin ?? ""));

    public void Kutu(string baslik, Action<BelgeIcerigi> icerik)
    {
        var k = new BelgeIcerigi();
        icerik(k);
        Ekle(new KutuParca(baslik ?? "", k.Parcalar));
    }

    public void Kutu(string baslik, IReadOnlyList<string> satirlar) => Ekle(KutuParca.Satirlardan(baslik, satirlar));

    public void Kutular(params KutuIcerigi[] kutular) =>
        Ekle(new KutularParca(kutular.Select(k => KutuParca.Satirlardan(k.Baslik, k.Satirlar)).ToList()));

    public void Imzalar(params Imza[] imzalar) => Ekle(new ImzalarParca(imzalar.ToList()));

    /// <summary>Belgenin düz metin hâli (** işaretleri atılır); sınama ve hata ayıklama için.</summary>
    public string Metin()
    {
        var sb = new StringBuilder();
        DuzMetin.Yaz(sb, Parcalar, "");
        return sb.ToString();
    }

    public override string ToString() => Metin();
}

public record KutuIcerigi(string Baslik, IReadOnlyList<string> Satirlar);

public record Imza(string Baslik, string? Ad = null)
{
    public static implicit operator Imza(string baslik) => new(baslik);
}
