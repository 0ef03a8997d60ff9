// Üreticinin CY çatısının yerine geçen kod: CY.Arayuz'un WPF'siz parçalarının iskeleti.
namespace CY.Arayuz;

using CY.Belge;
using System.IO;
using CY.Veri;

public class Marka
{
    public string Ad { get; init; } = "";
    public string AsciiAd { get; init; } = "";
    public string UrunKodu { get; init; } = "";
    public string Sektor { get; init; } = "";
    public string Slogan { get; init; } = "";
    public string Renk { get; init; } = "";
    public string Ikon { get; init; } = "";
    public string Surum { get; init; } = "";
    public IReadOnlyList<string> GirisMaddeleri { get; init; } = [];
}

public record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public abstract string GirisBasligi { get; }
    public abstract string SektorSatiri { get; }
    public abstract string FirmaEtiketi { get; }
    public abstract string FirmaOrnegi { get; }
    public abstract string DemoFirmaAdi { get; }
    public abstract void Davranislar(Davranis d);
    public abstract IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app);
    public virtual string ModelKaynagi => Marka.AsciiAd + ".model.json";
}

public class Davranis
{
    public void Sanal(string varlik, string alan, Func<Kayit, Uygulama, object?> hesap) => throw new NotImplementedException();
    public void Varsayilan(string varlik, string alan, Func<Uygulama, object?> deger) => throw new NotImplementedException();
    public void KaydetOnce(string varlik, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> fn) => throw new NotImplementedException();
    public void KaydetSonra(string varlik, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> fn) => throw new NotImplementedException();
    public void SilOnce(string varlik, Action<Kayit, Uygulama> fn) => throw new NotImplementedException();
    public void SilSonra(string varlik, Action<Kayit, Uygulama> fn) => throw new NotImplementedException();
    public void DetayEk(string varlik, Func<Kayit, Uygulama, object?> fn) => throw new NotImplementedException();
    public void SatirRengi(string varlik, Func<Kayit, Uygulama, string?> fn) => throw new NotImplementedException();
    public void IslemKosulu(string varlik, int sira, Func<Kayit, Uygulama, bool> fn) => throw new NotImplementedException();
    public void ListeKosul(string varlik, Func<Uygulama, Kosul?> fn) => throw new NotImplementedException();
    public void PanoOzel(int sira, Func<Uygulama, object?> fn) => throw new NotImplementedException();
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object?> fn) => throw new NotImplementedException();
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> fn) => throw new NotImplementedException();
    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> fn) => throw new NotImplementedException();
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object?> ciz) => throw new NotImplementedException();
    public void Demo(Action<Uygulama> yukle) => throw new NotImplementedException();
    public void Test(string ad, Action<Uygulama> test) => throw new NotImplementedException();

    public IReadOnlyDictionary<string, Func<Uygulama, SayfaBaglami, object?>> Sayfalar => throw new NotImplementedException();
    public IReadOnlyDictionary<string, Func<Uygulama, SayfaBaglami, object?>> Raporlar => throw new NotImplementedException();
    public IReadOnlyDictionary<string, Action<BelgeYazici, Kayit, Uygulama>> Belgeler => throw new NotImplementedException();
    public bool BelgeUygun(string belge, Kayit k, Uygulama app) => throw new NotImplementedException();
    public IReadOnlyList<(int Sira, Func<Uygulama, object?> Ciz)> PanoKartlari => throw new NotImplementedException();
    public object? Detay(string varlik, Kayit k, Uygulama app) => throw new NotImplementedException();
    public string? SatirRengiBul(string varlik, Kayit k, Uygulama app) => throw new NotImplementedException();
    public bool IslemUygun(string varlik, int sira, Kayit k, Uygulama app) => throw new NotImplementedException();
    public Action<Uygulama>? DemoYukle => throw new NotImplementedException();
    public IReadOnlyList<(string Ad, Action<Uygulama> Calistir)> Testler => throw new NotImplementedException();
}

public class SayfaBaglami
{
    public SayfaBaglami(Uygulama app, string ad, IDictionary<string, string>? parametreler = null)
    {
        App = app; Ad = ad;
        Parametreler = parametreler is null ? new(StringComparer.Ordinal) : new(parametreler, StringComparer.Ordinal);
    }
    public Uygulama App { get; }
    public string Ad { get; }
    public Dictionary<string, string> Parametreler { get; }
    public Action? Yenileyici { get; set; }
    public string? Al(string ad) => throw new NotImplementedException();
    public T Al<T>(string ad, T varsayilan) => throw new NotImplementedException();
    public long Tam(string ad) => throw new NotImplementedException();
    public void Yenile() => Yenileyici?.Invoke();
}

public class SayfaIcerigi
{
    public SayfaIcerigi(object icerik, string? baslik = null) { Icerik = icerik; Baslik = baslik; }
    public object Icerik { get; }
    public string? Baslik { get; init; }
    public string? AltBaslik { get; init; }
    public List<object> Aksiyonlar { get; } = [];
}

public class TabloSutunu
{
    public TabloSutunu(string baslik, bool sag = false, string oran = "*", double minGenislik = 0, bool kaydir = false)
    { Baslik = baslik; Sag = sag; Oran = oran; MinGenislik = minGenislik; Kaydir = kaydir; }
    public string Baslik { get; }
    public bool Sag { get; }
    public string Oran { get; }
    public double MinGenislik { get; }
    public bool Kaydir { get; }
    public static implicit operator TabloSutunu(string tanim) => throw new NotImplementedException();
}

public record SecimOgesi(string Deger, string Metin);

public enum AlanGenisligi { Yarim, Tam }

public static class KayitIslemleri
{
    public static bool Sessiz { get; set; }
    public static event Action<string, long>? Duyuruldu;
    public static void Duyur(string varlik, long id = 0) => Duyuruldu?.Invoke(varlik, id);
}

public static partial class Baslat
{
    public static Uygulama Ac(ArayuzSektoru sektor, string dosya, string? yoneticiAdi = null, string? eposta = null, string? sifre = null) => throw new NotImplementedException();
    public static void DemoYukle(Uygulama app) => throw new NotImplementedException();
    public static int Testler(ArayuzSektoru sektor, string dosya, TextWriter cikti) => throw new NotImplementedException();
}
