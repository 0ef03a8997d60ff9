// Üreticinin CY çatısının yerine geçen kod: sektörün veri modeli (tablolar, alanlar, ayarlar, roller) ve JSON'dan okunması.
namespace CY.Veri;

using System.Globalization;
using System.Text.Json;

/// <summary>Sektörün veri modeli: model dosyasından (JSON) okunur.</summary>
public class Tanim
{
    private Tanim() { }

    public string Ad { get; private init; } = "";
    public IReadOnlyDictionary<string, AlanTanim> Ayarlar { get; private init; } = new Dictionary<string, AlanTanim>();
    /// <summary>Tablolar, model sırasıyla.</summary>
    public IReadOnlyDictionary<string, VarlikTanim> Varliklar { get; private init; } = new Dictionary<string, VarlikTanim>();
    /// <summary>rol → (tablo ya da "*") → "oku" | "yaz".</summary>
    internal IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Roller { get; private init; } = new Dictionary<string, IReadOnlyDictionary<string, string>>();
    /// <summary>Sayfa ve rapor adlarının menü ve başlık etiketleri (modeldeki "etiketler").</summary>
    public IReadOnlyDictionary<string, string> Etiketler { get; private init; } = new Dictionary<string, string>();
    /// <summary>Çatının kullanıcı tablosu (sistem_kullanici): rol seçenekleri modeldeki rollerin etiketleridir.</summary>
    public VarlikTanim Kullanicilar { get; private init; } = null!;

    /// <summary>Modeldeki tablo ya da çatının kullanıcı tablosu; yoksa null.</summary>
    public VarlikTanim? VarlikBul(string ad) => Varliklar.TryGetValue(ad, out var v) ? v : ad == Kullanicilar.Ad ? Kullanicilar : null;

    /// <summary>Model dosyasının JSON metnini okur.</summary>
    public static Tanim Coz(string json)
    {
        using var belge = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        var kok = belge.RootElement;
        var ayarlar = new OrderedDictionary<string, AlanTanim>(StringComparer.Ordinal);
        if (kok.TryGetProperty("ayarlar", out var a) && a.ValueKind == JsonValueKind.Object)
            foreach (var p in a.EnumerateObject()) ayarlar[p.Name] = AlanOku(p.Name, p.Value);
        var roller = new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.Ordinal);
        var rolAdlari = new OrderedDictionary<string, string>(StringComparer.Ordinal);
        if (kok.TryGetProperty("roller", out var r) && r.ValueKind == JsonValueKind.Object)
            foreach (var p in r.EnumerateObject())
            {
                var izin = new Dictionary<string, string>(StringComparer.Ordinal);
                if (p.Value.TryGetProperty("izinler", out var iz) && iz.ValueKind == JsonValueKind.Object)
                    foreach (var i in iz.EnumerateObject()) izin[i.Name] = i.Value.GetString() ?? "";
                roller[p.Name] = izin;
                rolAdlari[p.Name] = Metin(p.Value, "etiket") ?? p.Name;
            }
        var tablolar = new OrderedDictionary<string, VarlikTanim>(StringComparer.Ordinal);
        if (kok.TryGetProperty("tablolar", out var t) && t.ValueKind == JsonValueKind.Object)
            foreach (var p in t.EnumerateObject()) tablolar[p.Name] = VarlikOku(p.Name, p.Value);
        var etiketler = new Dictionary<string, string>(StringComparer.Ordinal);
        if (kok.TryGetProperty("etiketler", out var et) && et.ValueKind == JsonValueKind.Object)
            foreach (var p in et.EnumerateObject()) etiketler[p.Name] = p.Value.GetString() ?? p.Name;
        return new Tanim { Ad = Metin(kok, "ad") ?? "", Ayarlar = ayarlar, Varliklar = tablolar, Roller = roller, Etiketler = etiketler, Kullanicilar = KullaniciTablosu(rolAdlari) };
    }

    /// <summary>sistem_kullanici'nın formda ve listede görünen alanları; şifre yalnız özet olarak saklanır (Uygulama.Kaydet).</summary>
    private static VarlikTanim KullaniciTablosu(OrderedDictionary<string, string> roller)
    {
        var alanlar = new OrderedDictionary<string, AlanTanim>(StringComparer.Ordinal)
        {
            ["ad"] = new() { Ad = "ad", Etiket = "Ad soyad", Zorunlu = true },
            ["eposta"] = new() { Ad = "eposta", Etiket = "E-posta", Zorunlu = true },
            ["rol"] = new() { Ad = "rol", Etiket = "Rol", Tur = "secim", Zorunlu = true, Secenekler = roller },
            ["telefon"] = new() { Ad = "telefon", Etiket = "Telefon", Tur = "telefon" },
            ["aktif"] = new() { Ad = "aktif", Etiket = "Aktif", Tur = "evet_hayir", Varsayilan = 1L },
            ["sifre_ozet"] = new() { Ad = "sifre_ozet", Etiket = "Şifre (değiştirmek için yazın)", Tur = "sifre", Zorunlu = true },
        };
        return new VarlikTanim(alanlar) { Ad = "sistem_kullanici", Etiket = "Kullanıcı", Cogul = "Kullanıcılar", GorunumAlani = "ad", Liste = ["ad", "eposta", "rol", "telefon", "aktif"] };
    }

    private static VarlikTanim VarlikOku(string ad, JsonElement e)
    {
        var alanlar = new OrderedDictionary<string, AlanTanim>(StringComparer.Ordinal);
        if (e.TryGetProperty("alanlar", out var a) && a.ValueKind == JsonValueKind.Object)
            foreach (var p in a.EnumerateObject()) alanlar[p.Name] = AlanOku(p.Name, p.Value);
        string? kalemTablo = null, kalemBag = null, numaraAlan = null, numaraOnek = null;
        if (e.TryGetProperty("kalem", out var k) && k.ValueKind == JsonValueKind.Object) { kalemTablo = Metin(k, "tablo"); kalemBag = Metin(k, "bag"); }
        if (e.TryGetProperty("numara", out var n) && n.ValueKind == JsonValueKind.Object) { numaraAlan = Metin(n, "alan"); numaraOnek = Metin(n, "onek"); }
        var belgeler = new List<string>();
        if (e.TryGetProperty("belgeler", out var b) && b.ValueKind == JsonValueKind.Array)
            foreach (var x in b.EnumerateArray()) if (x.GetString() is { } s) belgeler.Add(s);
        var liste = new List<string>();
        if (e.TryGetProperty("liste", out var l) && l.ValueKind == JsonValueKind.Array)
            foreach (var x in l.EnumerateArray()) if (x.GetString() is { } s) liste.Add(s);
        var sanal = new OrderedDictionary<string, AlanTanim>(StringComparer.Ordinal);
        if (e.TryGetProperty("sanal", out var sa) && sa.ValueKind == JsonValueKind.Object)
            foreach (var p in sa.EnumerateObject()) sanal[p.Name] = AlanOku(p.Name, p.Value);
        var islemler = new List<VarlikIslemi>();
        if (e.TryGetProperty("islemler", out var i) && i.ValueKind == JsonValueKind.Array)
            foreach (var x in i.EnumerateArray())
                islemler.Add(new VarlikIslemi { Etiket = Metin(x, "etiket") ?? "", Ikon = Metin(x, "ikon"), Sayfa = Metin(x, "sayfa") ?? "", Parametre = Metin(x, "parametre") ?? "id" });
        return new VarlikTanim(alanlar)
        {
            Ad = ad,
            Etiket = Metin(e, "etiket") ?? ad,
            Cogul = Metin(e, "cogul") ?? Metin(e, "etiket") ?? ad,
            Ikon = Metin(e, "ikon"),
            GorunumAlani = Metin(e, "gorunum"),
            KalemTablosu = kalemTablo,
            KalemBag = kalemBag,
            NumaraAlani = numaraAlan,
            NumaraOneki = numaraOnek,
            Belgeler = belgeler,
            Islemler = islemler,
            Liste = liste,
            Sanal = sanal
        };
    }

    private static AlanTanim AlanOku(string ad, JsonElement e)
    {
        OrderedDictionary<string, string>? secenekler = null;
        if (e.TryGetProperty("secenekler", out var s) && s.ValueKind == JsonValueKind.Object)
        {
            secenekler = new(StringComparer.Ordinal);
            foreach (var p in s.EnumerateObject()) secenekler[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()! : p.Value.ToString();
        }
        Dictionary<string, string>? renkler = null;
        if (e.TryGetProperty("renkler", out var r) && r.ValueKind == JsonValueKind.Object)
        {
            renkler = new(StringComparer.Ordinal);
            foreach (var p in r.EnumerateObject()) renkler[p.Name] = p.Value.GetString() ?? "";
        }
        var tur = Metin(e, "tur") ?? "metin";
        var varsayilan = e.TryGetProperty("varsayilan", out var v) ? Deger(v) : null;
        if (tur == "evet_hayir") varsayilan = varsayilan is null ? 0L : Cevir.Bool(varsayilan) ? 1L : 0L;
        return new AlanTanim
        {
            Ad = ad,
            Etiket = Metin(e, "etiket") ?? ad,
            Tur = tur,
            Tablo = Metin(e, "tablo"),
            Zorunlu = e.TryGetProperty("zorunlu", out var z) && z.ValueKind == JsonValueKind.True,
            Gizli = e.TryGetProperty("gizli", out var g) && g.ValueKind == JsonValueKind.True,
            Varsayilan = varsayilan,
            Secenekler = secenekler,
            Renkler = renkler,
            Formul = Metin(e, "formul"),
            Toplam = Metin(e, "toplam")
        };
    }

    private static string? Metin(JsonElement e, string ad)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static object? Deger(JsonElement v) => v.ValueKind switch
    {
        JsonValueKind.String => v.GetString(),
        JsonValueKind.True => 1L,
        JsonValueKind.False => 0L,
        JsonValueKind.Number => v.TryGetInt64(out var l) ? l : decimal.Parse(v.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture),
        _ => null
    };
}

/// <summary>Bir tablo (varlık) tanımı.</summary>
public class VarlikTanim
{
    private readonly OrderedDictionary<string, AlanTanim> alanlar;
    internal VarlikTanim(OrderedDictionary<string, AlanTanim> alanlar) => this.alanlar = alanlar;

    public string Ad { get; init; } = "";
    public string Etiket { get; init; } = "";
    public string Cogul { get; init; } = "";
    internal string? Ikon { get; init; }
    /// <summary>Alanlar, model sırasıyla (çatının id / olusturma / guncelleme / olusturan_id sütunları hariç).</summary>
    public IReadOnlyDictionary<string, AlanTanim> Alanlar => alanlar;
    public AlanTanim? Alan(string ad) => alanlar.TryGetValue(ad, out var a) ? a : null;
    public string? GorunumAlani { get; init; }
    public string? KalemTablosu { get; init; }
    public string? KalemBag { get; init; }
    internal string? NumaraAlani { get; init; }
    internal string? NumaraOneki { get; init; }
    public IReadOnlyList<string> Belgeler { get; init; } = [];
    public IReadOnlyList<VarlikIslemi> Islemler { get; init; } = [];
    /// <summary>Kayıt listesinin sütunları (model ya da sanal alan adları); boşsa ilk alanlar.</summary>
    public IReadOnlyList<string> Liste { get; init; } = [];
    /// <summary>Davranis.Sanal ile hesaplanan alanların modeldeki etiket ve türü; salt okunur gösterilir.</summary>
    public IReadOnlyDictionary<string, AlanTanim> Sanal { get; init; } = new Dictionary<string, AlanTanim>();
}

/// <summary>Kayıt işlemi: sayfa <see cref="Sayfa"/>, <see cref="Parametre"/> = kayıt id ile açılır.</summary>
public class VarlikIslemi
{
    public string Etiket { get; init; } = "";
    public string? Ikon { get; init; }
    public string Sayfa { get; init; } = "";
    public string Parametre { get; init; } = "id";
}

/// <summary>Alan tanımı.</summary>
public class AlanTanim
{
    public string Ad { get; init; } = "";
    public string Etiket { get; init; } = "";
    public string Tur { get; init; } = "metin";
    public string? Tablo { get; init; }
    public bool Zorunlu { get; init; }
    /// <summary>Yalnız kurallarca yazılan alan (ör. PIN özeti): formda ve listede gösterilmez.</summary>
    public bool Gizli { get; init; }
    public object? Varsayilan { get; init; }
    public OrderedDictionary<string, string>? Secenekler { get; init; }
    public IReadOnlyDictionary<string, string>? Renkler { get; init; }
    public string? Formul { get; init; }
    public string? Toplam { get; init; }
    public bool Hesaplanan => Formul != null || Toplam != null;

    /// <summary>SQL sütun türü: INTEGER, REAL ya da TEXT.</summary>
    internal string SqlTur => SqlTuru(Tur);
    internal static string SqlTuru(string tur) => tur switch
    {
        "tam" or "evet_hayir" or "baglanti" => "INTEGER",
        "ondalik" or "para" or "yuzde" => "REAL",
        _ => "TEXT"
    };
}
