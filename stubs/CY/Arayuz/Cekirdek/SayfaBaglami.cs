// Üreticinin CY çatısının yerine geçen kod: sayfa bağlamı ve zengin sayfa sonucu.
namespace CY.Arayuz;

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
