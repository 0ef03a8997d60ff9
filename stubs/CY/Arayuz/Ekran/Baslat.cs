// Üreticinin CY çatısının yerine geçen kod: programın girişi (Baslat.Calistir) — komut satırı kipleri ve WPF'in STA iş parçacığında başlatılması.
// Bu dosyada WPF türü yoktur: --test kolu WPF derlemelerini hiç yüklemez.
namespace CY.Arayuz;

using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public static partial class Baslat
{
    /// <summary>
    /// Programı çalıştırır. "--test": öz denetimler (WPF açılmaz), dönüş = başarısız sayısı.
    /// "--ekran &lt;klasör&gt;": demo veritabanında her ekran senaryosunu PNG olarak yazar. Aksi halde pencereli program.
    /// </summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        args ??= [];
        if (args.Contains("--test"))
        {
            KonsolaBaglan();
            string dosya = Path.Combine(Path.GetTempPath(), sektor.Marka.AsciiAd + "-test-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                return Testler(sektor, dosya, Console.Out);
            }
            finally
            {
                Console.Out.Flush();
                try { File.Delete(dosya); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        int e = Array.IndexOf(args, "--ekran");
        string? ekranKlasoru = e < 0 ? null : e + 1 < args.Length && !args[e + 1].StartsWith("--", StringComparison.Ordinal) ? args[e + 1] : "ekran";
        if (ekranKlasoru is not null) KonsolaBaglan();

        int sonuc = 0;
        var is_ = new Thread(() => sonuc = WpfCalistir(sektor, ekranKlasoru));
        is_.SetApartmentState(ApartmentState.STA);
        is_.Start();
        is_.Join();
        return sonuc;
    }

    /// <summary>WPF koluna ayrı yöntemden girilir; böylece --test kolu WPF türlerine dokunmaz.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int WpfCalistir(ArayuzSektoru sektor, string? ekranKlasoru)
        => ekranKlasoru is null ? Kabuk.Calistir(sektor) : Kabuk.EkranCek(sektor, Path.GetFullPath(ekranKlasoru));

    /// <summary>Pencereli (WinExe) program komut satırından çağrıldığında çıktıyı o konsola yazdırır.</summary>
    static void KonsolaBaglan()
    {
        if (OperatingSystem.IsWindows()) AttachConsole(-1);
    }

    [DllImport("kernel32.dll")]
    static extern bool AttachConsole(int surecNo);
}
