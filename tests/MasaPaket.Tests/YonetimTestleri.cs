/*
 * Exercises user administration, personnel linkage and settings through the same Kaydet, Sil,
 * GirisYap and AyarlariKaydet calls the shell's forms use. Each test opens its own copy of the
 * demo database through Ortam.Demo, so changes made in one test do not reach another. Rejections
 * are checked by their exact Hata message text.
 */
namespace MasaPaket.Tests;

using CY.Veri;

/// <summary>Yönetim işleri, kabuğun kayıt formu ve ayarlar görünümünün yaptığı gibi: kullanıcı ekleme ve giriş,
/// kullanıcıya bağlı personel (PIN, kurye kipi), ayarların sektörün hesabına etkisi.</summary>
public class YonetimTestleri
{
    /// <summary>
    /// Requires the action to throw Hata or a subtype and returns the message so tests can compare
    /// exact wording.
    /// </summary>
    static string Hatasi(Action islem) => Assert.ThrowsAny<Hata>(islem).Message;

    /// <summary>Kayıt formunun yeni kullanıcı için topladığı değerler.</summary>
    static long KullaniciEkle(Uygulama app, string ad, string eposta, string rol, string sifre)
        => app.Kaydet("sistem_kullanici", new Kayit { ["ad"] = ad, ["eposta"] = eposta, ["rol"] = rol, ["aktif"] = 1L, ["sifre_ozet"] = sifre });

    [Fact]
    public void Yonetici_kullanici_ekler_rolu_ile_girer_sifre_ozetlenir_bos_sifre_degistirmez_son_yonetici_korunur()
    {
        var app = Ortam.Demo();
        Assert.True(app.GirisYap("yonetici@demo.local", "Demo1234"));
        long yonetici = app.Kimlik.KullaniciId!.Value;
        long uid = KullaniciEkle(app, "Ali Kurye", "ali@ornek.com", "kurye", "gizli123");
        // The plain password went in as sifre_ozet, but the stored value does not contain it and
        // still verifies against it.
        string ozet = app.Db.DegerMetin("SELECT sifre_ozet FROM sistem_kullanici WHERE id = ?", uid)!;
        Assert.DoesNotContain("gizli123", ozet);
        Assert.True(Kimlik.SifreDogrula("gizli123", ozet));

        // Şifre kutusu boş bırakılan düzenleme şifreyi değiştirmez.
        app.Kaydet("sistem_kullanici", new Kayit { ["ad"] = "Ali Kurye", ["eposta"] = "ali@ornek.com", ["rol"] = "kurye", ["aktif"] = 1L, ["sifre_ozet"] = null }, uid);
        Assert.Equal(ozet, app.Db.DegerMetin("SELECT sifre_ozet FROM sistem_kullanici WHERE id = ?", uid));

        // Uppercase ALI@ still collides with ali@, so the e-mail uniqueness check ignores case.
        Assert.Equal("Bu e-posta adresiyle kayıtlı bir kullanıcı var.", Hatasi(() => KullaniciEkle(app, "Ali K.", "ALI@ornek.com", "garson", "baska123")));
        Assert.Equal("Şifre en az 6 karakter olmalı.", Hatasi(() => KullaniciEkle(app, "Ayşe", "ayse@ornek.com", "garson", "123")));
        // An empty password on a new user is rejected as missing, unlike the null on the edit
        // above.
        Assert.Equal("«Şifre (değiştirmek için yazın)» girilmelidir.", Hatasi(() => KullaniciEkle(app, "Ayşe", "ayse@ornek.com", "garson", "")));
        Assert.Equal("«Rol» için geçersiz seçim: sef.", Hatasi(() => KullaniciEkle(app, "Ayşe", "ayse@ornek.com", "sef", "gizli123")));
        // Deactivating and deleting the signed-in admin are both refused with the same rule
        // message.
        Assert.Equal("En az bir etkin yönetici kalmalı.", Hatasi(() => app.Kaydet("sistem_kullanici", new Kayit { ["aktif"] = 0L }, yonetici)));
        Assert.Equal("En az bir etkin yönetici kalmalı.", Hatasi(() => app.Sil("sistem_kullanici", yonetici)));

        app.CikisYap();
        // A wrong password makes GirisYap return false rather than throw.
        Assert.False(app.GirisYap("ali@ornek.com", "yanlis12"));
        Assert.True(app.GirisYap("ali@ornek.com", "gizli123"));
        // Goster turns the stored role code into its display label.
        Assert.Equal(("kurye", "Ali Kurye", "Kurye"), (app.Kimlik.Rol, app.Kimlik.Kullanici!.Metin("ad"), app.Goster("sistem_kullanici", "rol", app.Kimlik.Rol)));
        // The kurye role has no write permission on the user table.
        Assert.False(app.Kimlik.Izin("sistem_kullanici", "yaz"));
    }

    [Fact]
    public void Kullaniciya_bagli_personel_PINini_alir_kurye_kipi_onu_bulur_ve_yalniz_kendi_paketlerini_sayar()
    {
        var app = Ortam.Demo();
        long uid = KullaniciEkle(app, "Veli Kurye", "veli@ornek.com", "kurye", "kurye123");
        // pin_yeni carries the PIN as typed; the later PinDogrula call with 0715 finds this
        // person.
        long pid = app.Kaydet("personel", new Kayit { ["ad_soyad"] = "Veli Kurye", ["gorev"] = "kurye", ["kullanici_id"] = uid, ["pin_yeni"] = "0715" });
        long aid = app.Db.DegerTam("SELECT id FROM adisyon WHERE masa_id IS NULL ORDER BY id LIMIT 1");
        // Assigns the lowest-id adisyon that has no masa to this courier.
        app.Db.Sorgu("UPDATE adisyon SET kurye_id = ? WHERE id = ?", pid, aid);
        long hepsi = app.Say("adisyon");

        Assert.True(app.GirisYap("veli@ornek.com", "kurye123"));
        Assert.Equal(pid, Mp.PersonelId(app));
        Assert.Equal(pid, Mp.PinDogrula(app, "0715", ["kurye"])?.Id);
        Assert.True(hepsi > 1);
        // Signed in as the courier, counting and listing adisyon return only the assigned row,
        // though the count taken before login was larger.
        Assert.Equal((1L, aid), (app.Say("adisyon"), app.Listele("adisyon").Single().Id));
    }

    [Fact]
    public void Ayarlarda_kasa_fark_esigi_degisince_vardiya_kapanisi_uyarir_yonetici_olmayan_degistiremez()
    {
        // Closes the open shift with counted cash 12.5 above the expected amount (opening cash
        // plus cash and credit collections minus cash expenses) and returns the first threshold
        // warning, if any.
        static string? KapanisUyarisi(Uygulama app)
        {
            var v = Mp.AcikVardiya(app)!;
            var t = Mp.VardiyaToplamlar(app, v.Id);
            decimal beklenen = v.Ondalik("acilis_nakit") + t.Ondalik("nakit_tahsilat") + t.Ondalik("veresiye_tahsilat") - t.Ondalik("kasadan_gider");
            var uyarilar = new List<string>();
            app.Bildirildi += (tur, mesaj) => { if (tur == "uyari") uyarilar.Add(mesaj); };
            app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = beklenen + 12.5m }, v.Id);
            return uyarilar.FirstOrDefault(m => m.StartsWith("Kasa farkı eşiği aşıldı", StringComparison.Ordinal));
        }

        // A 12.5 difference raises no warning here.
        Assert.Null(KapanisUyarisi(Ortam.Demo())); // varsayılan eşik 100 ₺

        var app = Ortam.Demo();
        app.AyarlariKaydet(new Kayit { ["kasa_fark_esigi"] = 12.25m, ["garson_tahsilat"] = 1L, ["firma_telefon"] = "0224 441 22 33" });
        // Settings read back as text: the decimal with a comma, the flag as 1, the phone with
        // spaces removed.
        Assert.Equal(("12,25", "1", "02244412233"), (app.Ayar("kasa_fark_esigi"), app.Ayar("garson_tahsilat"), app.Ayar("firma_telefon")));
        // At a 12.25 threshold the same 12.5 difference now triggers the warning.
        Assert.Contains("(eşik 12,25 ₺)", KapanisUyarisi(app));
        // Küsuratlı varsayılan hedef maliyet oranı yeni ürüne yuvarlanmadan gelir.
        app.AyarlariKaydet(new Kayit { ["hedef_maliyet_orani"] = 27.5m });
        long urun = app.Kaydet("urun", new Kayit { ["ad"] = "Deneme tost", ["satis_fiyati"] = 100m });
        Assert.Equal(27.5m, app.Bul("urun", urun)!.Ondalik("hedef_maliyet_orani"));

        // Clearing the business name is rejected as a required field.
        Assert.Equal("«İşletme adı» girilmelidir.", Hatasi(() => app.AyarlariKaydet(new Kayit { ["firma_adi"] = null })));
        Assert.True(app.GirisYap("kasiyer@demo.local", "Demo1234"));
        // With a cashier signed in, any settings change is refused.
        Assert.Equal("Ayarları yalnız yönetici değiştirebilir.", Hatasi(() => app.AyarlariKaydet(new Kayit { ["kasa_fark_esigi"] = 0m })));
    }
}
