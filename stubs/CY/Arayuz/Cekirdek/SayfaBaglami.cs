// Üreticinin CY çatısının yerine geçen kod: sayfa bağlamı ve zengin sayfa sonucu.
namespace CY.Arayuz;

using System.Globalization;
using CY.Veri;

/// <summary>Her sayfaya / rapora verilen bağlam: sayfa adı ve metin parametreleri.</summary>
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
    /// <summary>Kabuğun verdiği yeniden çizici.</summary>
    public Action? Yenileyici { get; set; }

    public string? Al(string ad) => Parametreler.TryGetValue(ad, out var s) ? s : null;

    public T Al<T>(string ad, T varsayilan)
    {
        var s = Al(ad);
        if (s is null) return varsayilan;
        var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        object? x = t == typeof(string) ? s
            : t == typeof(long) ? (Cevir.SayisalMi(s) ? Cevir.Tam(s) : null)
            : t == typeof(int) ? (Cevir.SayisalMi(s) ? (int)Cevir.Tam(s) : null)
            : t == typeof(decimal) ? Tr.SayiCoz(s)
            : t == typeof(double) ? (double?)Tr.SayiCoz(s)
            : t == typeof(bool) ? Cevir.Bool(s)
            : t == typeof(DateTime) ? Cevir.Tarih(s)
            : null;
        return x is T v ? v : varsayilan;
    }

    public long Tam(string ad) => Cevir.Tam(Al(ad));
    public void Yenile() => Yenileyici?.Invoke();

    /// <summary>Anonim nesne ya da sözlükten sayfa parametreleri (değişmez kültürle metne çevrilir).</summary>
    public static Dictionary<string, string> Parametrele(object? p)
    {
        var d = new Dictionary<string, string>(StringComparer.Ordinal);
        switch (p)
        {
            case null: break;
            case IEnumerable<KeyValuePair<string, string>> s: foreach (var (k, v) in s) d[k] = v; break;
            case IEnumerable<KeyValuePair<string, object?>> s3: foreach (var (k, v) in s3) if (v != null) d[k] = Cevir.Metin(v); break;
            default:
                foreach (var pr in p.GetType().GetProperties())
                    if (pr.GetIndexParameters().Length == 0 && pr.GetValue(p) is { } v)
                        d[pr.Name] = v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString() ?? "";
                break;
        }
        return d;
    }
}

/// <summary>Sayfanın zengin sonucu: içerik, başlık, alt başlık ve üst çubuk eylemleri.</summary>
public class SayfaIcerigi
{
    public SayfaIcerigi(object icerik, string? baslik = null) { Icerik = icerik; Baslik = baslik; }
    public object Icerik { get; }
    public string? Baslik { get; init; }
    public string? AltBaslik { get; init; }
    public List<object> Aksiyonlar { get; } = [];
}
