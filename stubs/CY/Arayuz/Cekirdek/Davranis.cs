// Üreticinin CY çatısının yerine geçen kod: sektörün kaydettiği davranışların (kurallar, sayfalar, belgeler…) deposu.
namespace CY.Arayuz;

using CY.Belge;
using CY.Veri;

/// <summary>Sektörün davranışları: kayıt kuralları, sanal alanlar, sayfalar, raporlar, belgeler, pano kartları, demo ve öz denetimler.</summary>
public class Davranis
{
    private readonly Dictionary<string, List<(string Alan, Func<Kayit, Uygulama, object?> Hesap)>> sanal = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<(string Alan, Func<Uygulama, object?> Deger)>> varsayilan = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>>> once = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> sonra = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Action<Kayit, Uygulama>>> silOnce = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Action<Kayit, Uygulama>>> silSonra = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Func<Uygulama, Kosul?>>> listeKosul = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Func<Kayit, Uygulama, object?>> detay = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Func<Kayit, Uygulama, string?>> satirRengi = new(StringComparer.Ordinal);
    private readonly Dictionary<(string, int), Func<Kayit, Uygulama, bool>> islemKosulu = new();
    private readonly Dictionary<string, Func<Kayit, Uygulama, bool>> belgeKosulu = new(StringComparer.Ordinal);
    private readonly OrderedDictionary<string, Func<Uygulama, SayfaBaglami, object?>> sayfalar = new(StringComparer.Ordinal);
    private readonly OrderedDictionary<string, Func<Uygulama, SayfaBaglami, object?>> raporlar = new(StringComparer.Ordinal);
    private readonly OrderedDictionary<string, Action<BelgeYazici, Kayit, Uygulama>> belgeler = new(StringComparer.Ordinal);
    private readonly List<(int Sira, Func<Uygulama, object?> Ciz)> pano = [];
    private readonly List<(string Ad, Action<Uygulama> Calistir)> testler = [];

    private static void Ekle<T>(Dictionary<string, List<T>> d, string anahtar, T deger)
    {
        if (!d.TryGetValue(anahtar, out var l)) d[anahtar] = l = [];
        l.Add(deger);
    }
    private static IReadOnlyList<T> Al<T>(Dictionary<string, List<T>> d, string anahtar) => d.TryGetValue(anahtar, out var l) ? l : [];

    // ---------------- kayıt (sektörün çağırdığı) ----------------
    public void Sanal(string varlik, string alan, Func<Kayit, Uygulama, object?> hesap) => Ekle(sanal, varlik, (alan, hesap));
    public void Varsayilan(string varlik, string alan, Func<Uygulama, object?> deger) => Ekle(varsayilan, varlik, (alan, deger));
    public void KaydetOnce(string varlik, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> fn) => Ekle(once, varlik, fn);
    public void KaydetSonra(string varlik, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> fn) => Ekle(sonra, varlik, fn);
    public void SilOnce(string varlik, Action<Kayit, Uygulama> fn) => Ekle(silOnce, varlik, fn);
    public void SilSonra(string varlik, Action<Kayit, Uygulama> fn) => Ekle(silSonra, varlik, fn);
    public void DetayEk(string varlik, Func<Kayit, Uygulama, object?> fn) => detay[varlik] = fn;
    public void SatirRengi(string varlik, Func<Kayit, Uygulama, string?> fn) => satirRengi[varlik] = fn;
    public void IslemKosulu(string varlik, int sira, Func<Kayit, Uygulama, bool> fn) => islemKosulu[(varlik, sira)] = fn;
    public void ListeKosul(string varlik, Func<Uygulama, Kosul?> fn) => Ekle(listeKosul, varlik, fn);
    public void PanoOzel(int sira, Func<Uygulama, object?> fn) { pano.Add((sira, fn)); pano.Sort((a, b) => a.Sira.CompareTo(b.Sira)); }
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object?> fn) => raporlar[ad] = fn;
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> fn) => belgeKosulu[belge] = fn;
    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> fn) => belgeler[belge] = fn;
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object?> ciz) => sayfalar[ad] = ciz;
    public void Demo(Action<Uygulama> yukle) => DemoYukle = yukle;
    /// <summary>Öz denetim kaydı (test kipinde Baslat.Testler çalıştırır).</summary>
    public void Test(string ad, Action<Uygulama> test) => testler.Add((ad, test));

    // ---------------- okuma (çatının kullandığı) ----------------
    public IReadOnlyDictionary<string, Func<Uygulama, SayfaBaglami, object?>> Sayfalar => sayfalar;
    public IReadOnlyDictionary<string, Func<Uygulama, SayfaBaglami, object?>> Raporlar => raporlar;
    public IReadOnlyDictionary<string, Action<BelgeYazici, Kayit, Uygulama>> Belgeler => belgeler;
    /// <summary>Belge bu kayıt için sunulabilir mi (BelgeKosulu yoksa true).</summary>
    public bool BelgeUygun(string belge, Kayit k, Uygulama app) => !belgeKosulu.TryGetValue(belge, out var fn) || fn(k, app);
    public IReadOnlyList<(int Sira, Func<Uygulama, object?> Ciz)> PanoKartlari => pano;
    /// <summary>Kayıt formuna eklenecek ayrıntı paneli; yoksa null.</summary>
    public object? Detay(string varlik, Kayit k, Uygulama app) => detay.TryGetValue(varlik, out var fn) ? fn(k, app) : null;
    public string? SatirRengiBul(string varlik, Kayit k, Uygulama app) => satirRengi.TryGetValue(varlik, out var fn) ? fn(k, app) : null;
    /// <summary>Modeldeki sira'ncı kayıt işlemi bu kayıtta sunulabilir mi (IslemKosulu yoksa true).</summary>
    public bool IslemUygun(string varlik, int sira, Kayit k, Uygulama app) => !islemKosulu.TryGetValue((varlik, sira), out var fn) || fn(k, app);
    public Action<Uygulama>? DemoYukle { get; private set; }
    public IReadOnlyList<(string Ad, Action<Uygulama> Calistir)> Testler => testler;

    internal IReadOnlyList<(string Alan, Func<Kayit, Uygulama, object?> Hesap)> SanalAlanlar(string varlik) => Al(sanal, varlik);
    internal IReadOnlyList<(string Alan, Func<Uygulama, object?> Deger)> VarsayilanKurallari(string varlik) => Al(varsayilan, varlik);
    internal IReadOnlyList<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>> OnceKurallari(string varlik) => Al(once, varlik);
    internal IReadOnlyList<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>> SonraKurallari(string varlik) => Al(sonra, varlik);
    internal IReadOnlyList<Action<Kayit, Uygulama>> SilOnceKurallari(string varlik) => Al(silOnce, varlik);
    internal IReadOnlyList<Action<Kayit, Uygulama>> SilSonraKurallari(string varlik) => Al(silSonra, varlik);
    internal IReadOnlyList<Func<Uygulama, Kosul?>> ListeKosullari(string varlik) => Al(listeKosul, varlik);
}
