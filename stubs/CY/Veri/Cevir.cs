// Üreticinin CY çatısının yerine geçen kod: gevşek tür dönüşümleri.
namespace CY.Veri;

using System.Collections;
using System.Globalization;

/// <summary>object? değerlerin hoşgörülü dönüşümleri (veritabanı, form ve sayfa parametreleri için).</summary>
public static class Cevir
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Metin(object? d) => d switch
    {
        null => "",
        string s => s,
        bool b => b ? "1" : "0",
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => d.ToString() ?? ""
    };

    public static DateTime? Tarih(object? d)
    {
        switch (d)
        {
            case null: return null;
            case DateTime t: return t;
            case DateTimeOffset o: return o.DateTime;
        }
        var s = Metin(d).Trim();
        if (s.Length == 0) return null;
        string[] bicimler = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm",
            "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss.fff"];
        if (DateTime.TryParseExact(s, bicimler, Inv, DateTimeStyles.None, out var x)) return x;
        return DateTime.TryParse(s, Inv, DateTimeStyles.None, out x) ? x : null;
    }

    public static bool SayisalMi(object? d) => d switch
    {
        null => false,
        long or int or short or byte or decimal or double or float or uint or ulong => true,
        string s => s.Trim().Length > 0 && Tr.SayiCoz(s) != null,
        _ => false
    };

    public static long Tam(object? d) => d switch
    {
        null => 0,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        decimal m => (long)Math.Round(m, MidpointRounding.AwayFromZero),
        double x => double.IsFinite(x) ? (long)Math.Round(x, MidpointRounding.AwayFromZero) : 0,
        float f => (long)Math.Round(f, MidpointRounding.AwayFromZero),
        short or byte or uint or ulong => Convert.ToInt64(d, Inv),
        string s => long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) ? l
            : Tr.SayiCoz(s) is decimal m2 ? (long)Math.Round(m2, MidpointRounding.AwayFromZero) : 0,
        _ => 0
    };

    public static decimal Ondalik(object? d) => d switch
    {
        null => 0,
        decimal m => m,
        long l => l,
        int i => i,
        double x => double.IsFinite(x) ? (decimal)x : 0,
        float f => float.IsFinite(f) ? (decimal)f : 0,
        bool b => b ? 1 : 0,
        short or byte or uint or ulong => Convert.ToDecimal(d, Inv),
        string s => Tr.SayiCoz(s) ?? 0,
        _ => 0
    };

    /// <summary>null, boş metin, "0", sayısal 0, false ya da boş dizi.</summary>
    public static bool Bos(object? d) => d switch
    {
        null => true,
        string s => s.Trim().Length == 0 || s.Trim() == "0",
        bool b => !b,
        long or int or decimal or double or float or short or byte => Ondalik(d) == 0,
        ICollection c => c.Count == 0,
        _ => false
    };

    /// <summary>Yalnızca null ya da boş / boşluk metin (0 boş sayılmaz).</summary>
    public static bool NullVeyaBos(object? d) => d is null || d is string s && s.Trim().Length == 0;

    /// <summary>"1", "true", "evet", sıfırdan farklı sayı → true.</summary>
    public static bool Bool(object? d) => d switch
    {
        null => false,
        bool b => b,
        string s => s.Trim().ToLowerInvariant() is "1" or "true" or "evet" or "on" or "yes" || (SayisalMi(s) && Ondalik(s) != 0),
        _ => !Bos(d)
    };
}
