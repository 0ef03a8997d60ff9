// Üreticinin CY çatısının yerine geçen kod: CY.Veri iskeleti (gövdeler veri bölümünde doldurulur).
namespace CY.Veri;

using System.Collections;

public class Kayit : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly Dictionary<string, object?> d = new(StringComparer.Ordinal);
    public object? this[string alan] { get => d.TryGetValue(alan, out var v) ? v : null; set => d[alan] = value; }
    public int Count => d.Count;
    public IEnumerable<string> Keys => d.Keys;
    public bool ContainsKey(string alan) => d.ContainsKey(alan);
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => d.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public long Id => Tam("id");
    public string Metin(string alan) => throw new NotImplementedException();
    public string? MetinVeyaNull(string alan) => throw new NotImplementedException();
    public long Tam(string alan) => throw new NotImplementedException();
    public long? TamVeyaNull(string alan) => throw new NotImplementedException();
    public decimal Ondalik(string alan) => throw new NotImplementedException();
    public decimal? OndalikVeyaNull(string alan) => throw new NotImplementedException();
    public bool Bos(string alan) => throw new NotImplementedException();
    public bool Var(string alan) => throw new NotImplementedException();
    public Kayit Birlestir(Kayit diger) => throw new NotImplementedException();
}

public class Kosul : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly List<KeyValuePair<string, object?>> l = [];
    public object? this[string alan] { set => l.Add(new(alan, value)); }
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => l.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Hata : Exception { public Hata(string mesaj) : base(mesaj) { } }

public class DogrulamaHatasi : Hata
{
    public DogrulamaHatasi(IReadOnlyDictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) => Hatalar = hatalar;
    public IReadOnlyDictionary<string, string> Hatalar { get; }
}

public class KaydetSecenek
{
    public bool Sessiz { get; set; }
    public bool Denetim { get; set; } = true;
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
}

public class Uygulama
{
    public Db Db => throw new NotImplementedException();
    public Kimlik Kimlik => throw new NotImplementedException();
    public Motor Motor => throw new NotImplementedException();
    public Posta Posta => throw new NotImplementedException();
    public Tanim Tanim => throw new NotImplementedException();
    public bool TestKipi { get; set; }
    public CY.Arayuz.Davranis Davranis => throw new NotImplementedException();
    public CY.Arayuz.ArayuzSektoru Sektor => throw new NotImplementedException();
    public event Action<string, string>? Bildirildi;
    public bool GirisYap(string eposta, string sifre) => throw new NotImplementedException();
    public void CikisYap() => throw new NotImplementedException();
    public Kayit? Bul(string varlik, long id) => throw new NotImplementedException();
    public long Kaydet(string varlik, Kayit kayit, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? kimin = null) => throw new NotImplementedException();
    public void Sil(string varlik, long id) => throw new NotImplementedException();
    public List<Kayit> Listele(string varlik, Kosul? kosul = null, string? orderBy = null, int? limit = null) => throw new NotImplementedException();
    public List<Kayit> Kalemler(string varlik, long ustId) => throw new NotImplementedException();
    public VarlikTanim Varlik(string ad) => throw new NotImplementedException();
    public void Bildir(string tur, string mesaj) => Bildirildi?.Invoke(tur, mesaj);
    public T SektorAyar<T>(string anahtar, T varsayilan) => throw new NotImplementedException();
    public long SektorAyarTam(string anahtar, long varsayilan) => throw new NotImplementedException();
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => throw new NotImplementedException();
    public string SektorAyarMetin(string anahtar, string varsayilan) => throw new NotImplementedException();
    public bool SektorAyarBool(string anahtar, bool varsayilan) => throw new NotImplementedException();
    public string? Ayar(string anahtar, string? varsayilan = null) => throw new NotImplementedException();
    public T? Ayar<T>(string anahtar, T varsayilan) => throw new NotImplementedException();
    public void AyarYaz(string anahtar, string deger) => throw new NotImplementedException();
    public string Goster(string varlik, string alan, object? deger) => throw new NotImplementedException();
    public string GorunumAdi(string varlik, long id) => throw new NotImplementedException();
    public void KayitEkle(string islem, string varlik, long? id, string aciklama) => throw new NotImplementedException();
    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol, string? telefon = null) => throw new NotImplementedException();
    public string KullaniciAdi(long? id) => throw new NotImplementedException();
}

public class Db
{
    public long DegerTam(string sql, params object?[] p) => throw new NotImplementedException();
    public decimal DegerOndalik(string sql, params object?[] p) => throw new NotImplementedException();
    public string? DegerMetin(string sql, params object?[] p) => throw new NotImplementedException();
    public object? Deger(string sql, params object?[] p) => throw new NotImplementedException();
    public Kayit? Satir(string sql, params object?[] p) => throw new NotImplementedException();
    public List<Kayit> Satirlar(string sql, params object?[] p) => throw new NotImplementedException();
    public List<long> KolonTam(string sql, params object?[] p) => throw new NotImplementedException();
    public void Sorgu(string sql, params object?[] p) => throw new NotImplementedException();
    public void Guncelle(string tablo, Kayit degerler, long id) => throw new NotImplementedException();
    public void Ekle(string tablo, Kayit degerler) => throw new NotImplementedException();
    public T Islem<T>(Func<T> islem) => throw new NotImplementedException();
    public string AyIfadesi(string kolon) => throw new NotImplementedException();
}

public class Motor
{
    public void FormulHesapla(VarlikTanim varlik, Kayit kayit) => throw new NotImplementedException();
    public void OnbellekTemizle() => throw new NotImplementedException();
}

public class Posta
{
    public IReadOnlyList<string> Alicilar(string? rol) => throw new NotImplementedException();
    public void GonderArkaPlanda(IReadOnlyList<string> alicilar, string konu, string html, string kategori, object? ek) => throw new NotImplementedException();
}

public class Tanim
{
    public string Ad => throw new NotImplementedException();
    public IReadOnlyDictionary<string, AlanTanim> Ayarlar => throw new NotImplementedException();
    public IReadOnlyDictionary<string, VarlikTanim> Varliklar => throw new NotImplementedException();
}

public class VarlikIslemi
{
    public string Etiket { get; init; } = "";
    public string? Ikon { get; init; }
    public string Sayfa { get; init; } = "";
    public string Parametre { get; init; } = "id";
}

public class VarlikTanim
{
    public string Ad { get; init; } = "";
    public string Etiket { get; init; } = "";
    public string Cogul { get; init; } = "";
    public IReadOnlyDictionary<string, AlanTanim> Alanlar => throw new NotImplementedException();
    public AlanTanim? Alan(string ad) => throw new NotImplementedException();
    public string? GorunumAlani { get; init; }
    public string? KalemTablosu { get; init; }
    public string? KalemBag { get; init; }
    public IReadOnlyList<string> Belgeler { get; init; } = [];
    public IReadOnlyList<VarlikIslemi> Islemler { get; init; } = [];
}

public class AlanTanim
{
    public string Ad { get; init; } = "";
    public string Etiket { get; init; } = "";
    public string Tur { get; init; } = "metin";
    public string? Tablo { get; init; }
    public bool Zorunlu { get; init; }
    public object? Varsayilan { get; init; }
    public OrderedDictionary<string, string>? Secenekler { get; init; }
    public IReadOnlyDictionary<string, string>? Renkler { get; init; }
    public string? Formul { get; init; }
    public string? Toplam { get; init; }
    public bool Hesaplanan => Formul != null || Toplam != null;
}

public class Kimlik
{
    public string Rol => throw new NotImplementedException();
    public Kayit? Kullanici => throw new NotImplementedException();
    public bool Yonetici => throw new NotImplementedException();
    public long? KullaniciId => throw new NotImplementedException();
    public bool RolIzinli(params string[] roller) => throw new NotImplementedException();
    public bool Izin(string varlik, string islem) => throw new NotImplementedException();
    public static bool SifreDogrula(string sifre, string? ozet) => throw new NotImplementedException();
    public static string SifreOzeti(string sifre) => throw new NotImplementedException();
}

public static class Cevir
{
    public static string Metin(object? d) => throw new NotImplementedException();
    public static DateTime? Tarih(object? d) => throw new NotImplementedException();
    public static bool SayisalMi(object? d) => throw new NotImplementedException();
    public static long Tam(object? d) => throw new NotImplementedException();
    public static decimal Ondalik(object? d) => throw new NotImplementedException();
    public static bool Bos(object? d) => throw new NotImplementedException();
    public static bool NullVeyaBos(object? d) => throw new NotImplementedException();
    public static bool Bool(object? d) => throw new NotImplementedException();
}

public static class Tr
{
    public static string ParaBicim(this object? deger, string? sembol = null) => throw new NotImplementedException();
    public static string SayiKisa(this object? deger, int basamak = 2) => throw new NotImplementedException();
    public static string SayiBicim(object? deger) => throw new NotImplementedException();
    public static string TarihBicim(this object? deger) => throw new NotImplementedException();
    public static string TarihSaatBicim(this object? deger) => throw new NotImplementedException();
    public static string TelefonBicim(this string? telefon) => throw new NotImplementedException();
    public static string TelefonUluslararasi(string telefon) => throw new NotImplementedException();
    public static string Kisalt(this string metin, int uzunluk) => throw new NotImplementedException();
    public static string Yaziyla(this decimal tutar) => throw new NotImplementedException();
    public static string Bugun() => throw new NotImplementedException();
    public static string Simdi() => throw new NotImplementedException();
    public static string AyBasi(DateTime? tarih = null) => throw new NotImplementedException();
    public static string AyAdi(int ay) => throw new NotImplementedException();
    public static int GunFarki(string bas, string bit) => throw new NotImplementedException();
    public static string AltMetin(string metin, int bas, int uzunluk) => throw new NotImplementedException();
    public static string TarihEkle(string tarih, int miktar, string birim) => throw new NotImplementedException();
    public static int IsoGun(DateTime tarih) => throw new NotImplementedException();
    public static decimal? SayiCoz(object? deger) => throw new NotImplementedException();
    public static string TrKucuk(string metin) => throw new NotImplementedException();
    public static string TrBuyuk(string metin) => throw new NotImplementedException();
    public static string H(string metin) => throw new NotImplementedException();
}

public static class Saat
{
    public static DateTime Simdi => throw new NotImplementedException();
    public static DateTime Bugun => throw new NotImplementedException();
    public static IDisposable Sabitle(DateTime an) => throw new NotImplementedException();
}

public static class Alan
{
    public static string? TarihCoz(string metin) => throw new NotImplementedException();
    public static string TelefonCoz(string metin) => throw new NotImplementedException();
}

public static class Demo
{
    public static string Vkn() => throw new NotImplementedException();
    public static string Tckn() => throw new NotImplementedException();
    public static string Telefon() => throw new NotImplementedException();
    public static string Iban() => throw new NotImplementedException();
    public static int Sayi(int min, int max) => throw new NotImplementedException();
    public static T Sec<T>(IReadOnlyList<T> liste) => throw new NotImplementedException();
    public static bool Olasilik(int yuzde) => throw new NotImplementedException();
}
