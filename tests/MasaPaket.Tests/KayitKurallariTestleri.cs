/*
 * Exercises the per-table record rules through the app's save and delete pipeline. Each test
 * starts from Ortam.Demo, changes rows through app.Kaydet, app.Sil or the POS and delivery
 * commands (most inside app.Islem), then reads them back with app.Bul or raw SQL. Rejections are
 * matched on the exact or leading text of the thrown Hata message, so rewording a rule's message
 * breaks these tests. Many tests depend on fixed demo contents: tables named S2, S3, S5 and T1,
 * exactly one open shift, a platform channel and a blacklisted customer. The demo seed and these
 * assertions must change together.
 */
namespace MasaPaket.Tests;

using CY.Veri;

/// <summary>Sektörün tablo başına kayıt kuralları: çatının kayıt hattı (Kaydet / Sil) ve sektörün kancaları.</summary>
public class KayitKurallariTestleri
{
    /// <summary>
    /// Shared save options passed to every Kaydet call in this class.
    /// </summary>
    static readonly KaydetSecenek Sessiz = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Runs the action and asserts it throws Hata or a subclass, since ThrowsAny also accepts
    /// derived types. It returns only the message, so callers check the rule by its text; if
    /// nothing is thrown, the assertion fails.
    /// </summary>
    static string Hatasi(Action islem) => Assert.ThrowsAny<Hata>(islem).Message;

    /// <summary>
    /// Looks up a table's id by its display name. The demo must contain that name for the lookup to
    /// return a real id.
    /// </summary>
    static long Masa(Uygulama app, string ad) => app.Db.DegerTam("SELECT id FROM masa WHERE ad = ?", ad);

    /// <summary>Seçeneği zorunlu olmayan, satışta olan bir ürün.</summary>
    static Kayit SadeUrun(Uygulama app) => app.Db.Satir("SELECT u.* FROM urun u WHERE u.aktif = 1 AND u.tukendi = 0 AND NOT EXISTS (SELECT 1 FROM secenek s WHERE s.aktif = 1"
        + " AND s.zorunlu = 1 AND (s.urun_id = u.id OR (s.urun_id IS NULL AND s.kategori_id = u.kategori_id))) ORDER BY u.satis_fiyati DESC LIMIT 1")!;

    /// <summary>
    /// Opens an order on the given table by sending an "ekle" command through the POS path, and
    /// returns the new order's id. The default quantity of 2 is why later tests expect the subtotal
    /// to be twice the product price. The null-forgiving Value assumes the command always reports
    /// an order id.
    /// </summary>
    static long MasaAdisyonuAc(Uygulama app, long masa, Kayit urun, decimal miktar = 2m)
        => app.Islem(() => Mp.PosIslem(app, new Kayit { ["komut"] = "ekle", ["urun_id"] = urun.Id, ["miktar"] = miktar }, null, new PosBaglami(Masa: masa)).Adisyon!.Value);

    /// <summary>
    /// Guards the demo seed that the other tests rely on: exact row counts, every closed order
    /// fully paid to within 0.009, and each raw material's stock equal to the sum of its stock
    /// movements to within 0.001.
    /// </summary>
    [Fact]
    public void Demo_vaat_ettigi_verilerle_tutarli_yuklenir()
    {
        var app = Ortam.Demo();
        Assert.Equal(20, app.Db.DegerTam("SELECT COUNT(*) FROM urun"));
        Assert.Equal(22, app.Db.DegerTam("SELECT COUNT(*) FROM musteri"));
        Assert.Equal(28, app.Db.DegerTam("SELECT COUNT(*) FROM hammadde"));
        Assert.Equal(6, app.Db.DegerTam("SELECT COUNT(*) FROM bolge"));
        Assert.True(app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE durum = 'kapandi'") > 200);
        Assert.Equal(0, app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE durum = 'kapandi' AND ABS(toplam - COALESCE(odenen, 0)) > 0.009"));
        Assert.Equal(0, app.Db.DegerTam("SELECT COUNT(*) FROM hammadde h WHERE ABS(COALESCE(h.mevcut_stok, 0) - (SELECT COALESCE(SUM(miktar), 0) FROM stok_hareket s WHERE s.hammadde_id = h.id)) > 0.001"));
        // Exactly one open shift is required, because later tests attach payments and cash
        // expenses to it.
        Assert.Equal(1, app.Db.DegerTam("SELECT COUNT(*) FROM vardiya WHERE durum = 'acik'"));
        var s2 = app.Bul("adisyon", app.Db.DegerTam("SELECT id FROM adisyon WHERE masa_id = ? AND durum IN ('acik','mutfakta','hazir')", Masa(app, "S2")))!;
        // The S2 order's stored total must equal subtotal minus discount plus delivery fee, passed
        // through Mp.Yuvarla just as the expected value is.
        Assert.Equal(Mp.Yuvarla(s2.Ondalik("ara_toplam") - s2.Ondalik("indirim_tutari") + s2.Ondalik("teslimat_ucreti")), s2.Ondalik("toplam"));
        Assert.Equal("dolu", app.Bul("masa", Masa(app, "S2"))!.Metin("durum"));
    }

    [Fact]
    public void Adisyon_toplamlari_hesaplanir_masasiz_salon_ve_odenmemis_kapanis_reddedilir()
    {
        var app = Ortam.Demo();
        var urun = SadeUrun(app);
        long masa = Masa(app, "S3");
        // SadeUrun picks a product with no required options, so adding it needs no option choice.
        // The default quantity of 2 gives brut.
        long aid = MasaAdisyonuAc(app, masa, urun);
        var a = app.Bul("adisyon", aid)!;
        decimal brut = 2 * urun.Ondalik("satis_fiyati");
        Assert.Equal(brut, a.Ondalik("ara_toplam"));
        Assert.Equal(brut, a.Ondalik("toplam"));
        Assert.Equal(brut, a.Ondalik("kalan"));
        // Order numbers follow an "AD-" prefix plus six digits.
        Assert.Matches(@"^AD-\d{6}$", a.Metin("no"));
        Assert.Equal("dolu", app.Bul("masa", masa)!.Metin("durum"));

        // Saving only the discount rate on the existing order makes the rule recompute the total.
        // For example, with brut 100 a 10 percent rate gives 90.
        app.Islem(() => app.Kaydet("adisyon", new Kayit { ["indirim_orani"] = 10m }, aid, null, Sessiz));
        a = app.Bul("adisyon", aid)!;
        Assert.Equal(Mp.Yuvarla(brut * 0.9m), a.Ondalik("toplam"));

        // Closing an unpaid order must fail, and the reread shows the status left at "acik", so
        // the failed save leaves nothing behind.
        Assert.StartsWith("Adisyon kapatılamaz: ", Hatasi(() => app.Islem(() => app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi" }, aid, null, Sessiz))));
        Assert.Equal("acik", app.Bul("adisyon", aid)!.Metin("durum"));
        // A new order with no masa_id is rejected for the salon channel even though it carries a
        // line item. This suggests salon is the channel used when none is given.
        Assert.Equal("Salon kanalındaki adisyon için masa seçilmelidir.",
            Hatasi(() => app.Islem(() => app.Kaydet("adisyon", new Kayit(), null, [new Kayit { ["urun_id"] = urun.Id, ["miktar"] = 1m, ["birim_fiyat"] = 10m }], Sessiz))));
        // S2 already holds an open order in the demo, so a second order on it is refused.
        Assert.StartsWith("Bu masada zaten açık bir adisyon var.", Hatasi(() => app.Islem(() => app.Kaydet("adisyon", new Kayit { ["masa_id"] = Masa(app, "S2") }, null,
            [new Kayit { ["urun_id"] = urun.Id, ["miktar"] = 1m, ["birim_fiyat"] = 10m }], Sessiz))));
    }

    [Fact]
    public void Tam_odeme_masa_adisyonunu_kapatir_masayi_bosaltir_fazlasi_reddedilir()
    {
        var app = Ortam.Demo();
        long masa = Masa(app, "S3");
        long aid = MasaAdisyonuAc(app, masa, SadeUrun(app));
        decimal toplam = app.Bul("adisyon", aid)!.Ondalik("toplam");
        // Paying 5 more than the order total is rejected before any payment exists.
        Assert.StartsWith("Tahsilat tutarı adisyonun kalanından",
            Hatasi(() => app.Islem(() => app.Kaydet("odeme", new Kayit { ["adisyon_id"] = aid, ["tutar"] = toplam + 5m, ["yontem"] = "nakit" }, null, null, Sessiz))));
        // A payment equal to the total closes the order, sets paid to the total and remaining to
        // zero, frees the table, and links the payment to the single open shift.
        long oid = app.Islem(() => app.Kaydet("odeme", new Kayit { ["adisyon_id"] = aid, ["tutar"] = toplam, ["yontem"] = "kredi_karti" }, null, null, Sessiz));
        var a = app.Bul("adisyon", aid)!;
        Assert.Equal("kapandi", a.Metin("durum"));
        Assert.Equal(toplam, a.Ondalik("odenen"));
        Assert.Equal(0m, a.Ondalik("kalan"));
        Assert.Equal("bos", app.Bul("masa", masa)!.Metin("durum"));
        var odeme = app.Bul("odeme", oid)!;
        Assert.Equal(app.Db.DegerTam("SELECT id FROM vardiya WHERE durum = 'acik'"), odeme.Tam("vardiya_id"));
        // Once the order is closed, any further payment is refused. This holds even with no method
        // given, so the closed-order check comes first.
        Assert.Equal("Kapanmış ya da iptal edilmiş adisyona tahsilat eklenemez.",
            Hatasi(() => app.Islem(() => app.Kaydet("odeme", new Kayit { ["adisyon_id"] = aid, ["tutar"] = 1m }, null, null, Sessiz))));
    }

    [Fact]
    public void Veresiye_odemesi_musteri_kara_liste_ve_limit_denetlenir()
    {
        var app = Ortam.Demo();
        long aid = MasaAdisyonuAc(app, Masa(app, "S3"), SadeUrun(app));
        // A credit sale without a customer is rejected first; the next call adds a blacklisted
        // customer to reach the blacklist rule.
        Assert.Equal("Veresiye işlemi için müşteri seçilmelidir.",
            Hatasi(() => app.Islem(() => app.Kaydet("odeme", new Kayit { ["adisyon_id"] = aid, ["tutar"] = 1m, ["yontem"] = "veresiye" }, null, null, Sessiz))));
        long kara = app.Db.DegerTam("SELECT id FROM musteri WHERE kara_liste = 1 LIMIT 1");
        Assert.EndsWith("kara listede; veresiye yazılamaz.",
            Hatasi(() => app.Islem(() => app.Kaydet("odeme", new Kayit { ["adisyon_id"] = aid, ["tutar"] = 1m, ["yontem"] = "veresiye", ["musteri_id"] = kara }, null, null, Sessiz))));
        var m = app.Db.Satir("SELECT * FROM musteri WHERE veresiye_limiti > 0 AND kara_liste = 0 ORDER BY id LIMIT 1")!;
        // Logs in as the demo cashier before the limit check and the collection below run.
        Assert.True(app.GirisYap("kasiyer@demo.local", "Demo1234"));
        decimal bakiye = Mp.VeresiyeBakiye(app, m.Id);
        // The amount is the customer's remaining headroom plus one. For example, with a limit of
        // 500 and a balance of 320, it tries 181. A null adisyon_id makes this a credit entry not
        // tied to an order.
        Assert.StartsWith("Veresiye limiti aşılıyor",
            Hatasi(() => app.Islem(() => app.Kaydet("odeme", new Kayit { ["adisyon_id"] = null, ["tutar"] = m.Ondalik("veresiye_limiti") - bakiye + 1m, ["yontem"] = "veresiye", ["musteri_id"] = m.Id }, null, null, Sessiz))));
        // A credit collection of 40 must lower both the computed balance and the balance stored on
        // the customer row, so the two stay in step.
        app.Islem(() => app.Kaydet("odeme", new Kayit { ["tutar"] = 40m, ["yontem"] = "veresiye_tahsilat", ["musteri_id"] = m.Id }, null, null, Sessiz));
        Assert.Equal(bakiye - 40m, Mp.VeresiyeBakiye(app, m.Id));
        Assert.Equal(bakiye - 40m, app.Bul("musteri", m.Id)!.Ondalik("veresiye_bakiye"));
    }

    [Fact]
    public void Tahsilati_olan_adisyon_iptal_edilemez_kapanmis_adisyon_silinemez()
    {
        var app = Ortam.Demo();
        // The S5 demo order is partly paid but still open, which is the precondition for the
        // cancel rule.
        long s5 = app.Db.DegerTam("SELECT a.id FROM adisyon a WHERE a.masa_id = ? AND a.odenen > 0 AND a.durum <> 'kapandi'", Masa(app, "S5"));
        Assert.Equal("Tahsilatı olan adisyon iptal edilemez; önce tahsilatları silin.",
            Hatasi(() => app.Islem(() => app.Kaydet("adisyon", new Kayit { ["durum"] = "iptal" }, s5, null, Sessiz))));
        long kapali = app.Db.DegerTam("SELECT id FROM adisyon WHERE durum = 'kapandi' ORDER BY id LIMIT 1");
        // A closed order can't be deleted; the following Bul confirms the row survived.
        Assert.StartsWith("Kapanmış adisyon silinemez", Hatasi(() => app.Islem(() => { app.Sil("adisyon", kapali); return 0; })));
        Assert.NotNull(app.Bul("adisyon", kapali));
        // Silinen adisyondan sonra açılan adisyon günün son sıra numarasını tekrarlamaz.
        app.Sil("adisyon", app.Db.DegerTam("SELECT id FROM adisyon WHERE masa_id = ? AND durum = 'acik'", Masa(app, "T1")));
        var yeni = app.Bul("adisyon", MasaAdisyonuAc(app, Masa(app, "T1"), SadeUrun(app)))!;
        // Counts orders sharing the new order's gunluk_sira on the same day, taken from the first
        // ten characters of siparis_zamani. A count of 1 means the deleted order's number was not
        // reused.
        Assert.Equal(1, app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE gunluk_sira = ? AND substr(siparis_zamani, 1, 10) = ?", yeni.Tam("gunluk_sira"), Tr.AltMetin(yeni.Metin("siparis_zamani"), 0, 10)));
    }

    [Fact]
    public void Vardiya_sayilan_nakitsiz_kapanmaz_kapaninca_fark_hesaplanir_ikinci_acik_vardiya_reddedilir()
    {
        var app = Ortam.Demo();
        // Uses the demo's single open shift; the null-forgiving operator assumes it exists.
        var v = Mp.AcikVardiya(app)!;
        // A second open shift for the same cashier is refused.
        Assert.Equal("Bu kasiyerin zaten açık bir vardiyası var; önce onu kapatın.",
            Hatasi(() => app.Islem(() => app.Kaydet("vardiya", new Kayit { ["kasiyer_id"] = v.Tam("kasiyer_id"), ["acilis_nakit"] = 100m }, null, null, Sessiz))));
        // Closing a shift with no counted cash is refused.
        Assert.Equal("Vardiyayı kapatmak için kasada sayılan nakit tutarını girin.",
            Hatasi(() => app.Islem(() => app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi" }, v.Id, null, Sessiz))));
        var t = Mp.VardiyaToplamlar(app, v.Id);
        // Expected cash is opening cash plus cash and credit collections minus cash paid out. With
        // 100, 600, 40 and 75 this gives 665.
        decimal beklenen = v.Ondalik("acilis_nakit") + t.Ondalik("nakit_tahsilat") + t.Ondalik("veresiye_tahsilat") - t.Ondalik("kasadan_gider");
        // Counting 12.5 more than expected must store fark as +12.5.
        app.Islem(() => app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = beklenen + 12.5m, ["okc_z_toplam"] = 1000m }, v.Id, null, Sessiz));
        var k = app.Bul("vardiya", v.Id)!;
        Assert.Equal("kapandi", k.Metin("durum"));
        Assert.Equal(beklenen, k.Ondalik("beklenen_nakit"));
        Assert.Equal(12.5m, k.Ondalik("fark"));
        // The register difference is the Z total minus cash, card and meal-card takings. With
        // 1000, 600, 300 and 50 this gives 50.
        Assert.Equal(1000m - t.Ondalik("nakit_tahsilat") - t.Ondalik("kart_tahsilat") - t.Ondalik("yemek_karti_tahsilat"), k.Ondalik("okc_fark"));
        Assert.False(k.Bos("kapanis"));
        // Shift numbers use a "VR-" prefix plus six digits.
        Assert.Matches(@"^VR-\d{6}$", k.Metin("no"));
    }

    [Fact]
    public void Kasadan_gider_acik_vardiyaya_baglanir_vardiyasiz_reddedilir_tekrarlayan_ileri_tarih_alir()
    {
        var app = Ortam.Demo();
        var v = Mp.AcikVardiya(app)!;
        decimal onceki = Mp.VardiyaToplamlar(app, v.Id).Ondalik("kasadan_gider");
        // A cash-from-till expense is attached to the open shift automatically. The recurring flag
        // sets the next date one month on.
        long gid = app.Islem(() => app.Kaydet("gider", new Kayit { ["tarih"] = "2026-03-31", ["kategori"] = "mutfak_alisveris", ["tutar"] = 75m, ["odeme_yontemi"] = "nakit_kasadan", ["tekrarlayan"] = 1 }, null, null, Sessiz));
        var g = app.Bul("gider", gid)!;
        Assert.Equal(v.Id, g.Tam("vardiya_id"));
        // The expected next date is the month-end day one month later: the target month is
        // shorter, so the day is clamped to its last day.
        Assert.Equal("2026-04-30", g.Metin("sonraki_tarih"));
        // The expense is also added to the shift's stored running total.
        Assert.Equal(onceki + 75m, app.Bul("vardiya", v.Id)!.Ondalik("kasadan_gider"));

        // A counted cash of zero is enough to close the shift, because the rule only rejects a
        // missing amount.
        app.Islem(() => app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = 0m }, v.Id, null, Sessiz));
        // With no shift open, a cash-from-till expense has nowhere to attach and is refused.
        Assert.Equal("Kasadan ödeme için açık kasa vardiyası gerekir.",
            Hatasi(() => app.Islem(() => app.Kaydet("gider", new Kayit { ["tarih"] = Tr.Bugun(), ["kategori"] = "mutfak_alisveris", ["tutar"] = 10m, ["odeme_yontemi"] = "nakit_kasadan" }, null, null, Sessiz))));
    }

    [Fact]
    public void Alis_faturasi_stok_ortalama_maliyet_recete_ve_enflasyon_alarmini_gunceller()
    {
        var app = Ortam.Demo();
        // Picks a raw material with cost and stock that is used by at least one recipe, so one
        // purchase can move its stock, its average cost, a recipe cost and the price alarm
        // together.
        var h = app.Db.Satir("SELECT h.* FROM hammadde h WHERE h.ortalama_maliyet > 0 AND h.mevcut_stok > 0 AND EXISTS (SELECT 1 FROM recete_kalem r WHERE r.hammadde_id = h.id) ORDER BY h.id LIMIT 1")!;
        long urunId = app.Db.DegerTam("SELECT urun_id FROM recete_kalem WHERE hammadde_id = ? ORDER BY id LIMIT 1", h.Id);
        decimal receteOnce = app.Bul("urun", urunId)!.Ondalik("recete_maliyet");
        // The purchase price is 1.5 times the last purchase price. The rise is meant to set off
        // the inflation alarm checked at the end.
        decimal stok = h.Ondalik("mevcut_stok"), ort = h.Ondalik("ortalama_maliyet"), fiyat = Mp.Yuvarla(h.Ondalik("son_alis_fiyati") * 1.5m);
        var bildirimler = new List<string>();
        // Collects every message raised through Bildirildi during the save below.
        app.Bildirildi += (_, mesaj) => bildirimler.Add(mesaj);
        long alisId = app.Islem(() => app.Kaydet("alis", new Kayit { ["tedarikci_id"] = app.Db.DegerTam("SELECT id FROM tedarikci LIMIT 1"), ["fatura_tarihi"] = Mp.GunEkle(1) }, null,
            [new Kayit { ["hammadde_id"] = h.Id, ["miktar"] = 10m, ["birim_fiyat"] = fiyat, ["kdv_orani"] = 10m }], Sessiz));

        var alis = app.Bul("alis", alisId)!;
        // The grand total includes 10 percent VAT. For example, 10 units at 20 give 200, then 220
        // with VAT.
        Assert.Equal(Mp.Yuvarla(10m * fiyat * 1.1m), alis.Ondalik("genel_toplam"));
        Assert.Equal("odenmedi", alis.Metin("odeme_durumu"));
        var sonra = app.Bul("hammadde", h.Id)!;
        // Stock rises by exactly the purchased 10; Mp.Yuvarla with 3 is applied to the expected
        // value.
        Assert.Equal(Mp.Yuvarla(stok + 10m, 3), sonra.Ondalik("mevcut_stok"));
        // Saklanan ortalama kuruşa yuvarlıdır; kural hareketleri yuvarlamadan yeniden oynatır: fark en çok bir kuruş.
        Assert.InRange(sonra.Ondalik("ortalama_maliyet") - (stok * ort + 10m * fiyat) / (stok + 10m), -0.011m, 0.011m);
        Assert.Equal(fiyat, sonra.Ondalik("son_alis_fiyati"));
        // The recipe using this material must now cost more than before.
        Assert.True(app.Bul("urun", urunId)!.Ondalik("recete_maliyet") > receteOnce);
        Assert.Contains(bildirimler, b => b.StartsWith("Enflasyon alarmı: " + h.Metin("ad") + " %", StringComparison.Ordinal));
    }

    [Fact]
    public void Elle_stok_hareketinde_alis_reddedilir_fire_eksiye_cevrilir_ve_stok_duser()
    {
        var app = Ortam.Demo();
        var h = app.Db.Satir("SELECT * FROM hammadde WHERE mevcut_stok > 5 ORDER BY id LIMIT 1")!;
        // Purchase movements can't be entered by hand; the message also lists sales deductions and
        // complimentary items.
        Assert.StartsWith("Alış, satış düşümü ve ikram hareketleri",
            Hatasi(() => app.Islem(() => app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = h.Id, ["tur"] = "alis", ["miktar"] = 3m }, null, null, Sessiz))));
        // A waste entry of positive 2 is stored as -2. Its amount is the signed quantity times
        // unit cost, and stock falls by 2.
        long sid = app.Islem(() => app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = h.Id, ["tur"] = "fire", ["miktar"] = 2m }, null, null, Sessiz));
        var s = app.Bul("stok_hareket", sid)!;
        Assert.Equal(-2m, s.Ondalik("miktar"));
        Assert.Equal(Mp.Yuvarla(-2m * s.Ondalik("birim_maliyet")), s.Ondalik("tutar"));
        Assert.Equal(Mp.Yuvarla(h.Ondalik("mevcut_stok") - 2m, 3), app.Bul("hammadde", h.Id)!.Ondalik("mevcut_stok"));
        long otomatik = app.Db.DegerTam("SELECT id FROM stok_hareket WHERE adisyon_id IS NOT NULL LIMIT 1");
        // A movement carrying an adisyon_id was created automatically and can't be deleted by
        // hand.
        Assert.StartsWith("Bu hareket adisyondan ya da alış faturasından otomatik oluştu", Hatasi(() => app.Islem(() => { app.Sil("stok_hareket", otomatik); return 0; })));
    }

    [Fact]
    public void Urun_yasak_adla_reddedilir_receteyle_maliyet_orani_ve_onerilen_fiyat_hesaplanir()
    {
        var app = Ortam.Demo();
        // A product named as a service charge is rejected by name.
        Assert.StartsWith("Fiyat Etiketi Yönetmeliği gereği",
            Hatasi(() => app.Islem(() => app.Kaydet("urun", new Kayit { ["ad"] = "Servis ücreti", ["satis_fiyati"] = 10m }, null, null, Sessiz))));
        // A new raw material costing 40 per kg, used by the recipe below.
        long hid = app.Islem(() => app.Kaydet("hammadde", new Kayit { ["ad"] = "Deneme kıyma", ["birim"] = "kg", ["ortalama_maliyet"] = 40m }, null, null, Sessiz));
        // One recipe line of 1 kg with 10 percent waste, in a product selling at 200 with 10
        // percent VAT and a yield of 2 portions.
        long uid = app.Islem(() => app.Kaydet("urun", new Kayit { ["ad"] = "Deneme pide", ["kategori_id"] = app.Db.DegerTam("SELECT id FROM kategori LIMIT 1"), ["satis_fiyati"] = 200m, ["kdv_orani"] = 10m, ["verim_porsiyon"] = 2m }, null,
            [new Kayit { ["hammadde_id"] = hid, ["miktar"] = 1m, ["fire_orani"] = 10m }], Sessiz));
        var u = app.Bul("urun", uid)!;
        // Package price and target cost ratio get defaults: package price copies the sale price,
        // and the target ratio is 30.
        Assert.Equal(200m, u.Ondalik("paket_fiyati"));
        Assert.Equal(30m, u.Ondalik("hedef_maliyet_orani"));
        Assert.False(u.Bos("fiyat_degisim_tarihi"));
        // The recipe total is 1 × 40 × 1.10 = 44, and dividing by the 2-portion yield gives a
        // per-portion cost of 22.
        Assert.Equal(44m, u.Ondalik("recete_toplam"));
        Assert.Equal(22m, u.Ondalik("recete_maliyet"));
        // The cost ratio is measured against the price without VAT: 22 / (200 / 1.10) = 0.121,
        // stored as 12.1.
        Assert.Equal(12.1m, u.Ondalik("maliyet_orani"));
        Assert.Equal(Mp.OnerilenFiyat(app, u.Ondalik("recete_maliyet"), 30m, 10m), u.Ondalik("onerilen_fiyat"));
    }

    [Fact]
    public void Hammadde_maliyeti_degisince_kullanan_receteler_yeniden_fiyatlanir()
    {
        var app = Ortam.Demo();
        // Reads a recipe line together with its material's current average cost as hm, before the
        // change.
        var r = app.Db.Satir("SELECT r.*, h.ortalama_maliyet AS hm FROM recete_kalem r JOIN hammadde h ON h.id = r.hammadde_id WHERE h.ortalama_maliyet > 0 ORDER BY r.id LIMIT 1")!;
        decimal once = app.Bul("urun", r.Tam("urun_id"))!.Ondalik("recete_toplam");
        // Doubling the material's average cost must flow into every recipe line that uses it.
        app.Islem(() => app.Kaydet("hammadde", new Kayit { ["ortalama_maliyet"] = r.Ondalik("hm") * 2 }, r.Tam("hammadde_id"), null, Sessiz));
        var yeni = app.Db.Satir("SELECT * FROM recete_kalem WHERE id = ?", r.Id)!;
        Assert.Equal(Mp.Yuvarla(r.Ondalik("hm") * 2), yeni.Ondalik("birim_maliyet"));
        // The product's recipe total moves by exactly this line's change, old line cost out and
        // new line cost in.
        Assert.Equal(Mp.Yuvarla(once - r.Ondalik("maliyet") + yeni.Ondalik("maliyet")), app.Bul("urun", r.Tam("urun_id"))!.Ondalik("recete_toplam"));
    }

    [Fact]
    public void Secenek_kategorisini_urunden_alir_urunsuz_kategorisiz_reddedilir()
    {
        var app = Ortam.Demo();
        // An option with neither a product nor a category is refused.
        Assert.Equal("Seçeneğin geçerli olacağı ürünü ya da kategoriyi seçin.",
            Hatasi(() => app.Islem(() => app.Kaydet("secenek", new Kayit { ["ad"] = "Acılı", ["grup"] = "sos" }, null, null, Sessiz))));
        var urun = SadeUrun(app);
        long sid = app.Islem(() => app.Kaydet("secenek", new Kayit { ["ad"] = "Acılı", ["grup"] = "sos", ["urun_id"] = urun.Id }, null, null, Sessiz));
        // An option given only a product copies that product's category.
        Assert.Equal(urun.Tam("kategori_id"), app.Bul("secenek", sid)!.Tam("kategori_id"));
    }

    [Fact]
    public void Acik_adisyonu_olan_masa_kapatilamaz()
    {
        var app = Ortam.Demo();
        // S2 has an open order in the demo, so closing it is refused; S3 has none and closes.
        Assert.Equal("Açık adisyonu olan masa kapatılamaz.",
            Hatasi(() => app.Islem(() => app.Kaydet("masa", new Kayit { ["durum"] = "kapali" }, Masa(app, "S2"), null, Sessiz))));
        app.Islem(() => app.Kaydet("masa", new Kayit { ["durum"] = "kapali" }, Masa(app, "S3"), null, Sessiz));
        Assert.Equal("kapali", app.Bul("masa", Masa(app, "S3"))!.Metin("durum"));
    }

    [Fact]
    public void Personel_PINi_ozetlenerek_saklanir_kisa_ya_da_baskasinin_PINi_reddedilir()
    {
        var app = Ortam.Demo();
        // PINs must be 4 to 6 digits, so "12" fails.
        Assert.Equal("PIN 4–6 haneli bir sayı olmalı.",
            Hatasi(() => app.Islem(() => app.Kaydet("personel", new Kayit { ["ad_soyad"] = "Deniz Ak", ["gorev"] = "kasiyer", ["pin_yeni"] = "12" }, null, null, Sessiz))));
        // "1111" belongs to existing demo staff, so duplicates are detected against stored PINs.
        Assert.Equal("Bu PIN başka bir personelde kullanılıyor; farklı bir PIN seçin.",
            Hatasi(() => app.Islem(() => app.Kaydet("personel", new Kayit { ["ad_soyad"] = "Deniz Ak", ["gorev"] = "kasiyer", ["pin_yeni"] = "1111" }, null, null, Sessiz))));
        // A five-digit PIN with a leading zero is accepted and kept as a string, so the zero
        // survives.
        long pid = app.Islem(() => app.Kaydet("personel", new Kayit { ["ad_soyad"] = "Deniz Ak", ["gorev"] = "kasiyer", ["pin_yeni"] = "04321" }, null, null, Sessiz));
        var p = app.Bul("personel", pid)!;
        // The plain PIN field is cleared after saving, and the stored value does not contain it in
        // clear. Only Kimlik.SifreDogrula can confirm a match.
        Assert.True(p.Bos("pin_yeni"));
        Assert.DoesNotContain("04321", p.Metin("pin_ozet"));
        Assert.True(Kimlik.SifreDogrula("04321", p.Metin("pin_ozet")));
        // pin_var is stored as a long 1, which is why the expected value is 1L rather than int 1.
        Assert.Equal(1L, p["pin_var"]);
        Assert.Equal(pid, Mp.PinDogrula(app, "04321")?.Id);
    }

    [Fact]
    public void Platform_hakedisi_donem_toplamlarini_doldurur_mukerrer_donemi_reddeder_yatani_karsilastirir()
    {
        var app = Ortam.Demo();
        long kanal = app.Db.DegerTam("SELECT id FROM kanal WHERE tur = 'platform' ORDER BY id LIMIT 1");
        string bas = Mp.GunEkle(-9), bit = Mp.GunEkle(-3);
        // Removes any earlier settlement for this channel and period so the insert below does not
        // hit the duplicate rule.
        app.Db.Sorgu("DELETE FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanal, bas, bit);
        // Computes the period figures before saving, to compare with what the rule writes.
        var beklenen = Mp.PlatformDonem(app, kanal, bas, bit);
        long hid = app.Islem(() => app.Kaydet("hakedis", new Kayit { ["kanal_id"] = kanal, ["donem_bas"] = bas, ["donem_bit"] = bit }, null, null, Sessiz));
        var h = app.Bul("hakedis", hid)!;
        Assert.True(beklenen.Tam("siparis_sayisi") > 0);
        Assert.Equal(beklenen.Tam("siparis_sayisi"), h.Tam("siparis_sayisi"));
        // The expected payout is the online net minus commission on payments taken at the door.
        // The status starts at "bekliyor" with zero difference.
        Assert.Equal(beklenen.Ondalik("online_net") - beklenen.Ondalik("kapida_komisyon"), h.Ondalik("beklenen_odeme"));
        Assert.Equal("bekliyor", h.Metin("durum"));
        Assert.Equal(0m, h.Ondalik("fark"));
        Assert.Equal("Bu platform ve dönem için hakediş kaydı zaten var.",
            Hatasi(() => app.Islem(() => app.Kaydet("hakedis", new Kayit { ["kanal_id"] = kanal, ["donem_bas"] = bas, ["donem_bit"] = bit }, null, null, Sessiz))));
        // Recording a deposit 50 below the expected payout sets the difference to -50 and the
        // status to "eksik".
        app.Islem(() => app.Kaydet("hakedis", new Kayit { ["yatan_tutar"] = h.Ondalik("beklenen_odeme") - 50m }, hid, null, Sessiz));
        h = app.Bul("hakedis", hid)!;
        Assert.Equal("eksik", h.Metin("durum"));
        Assert.Equal(-50m, h.Ondalik("fark"));
    }

    [Fact]
    public void Bosluklu_yazilan_telefon_rakamlarla_saklanir_paket_masasinin_aramasi_musteriyi_bulur()
    {
        var app = Ortam.Demo();
        // A customer added through the delivery command returns a redirect parameter carrying the
        // phone in digit-only form.
        var ps = app.Islem(() => Mp.PaketIslem(app, new Kayit { ["komut"] = "musteri_ekle", ["ad_soyad"] = "Ece Yurt", ["telefon"] = "0532 987 65 43" }, false));
        // Saved without app.Islem. The +90 prefixed phone must be stored so that a local-format
        // search finds it, and "yok" in the second phone must end up empty.
        long formdan = app.Kaydet("musteri", new Kayit { ["ad_soyad"] = "Can Er", ["telefon"] = "+90 (533) 444 55 66", ["telefon2"] = "yok" }, null, null, Sessiz);
        // PaketSayfasi.MusteriKarti'nın tam eşleşme araması
        long Ara(string tel) => app.Db.DegerTam("SELECT id FROM musteri WHERE telefon = ? OR telefon2 = ? ORDER BY id LIMIT 1", Alan.TelefonCoz(tel), Alan.TelefonCoz(tel));
        Assert.Equal("05329876543", ps.GitParametre!["tel"]);
        Assert.Equal(app.Db.DegerTam("SELECT id FROM musteri WHERE ad_soyad = 'Ece Yurt'"), Ara("0532 987 65 43"));
        Assert.Equal(formdan, Ara("0533 444 55 66"));
        Assert.True(app.Bul("musteri", formdan)!.Bos("telefon2"));
    }

    [Fact]
    public void Tarih_saat_alani_gun_ay_yil_saatle_okunur_saniyeli_saklanir_okunamayan_reddedilir()
    {
        // Day.month.year with a time gains seconds; surrounding spaces and single-digit parts are
        // accepted.
        Assert.Equal("2026-12-11 14:30:00", Alan.TarihSaatCoz("11.12.2026 14:30"));
        Assert.Equal("2026-02-01 09:05:00", Alan.TarihSaatCoz(" 1.2.2026 9:05 "));
        // A date with no time gets midnight, and an already stored format passes through
        // unchanged.
        Assert.Equal("2026-12-11 00:00:00", Alan.TarihSaatCoz("11.12.2026"));
        Assert.Equal("2026-12-11 02:57:44", Alan.TarihSaatCoz("2026-12-11 02:57:44"));
        // An impossible day of the month and free text both return null instead of a guess.
        Assert.Null(Alan.TarihSaatCoz("31.02.2026 10:00"));
        Assert.Null(Alan.TarihSaatCoz("yarın 14:30"));
    }
}
