// Üreticinin CY çatısının yerine geçen kod: PDF belgeleri için Türkçe harfli TrueType yazı tipi çözücüsü (PDFsharp).
namespace CY.Belge;

using System.IO;
using CY.Veri;
using PdfSharp.Fonts;

/// <summary>Her aileyi tek yazı tipine (Linux'ta DejaVu Sans, Windows'ta Arial ya da Segoe UI) bağlar.</summary>
internal sealed class YaziTipleri : IFontResolver
{
    public const string Aile = "CY Belge";
    const string Normal = "CYBelge-Normal";
    const string Kalin = "CYBelge-Kalin";

    static readonly object Kilit = new();
    static bool kuruldu;
    readonly Dictionary<string, byte[]> onbellek = [];

    /// <summary>Çözücüyü bir kez PDFsharp'a tanıtır; yazı tipi bulunamazsa Hata atar.</summary>
    public static void Kur()
    {
        lock (Kilit)
        {
            if (kuruldu) return;
            if (Dosya(false) is null) throw new Hata("PDF için Türkçe harfli yazı tipi bulunamadı (DejaVu Sans ya da Arial).");
            GlobalFontSettings.FontResolver ??= new YaziTipleri();
            kuruldu = true;
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) => new(bold ? Kalin : Normal);

    public byte[]? GetFont(string faceName)
    {
        lock (onbellek)
        {
            if (onbellek.TryGetValue(faceName, out var veri)) return veri;
            var yol = Dosya(faceName == Kalin) ?? Dosya(false);
            if (yol is null) return null;
            return onbellek[faceName] = File.ReadAllBytes(yol);
        }
    }

    static string? Dosya(bool kalin)
    {
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        if (string.IsNullOrEmpty(windows)) windows = @"C:\Windows\Fonts";
        string[] adaylar;
        if (OperatingSystem.IsWindows())
        {
            adaylar = kalin ? [Path.Combine(windows, "arialbd.ttf"), Path.Combine(windows, "segoeuib.ttf")]
                            : [Path.Combine(windows, "arial.ttf"), Path.Combine(windows, "segoeui.ttf")];
        }
        else
        {
            string[] klasorler = ["/usr/share/fonts/truetype/dejavu", "/usr/share/fonts/dejavu", "/usr/share/fonts/TTF", "/usr/share/fonts/dejavu-sans-fonts"];
            adaylar = klasorler.Select(k => Path.Combine(k, kalin ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf")).ToArray();
        }
        return adaylar.FirstOrDefault(File.Exists);
    }
}
