// Üreticinin CY çatısının yerine geçen kod: belgeyi A4 PDF'e, tabloyu CSV'ye aktarma.
namespace CY.Arayuz;

using System.Globalization;
using System.IO;
using System.Text;
using CY.Belge;
using CY.Veri;

public static class DisaAktar
{
    static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>Belgeyi A4 PDF olarak belge klasörüne kaydeder; dosya yolunu, yazılamazsa null döndürür.</summary>
    public static string? Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi)
    {
        var icerik = PdfCizici.Ciz(belge);
        return Kaydet(dosyaAdi, ".pdf", yol => File.WriteAllBytes(yol, icerik));
    }

    /// <summary>Tabloyu CSV olarak (UTF-8 BOM'lu, ';' ayraçlı) belge klasörüne kaydeder.</summary>
    public static void Tablo(Uygulama app, string dosyaAdi, string sayfaAdi, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        var sb = new StringBuilder();
        sb.Append(string.Join(';', basliklar.Select(b => Alan(b)))).Append("\r\n");
        foreach (var satir in satirlar)
        {
            sb.Append(string.Join(';', satir.Select(Alan))).Append("\r\n");
        }
        var yol = Kaydet(dosyaAdi, ".csv", y => File.WriteAllText(y, sb.ToString(), new UTF8Encoding(true)));
        if (yol is null) app?.Bildir("hata", sayfaAdi + " dosyaya yazılamadı.");
        else app?.Bildir("basari", sayfaAdi + " kaydedildi: " + yol);
    }

    /// <summary>Belgelerin kaydedildiği klasör: CY_BELGE_KLASORU ya da geçici klasörde MasaPaket/Belgeler.</summary>
    internal static string Klasor()
    {
        var ozel = Environment.GetEnvironmentVariable("CY_BELGE_KLASORU");
        return string.IsNullOrWhiteSpace(ozel) ? Path.Combine(Path.GetTempPath(), "MasaPaket", "Belgeler") : ozel;
    }

    /// <summary>Dosya adındaki her işletim sisteminde geçersiz karakterleri atar.</summary>
    internal static string DosyaAdi(string? ad)
    {
        var gecersiz = new HashSet<char>(Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*"));
        var sb = new StringBuilder();
        foreach (var c in ad ?? "")
        {
            sb.Append(gecersiz.Contains(c) || char.IsControl(c) ? '_' : c);
        }
        var sonuc = string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)).Trim('.', ' ');
        if (sonuc.Length > 150) sonuc = sonuc[..150].TrimEnd('.', ' ');
        return sonuc.Length == 0 ? "belge" : sonuc;
    }

    /// Açık (kilitli) bir dosyanın üzerine yazılamazsa "ad (2)" gibi yeni bir ad dener.
    static string? Kaydet(string dosyaAdi, string uzanti, Action<string> yaz)
    {
        try
        {
            var klasor = Klasor();
            Directory.CreateDirectory(klasor);
            var ad = DosyaAdi(dosyaAdi);
            for (var n = 1; ; n++)
            {
                var yol = Path.GetFullPath(Path.Combine(klasor, n == 1 ? ad + uzanti : ad + " (" + n + ")" + uzanti));
                try
                {
                    yaz(yol);
                    return yol;
                }
                catch (IOException) when (n < 20 && File.Exists(yol))
                {
                }
            }
        }
        catch (Exception h) when (h is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException
                                       or System.Security.SecurityException)
        {
            return null;
        }
    }

    static string Alan(object? deger)
    {
        var metin = deger switch
        {
            null => "",
            string s => s,
            bool b => b ? "Evet" : "Hayır",
            DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("dd.MM.yyyy", TrKultur) : t.ToString("dd.MM.yyyy HH:mm", TrKultur),
            IFormattable f => f.ToString(null, TrKultur),
            _ => deger.ToString() ?? "",
        };
        return metin.IndexOfAny([';', '"', '\r', '\n']) >= 0 ? "\"" + metin.Replace("\"", "\"\"") + "\"" : metin;
    }
}
