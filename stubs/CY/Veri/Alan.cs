// Üreticinin CY çatısının yerine geçen kod: form alanı çözümleyicileri.
namespace CY.Veri;

/// <summary>Kullanıcı girdisinden tarih ve telefon çözümleme.</summary>
public static class Alan
{
    /// <summary>dd.MM.yyyy, yyyy-MM-dd, d/M/yyyy… → yyyy-MM-dd; okunamazsa null.</summary>
    public static string? TarihCoz(string metin)
    {
        var s = (metin ?? "").Trim();
        if (s.Length == 0) return null;
        string[] bicimler = ["yyyy-MM-dd", "dd.MM.yyyy", "d.M.yyyy", "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "d-M-yyyy", "yyyyMMdd",
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "dd.MM.yyyy HH:mm", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yy", "d.M.yy"];
        return DateTime.TryParseExact(s, bicimler, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var t)
            ? t.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    /// <summary>dd.MM.yyyy HH:mm, d.M.yyyy H:mm, yyyy-MM-dd HH:mm:ss… → yyyy-MM-dd HH:mm:ss (saatsiz tarih 00:00:00); okunamazsa null.</summary>
    public static string? TarihSaatCoz(string metin)
    {
        var s = (metin ?? "").Trim();
        string[] bicimler = ["d.M.yyyy H:mm", "d.M.yyyy H:mm:ss", "d.M.yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd"];
        return DateTime.TryParseExact(s, bicimler, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var t)
            ? t.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    /// <summary>Telefonun yurt içi biçimi: yalnız rakamlar, 0 ile başlar (05321112233). 10 haneli ise 0 eklenir, 90 öneki atılır.</summary>
    public static string TelefonCoz(string metin)
    {
        var r = new string((metin ?? "").Where(char.IsAsciiDigit).ToArray());
        if (r.StartsWith("0090", StringComparison.Ordinal)) r = r[4..];
        if (r.Length == 12 && r.StartsWith("90", StringComparison.Ordinal)) r = r[2..];
        if (r.Length == 10 && r[0] != '0') r = "0" + r;
        return r;
    }
}
