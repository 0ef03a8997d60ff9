// Üreticinin CY çatısının yerine geçen kod: programın açılışının WPF'siz yarısı (veritabanı, demo, öz denetimler).
namespace CY.Arayuz;

using System.IO;
using CY.Veri;

/// <summary>Açılış: veritabanını açar, demo yükler, öz denetimleri çalıştırır. (Calistir WPF yarısındadır.)</summary>
public static partial class Baslat
{
    /// <summary>SQLite dosyasını açar / oluşturur, model tablolarını kurar, hiç kullanıcı yoksa ilk yöneticiyi oluşturur,
    /// sektör davranışlarını kaydeder. Demo yüklemez.</summary>
    public static Uygulama Ac(ArayuzSektoru sektor, string dosya, string? yoneticiAdi = null, string? eposta = null, string? sifre = null)
    {
        var tanim = Tanim.Coz(ModelMetni(sektor));
        var klasor = Path.GetDirectoryName(Path.GetFullPath(dosya));
        if (!string.IsNullOrEmpty(klasor)) Directory.CreateDirectory(klasor);
        var davranis = new Davranis();
        var app = new Uygulama(dosya, tanim, sektor, davranis);
        if (app.Db.DegerTam("SELECT COUNT(*) FROM sistem_kullanici") == 0)
            app.KullaniciOlustur(yoneticiAdi ?? "Yönetici", eposta ?? "yonetici@demo.local", sifre ?? "Demo1234", "yonetici");
        sektor.Davranislar(davranis);
        return app;
    }

    /// <summary>Veritabanında sektör verisi yoksa sektörün demo yükleyicisini (tek işlemde) çalıştırır.</summary>
    public static void DemoYukle(Uygulama app)
    {
        if (app.Davranis.DemoYukle is not { } yukle) return;
        foreach (var t in app.Tanim.Varliklar.Keys)
            if (app.Db.DegerTam("SELECT COUNT(*) FROM " + Db.Ad(t)) > 0) return;
        Demo.Sifirla();
        app.Db.Islem(() => yukle(app));
        app.Motor.OnbellekTemizle();
    }

    /// <summary>Yeni bir veritabanında demo yükler, ilk yöneticiyle oturum açar ve kayıtlı öz denetimleri çalıştırır.
    /// Her denetim için "✓ ad" / "✗ ad: mesaj" ve sonda "N passed, M failed" yazar; başarısız sayısını döndürür.</summary>
    public static int Testler(ArayuzSektoru sektor, string dosya, TextWriter cikti)
    {
        foreach (var ek in new[] { "", "-wal", "-shm", "-journal" })
            if (File.Exists(dosya + ek)) File.Delete(dosya + ek);
        using var app = Ac(sektor, dosya);
        DemoYukle(app);
        app.TestKipi = true;
        var yonetici = app.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = 'yonetici' AND aktif = 1 ORDER BY id LIMIT 1");
        if (yonetici != null) app.OturumAc(yonetici);
        int gecti = 0, kaldi = 0;
        foreach (var (ad, calistir) in app.Davranis.Testler)
        {
            try
            {
                calistir(app);
                gecti++;
                cikti.WriteLine("✓ " + ad);
            }
            catch (Exception e)
            {
                kaldi++;
                var h = e is System.Reflection.TargetInvocationException { InnerException: { } ic } ? ic : e;
                cikti.WriteLine("✗ " + ad + ": " + h.Message);
            }
        }
        cikti.WriteLine($"{gecti} passed, {kaldi} failed");
        return kaldi;
    }

    private static string ModelMetni(ArayuzSektoru sektor)
    {
        var derleme = sektor.GetType().Assembly;
        using var akis = derleme.GetManifestResourceStream(sektor.ModelKaynagi)
            ?? throw new Hata($"Veri modeli bulunamadı: {derleme.GetName().Name} derlemesinde «{sektor.ModelKaynagi}» gömülü kaynağı yok.");
        using var okuyucu = new StreamReader(akis);
        return okuyucu.ReadToEnd();
    }
}
