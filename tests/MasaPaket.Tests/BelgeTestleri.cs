/*
 * Renders each document this sector prints from demo data to PDF and reads the text back with
 * PdfPig, so the tests check printed output rather than the data that feeds it. Yazdir runs the
 * whole chain: BelgeServisi.Olustur builds the document, DisaAktar.Pdf writes the file, and Metni
 * opens it, checks the page size and flattens its words. Most tests share one lazily built demo
 * application. The price-list test builds its own, because printing it writes a setting and a log
 * row that it then counts.
 */
namespace MasaPaket.Tests;

using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using UglyToad.PdfPig;

/// <summary>Sektörün belgeleri demo veride A4 PDF olarak çıkar; metin PDF'ten geri okunur.</summary>
public class BelgeTestleri
{
    /// <summary>
    /// Joins each page's words with single spaces and joins pages with newlines. A phrase broken
    /// across lines on one page therefore still matches a space-separated expected string, but a
    /// phrase split across two pages would not.
    /// </summary>
    static string Metni(string? yol)
    {
        Assert.NotNull(yol);
        Assert.True(File.Exists(yol));
        using var pdf = PdfDocument.Open(yol);
        // A4 is about 595.28 points wide, and the int cast truncates that to 595. Only the first
        // page is checked, so a later page in a different size would go unnoticed.
        Assert.Equal(595, (int)pdf.GetPage(1).Width);
        return string.Join("\n", pdf.GetPages().Select(s => string.Join(" ", s.GetWords().Select(w => w.Text))));
    }

    /// <summary>
    /// The export name is the document key plus the record id, for example "hesap-fisi-42".
    /// </summary>
    static string Yazdir(Uygulama app, string varlik, long id, string belge)
        => Metni(DisaAktar.Pdf(app, BelgeServisi.Olustur(app, varlik, id, belge), belge + "-" + id));

    /// <summary>
    /// Built once, on the first Value access, and then shared by every test in this class that
    /// reads Demo.Value. Any change one of those tests makes through it is visible to the others.
    /// </summary>
    static readonly Lazy<Uygulama> Demo = new(Ortam.Demo);

    [Fact]
    public void Hesap_fisi_adisyonun_kalemlerini_ve_toplamini_yazar_iptal_adisyona_verilmez()
    {
        var app = Demo.Value;
        // Takes the newest closed table bill. The null-forgiving operator assumes the demo data
        // contains at least one such bill.
        var a = app.Bul("adisyon", app.Db.DegerTam("SELECT id FROM adisyon WHERE durum = 'kapandi' AND masa_id IS NOT NULL ORDER BY id DESC LIMIT 1"))!;
        string urun = app.GorunumAdi("urun", app.Kalemler("adisyon", a.Id).First(k => k.Bos("iptal")).Tam("urun_id"));
        string metin = Yazdir(app, "adisyon", a.Id, "hesap-fisi");
        Assert.Contains("Hesap Fişi", metin);
        Assert.Contains("Çınaraltı Pide & Kebap Salonu", metin);
        Assert.Contains(a.Metin("no"), metin);
        Assert.Contains(urun.Split(' ')[0], metin);
        // The expected total is formatted with the same Tr.ParaBicim the document uses, so
        // separators and decimals line up exactly.
        Assert.Contains("Genel toplam (KDV dahil) " + Tr.ParaBicim(a["toplam"]), metin);
        Assert.Contains("mali değeri yoktur", metin);

        long iptal = app.Db.DegerTam("SELECT id FROM adisyon WHERE durum = 'iptal' LIMIT 1");
        // A cancelled bill must be refused with this exact Hata message instead of producing a
        // slip.
        Assert.Equal("Bu belge bu kayıt için düzenlenemez.", Assert.ThrowsAny<Hata>(() => BelgeServisi.Olustur(app, "adisyon", iptal, "hesap-fisi")).Message);
    }

    [Fact]
    public void Paket_fisi_teslimat_ve_kapida_tahsil_tutarini_yazar_masa_adisyonuna_verilmez()
    {
        var app = Demo.Value;
        // Picks a delivery bill: it has no table, does have a customer, and is in one of the open
        // delivery states.
        var a = app.Bul("adisyon", app.Db.DegerTam("SELECT id FROM adisyon WHERE masa_id IS NULL AND musteri_id IS NOT NULL AND durum IN ('onay_bekliyor','mutfakta','hazir','yolda') ORDER BY id LIMIT 1"))!;
        string metin = Yazdir(app, "adisyon", a.Id, "paket-fisi");
        Assert.Contains("Paket Fişi", metin);
        Assert.Contains(app.GorunumAdi("musteri", a.Tam("musteri_id")), metin);
        // A negative remaining amount is clamped to zero. For example, kalan −5 is printed as 0.
        Assert.Contains("Kapıda tahsil edilecek " + Tr.ParaBicim(Math.Max(0, a.Ondalik("kalan"))), metin);
        Assert.Contains("Teslim eden kurye", metin);

        long masali = app.Db.DegerTam("SELECT id FROM adisyon WHERE masa_id IS NOT NULL LIMIT 1");
        // Any table bill, whatever its state, must be refused a delivery slip.
        Assert.ThrowsAny<Hata>(() => BelgeServisi.Olustur(app, "adisyon", masali, "paket-fisi"));
    }

    [Fact]
    public void Gun_sonu_raporu_nakit_sayimini_ve_farki_yazar()
    {
        var app = Demo.Value;
        var v = app.Bul("vardiya", app.Db.DegerTam("SELECT id FROM vardiya WHERE durum = 'kapandi' ORDER BY id DESC LIMIT 1"))!;
        string metin = Yazdir(app, "vardiya", v.Id, "gun-sonu-raporu");
        Assert.Contains("Gün Sonu Raporu", metin);
        Assert.Contains(v.Metin("no"), metin);
        Assert.Contains("= Beklenen nakit " + Tr.ParaBicim(v["beklenen_nakit"]), metin);
        Assert.Contains("Sayım farkı " + Tr.ParaBicim(v["fark"]), metin);
        Assert.Contains("Kontrol eden", metin);
    }

    [Fact]
    public void Recete_karti_hammaddeleri_ve_porsiyon_maliyetini_yazar()
    {
        var app = Demo.Value;
        // Picks the product with the most recipe lines. Its first recipe line provides the raw
        // material looked up on the next line.
        var u = app.Bul("urun", app.Db.DegerTam("SELECT urun_id FROM recete_kalem GROUP BY urun_id ORDER BY COUNT(*) DESC LIMIT 1"))!;
        string hammadde = app.GorunumAdi("hammadde", app.Kalemler("urun", u.Id)[0].Tam("hammadde_id"));
        string metin = Yazdir(app, "urun", u.Id, "recete-karti");
        Assert.Contains("Reçete Kartı", metin);
        Assert.Contains(u.Metin("ad"), metin);
        Assert.Contains(hammadde.Split(' ')[0], metin);
        Assert.Contains("Porsiyon maliyeti " + Tr.ParaBicim(u["recete_maliyet"]), metin);
    }

    [Fact]
    public void Veresiye_ekstresi_bakiyeyi_rakam_ve_yaziyla_yazar()
    {
        var app = Demo.Value;
        var m = app.Bul("musteri", app.Db.DegerTam("SELECT musteri_id FROM odeme WHERE yontem = 'veresiye' GROUP BY musteri_id ORDER BY COUNT(*) DESC LIMIT 1"))!;
        decimal bakiye = Mp.VeresiyeBakiye(app, m.Id);
        string metin = Yazdir(app, "musteri", m.Id, "veresiye-ekstresi");
        Assert.Contains("Veresiye Ekstresi", metin);
        Assert.Contains(m.Metin("ad_soyad"), metin);
        Assert.Contains("Güncel bakiye " + Tr.ParaBicim(bakiye), metin);
        // The amount in words is written from the balance clamped at zero. A customer in credit
        // would therefore read "Yalnız" followed by zero in words.
        Assert.Contains("Yalnız " + Math.Max(0m, bakiye).Yaziyla(), metin);
    }

    [Fact]
    public void Fiyat_listesi_yazdirilinca_urunleri_fiyatlariyla_yazar_baski_isaretini_ve_kaydini_birakir()
    {
        var app = Ortam.Demo();
        // Picks the first product that is active, shown on the QR menu, and whose category is also
        // shown there.
        var u = app.Db.Satir("SELECT u.* FROM urun u JOIN kategori k ON k.id = u.kategori_id WHERE u.aktif = 1 AND u.qr_menude = 1 AND k.qr_menude = 1 ORDER BY u.id LIMIT 1")!;
        string metin = Metni(FiyatListesiSayfasi.Yazdir(app, true));
        Assert.Contains("Fiyat listesi", metin);
        Assert.Contains(u.Metin("ad").Split(' ')[0], metin);
        Assert.Contains(Tr.ParaBicim(u["satis_fiyati"]), metin);
        Assert.Contains("Paket", metin);
        // The first ten characters of the stored setting must equal today's date string, so the
        // stored value begins with the print date.
        Assert.Equal(Tr.Bugun(), (app.Ayar("mpk_fiyat_listesi_baski") ?? "")[..10]);
        Assert.Equal(1, app.Db.DegerTam("SELECT COUNT(*) FROM sistem_kayit WHERE islem = 'ayar' AND varlik = 'urun' AND aciklama LIKE 'Masa üstü fiyat listesi yazdırıldı%'"));
    }

    [Fact]
    public void Sayim_formu_grubun_hammaddelerini_bos_sayim_sutunuyla_yazar()
    {
        var app = Demo.Value;
        var h = app.Db.Satir("SELECT * FROM hammadde WHERE grup = 'et_tavuk' AND aktif = 1 ORDER BY ad LIMIT 1")!;
        string metin = Metni(DisaAktar.Pdf(app, SayimSayfasi.Form(app, "et_tavuk"), "sayim-formu"));
        Assert.Contains("Stok sayım formu", metin);
        Assert.Contains(h.Metin("ad").Split(' ')[0], metin);
        Assert.Contains("Sayılan", metin);
        Assert.Contains("Sayımı yapan", metin);
        Assert.DoesNotContain(app.Db.DegerMetin("SELECT ad FROM hammadde WHERE grup = 'icecek' LIMIT 1")!, metin);
    }

    [Fact]
    public void Kurye_dokumu_paketleri_ve_hakedis_toplamini_yazar()
    {
        var app = Demo.Value;
        var kurye = app.Bul("personel", app.Db.DegerTam("SELECT kurye_id FROM adisyon WHERE kurye_ucreti > 0 GROUP BY kurye_id ORDER BY COUNT(*) DESC LIMIT 1"))!;
        // Covers a 14-day window that includes today: from 13 days ago up to today.
        string bas = Mp.GunEkle(-13), bit = Tr.Bugun();
        var dokum = KuryeHakedisSayfasi.Hazirla(app, kurye.Id, bas, bit, true);
        Assert.NotEmpty(dokum.Paketler);
        string metin = Metni(DisaAktar.Pdf(app, MpBelgeler.KuryeDokumu(app, kurye, bas, bit, dokum), "kurye-dokumu"));
        Assert.Contains("Kurye hakediş dökümü", metin);
        Assert.Contains(kurye.Metin("ad_soyad"), metin);
        Assert.Contains(dokum.Paketler[0].Adisyon.Metin("no"), metin);
        Assert.Contains("Hakediş toplamı " + Tr.ParaBicim(dokum.Toplam), metin);
    }
}
