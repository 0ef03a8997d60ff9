namespace MasaPaket.Tests;

using CY.Arayuz;
using CY.Veri;

/// <summary>Testlerin veritabanı: program gibi <see cref="Baslat.Ac"/> ile açılır, sektörün davranışlarıyla birleşir.
/// Demo bir kez yüklenir; her test onun kopyası üzerinde çalışır.</summary>
public static class Ortam
{
    /// <summary>
    /// Per-process folder, so separate test runs never share database files.
    /// </summary>
    static readonly string Klasor = Path.Combine(Path.GetTempPath(), "MasaPaketTest", Environment.ProcessId.ToString());
    static readonly Lazy<string> DemoDosyasi = new(() =>
    {
        string yol = Path.Combine(Klasor, "demo.db");
        var app = Baslat.Ac(new MasaPaketSektoru(), yol);
        Baslat.DemoYukle(app);
        // Pooled connections would keep the demo file open; they are released before it is copied.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        return yol;
    });

    static Ortam() => Directory.CreateDirectory(Klasor);

    /// <summary>Boş (yalnız ilk yöneticisi olan) bir veritabanı.</summary>
    public static Uygulama Bos() => Baslat.Ac(new MasaPaketSektoru(), YeniYol());

    /// <summary>Demo verisi yüklü bir veritabanının kopyası.</summary>
    public static Uygulama Demo()
    {
        string yol = YeniYol();
        // Each test works on its own copy, so changes never reach the shared demo file.
        File.Copy(DemoDosyasi.Value, yol);
        return Baslat.Ac(new MasaPaketSektoru(), yol);
    }

    public static string YeniYol() => Path.Combine(Klasor, Guid.NewGuid().ToString("N") + ".db");

    /// <summary>Sayfaların yaptığı gibi işlemi tek hareket içinde yürütür.</summary>
    public static T Islem<T>(this Uygulama app, Func<T> fn) => app.Db.Islem(fn);
}
