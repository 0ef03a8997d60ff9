// Üreticinin CY çatısının yerine geçen kod: gezinme (Gezgin) ve kullanıcıya soru / bağlantı (Ileti).
// İmzalarda WPF türü yoktur; gövdeler ana pencereyi (Kabuk) ilk çağrıda arar.
namespace CY.Arayuz;

using System.ComponentModel;
using System.Diagnostics;
using CY.Veri;

/// <summary>Ana penceredeki gezinme: sayfa, rapor, kayıt listesi, kayıt formu, yeni kayıt, belge yazdırma.</summary>
public static class Gezgin
{
    /// <summary>Kaydı, modeldeki alanlarıyla kayıt formunda açar.</summary>
    public static void Ac(string varlik, long id) => Kabuk.Pencere.KayitAc(varlik, id);

    /// <summary>Kayıtlı sayfayı açar; parametreler anonim nesne, sözlük ya da null.</summary>
    public static void Sayfa(string sayfa, object? parametreler = null) => Kabuk.Pencere.SayfaAc(sayfa, UiYardim.Parametreler(parametreler));

    /// <summary>Yeni kayıt formunu pencere olarak açar; kaydedilirse yeni kaydın numarası, vazgeçilirse null.</summary>
    public static long? YeniKayit(string varlik, object? degerler = null)
    {
        var baslangic = new Kayit();
        foreach (var (ad, deger) in UiYardim.Ciftler(degerler)) baslangic[ad] = deger;
        return KayitPenceresi.Yeni(Kabuk.App, varlik, baslangic);
    }

    /// <summary>Kaydın belgesini oluşturur, PDF'e aktarır ve dosyayı açar.</summary>
    public static void Yazdir(string varlik, long id, string belge)
    {
        Uygulama app = Kabuk.App;
        try
        {
            var yazici = BelgeServisi.Olustur(app, varlik, id, belge);
            string ad = string.Concat((BelgeServisi.BelgeAdi(belge) + " - " + app.GorunumAdi(varlik, id))
                .Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
            string? yol = DisaAktar.Pdf(app, yazici, ad);
            if (yol is not null) Ileti.DosyaAc(yol);
        }
        catch (Hata h)
        {
            app.Bildir("hata", UiYardim.HataMetni(h));
        }
    }

    /// <summary>Tablonun kayıt listesini açar.</summary>
    public static void Liste(string varlik) => Kabuk.Pencere.ListeAc(varlik);

    /// <summary>Kayıtlı raporu açar.</summary>
    public static void Rapor(string ad) => Kabuk.Pencere.RaporAc(ad, new Dictionary<string, string>(StringComparer.Ordinal));
}

/// <summary>İşletim sistemine bağlantı açtırma ve kullanıcıya evet / hayır sorma.</summary>
public static class Ileti
{
    /// <summary>Adresi (web, wa.me, harita) varsayılan uygulamada açar.</summary>
    public static void Baglanti(string adres)
    {
        if (string.IsNullOrWhiteSpace(adres)) throw new Hata("Açılacak bağlantı yok.");
        DosyaAc(adres);
    }

    /// <summary>Verilen düğme yazılarıyla evet / hayır sorar; evet seçilirse true.</summary>
    public static bool Sor(string mesaj, string baslik, string evet, string hayir) => SoruPenceresi.Sor(mesaj, baslik, evet, hayir);

    internal static void DosyaAc(string yol)
    {
        try
        {
            Process.Start(new ProcessStartInfo(yol) { UseShellExecute = true });
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            throw new Hata("Açılamadı: " + yol + " (" + e.Message + ")");
        }
    }
}
