// Üreticinin CY çatısının yerine geçen kod: belge yazıcısı kurma, tablo yazma ve kayıtlı belgeleri oluşturma.
namespace CY.Arayuz;

using System.Globalization;
using CY.Belge;
using CY.Veri;

public static class BelgeServisi
{
    static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    static readonly Dictionary<string, string> Adlar = new(StringComparer.Ordinal)
    {
        ["hesap-fisi"] = "Hesap Fişi",
        ["paket-fisi"] = "Paket Fişi",
        ["gun-sonu-raporu"] = "Gün Sonu Raporu",
        ["recete-karti"] = "Reçete Kartı",
        ["veresiye-ekstresi"] = "Veresiye Ekstresi",
    };

    /// <summary>Üst bilgisinde işletme adı, adresi, telefonu, başlık, alt başlık ve tarih bulunan yeni belge.</summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik, object? ek, DateTime tarih)
    {
        var firma = app.Ayar("firma_adi");
        if (string.IsNullOrWhiteSpace(firma)) firma = app.Tanim.Ad;
        var adres = app.Ayar("firma_adres");
        var telefon = app.Ayar("firma_telefon");
        return new BelgeYazici(firma.Trim(), baslik, altBaslik, Tr.TarihBicim(tarih),
                               string.IsNullOrWhiteSpace(adres) ? null : adres.Trim(),
                               string.IsNullOrWhiteSpace(telefon) ? null : Tr.TelefonBicim(telefon.Trim()));
    }

    /// <summary>Tablo ekler; enSaglar sağa yaslanan sütunların sıra numaralarıdır.</summary>
    public static void TabloYaz(BelgeYazici y, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar,
                                IReadOnlyCollection<int>? enSaglar = null, IReadOnlyList<string>? toplamSatiri = null) =>
        y.Tablo(basliklar, satirlar, enSaglar, toplamSatiri);

    /// <summary>Kaydın kayıtlı belgesini oluşturur; kayıt yoksa, belge tanımlı değilse ya da koşulu izin vermiyorsa Hata atar.</summary>
    public static BelgeYazici Olustur(Uygulama app, string varlik, long id, string belge)
    {
        var kayit = app.Bul(varlik, id) ?? throw new Hata("Kayıt bulunamadı (" + varlik + " #" + id.ToString(CultureInfo.InvariantCulture) + ").");
        if (!app.Davranis.Belgeler.TryGetValue(belge, out var yaz))
        {
            throw new Hata("\"" + belge + "\" adında bir belge tanımlı değil.");
        }
        if (!app.Davranis.BelgeUygun(belge, kayit, app))
        {
            throw new Hata("Bu belge bu kayıt için düzenlenemez.");
        }
        var y = Yazici(app, BelgeAdi(belge), app.GorunumAdi(varlik, id), null, Saat.Bugun);
        yaz(y, kayit, app);
        return y;
    }

    /// <summary>Belge adının Türkçe etiketi ("hesap-fisi" → "Hesap Fişi"); bilinmeyen adlar tire yerine boşlukla, baş harfleri büyük.</summary>
    public static string BelgeAdi(string belge)
    {
        if (Adlar.TryGetValue(belge, out var ad)) return ad;
        var sozcukler = belge.Split(['-', '_'], StringSplitOptions.RemoveEmptyEntries)
                             .Select(s => char.ToUpper(s[0], TrKultur) + s[1..]);
        return string.Join(' ', sozcukler);
    }
}
