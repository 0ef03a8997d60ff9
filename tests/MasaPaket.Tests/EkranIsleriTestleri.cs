/*
 * Drives the sector's screen commands the way the pages do, each test on a freshly built demo
 * database, and checks both the results and the stored rows. The Pos, Paket and Mutfak helpers run
 * Mp.PosIslem, Mp.PaketIslem and Mp.MutfakIslem inside app.Islem, so each command is one
 * transaction. A rejected command leaves no partial rows, which several tests assert directly.
 * Expected figures are recomputed by hand from raw rows and the R rounding is applied to both
 * sides. Rejections are compared by their exact Hata message. Operations that report through
 * notifications instead of returning a result are observed with the list from Dinle.
 */
namespace MasaPaket.Tests;

using System.Globalization;
using CY.Veri;

/// <summary>Sektörün ekran işleri, sayfaların çağırdığı gibi demo veri üzerinde: adisyon ekranı, paket masası,
/// mutfak ekranı, vardiya ve gün sonu, kurye hakedişi, toplu fiyat, sayım, kanal kârlılığı, ürün satış sınıfları,
/// platform mutabakatı.</summary>
public class EkranIsleriTestleri
{
    /// <summary>
    /// Invariant culture makes the dates and decimals below format the same way on any machine.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // --- Demo satırlarını bulma ve sayfaların çalıştırıcıları ---
    static long Id(Uygulama app, string sql, params object?[] p) => app.Db.DegerTam(sql, p);
    static long Urun(Uygulama app, string ad) => Id(app, "SELECT id FROM urun WHERE ad = ?", ad);
    static long Personel(Uygulama app, string ad) => Id(app, "SELECT id FROM personel WHERE ad_soyad = ?", ad);
    static decimal Fiyat(Uygulama app, long urun) => app.Db.DegerOndalik("SELECT satis_fiyati FROM urun WHERE id = ?", urun);
    /// <summary>
    /// Returns the empty tables in floor-plan order (sira, then id). Tests can therefore take [0],
    /// [1] and [2] as three distinct free tables.
    /// </summary>
    static List<long> BosMasalar(Uygulama app) => app.Db.KolonTam("SELECT id FROM masa WHERE durum = 'bos' ORDER BY sira, id");
    static string? MasaDurumu(Uygulama app, long masa) => app.Db.DegerMetin("SELECT durum FROM masa WHERE id = ?", masa);
    /// <summary>
    /// Returns the newest line for a product on a bill, so a product added again resolves to its
    /// latest line.
    /// </summary>
    static Kayit Kalem(Uygulama app, long aid, long urun) => app.Db.Satir("SELECT * FROM adisyon_kalem WHERE adisyon_id = ? AND urun_id = ? ORDER BY id DESC LIMIT 1", aid, urun)!;
    /// <summary>
    /// Returns a yyyy-MM-dd string relative to Saat.Bugun. For example, Gun(-14) is 14 days before
    /// the application's today.
    /// </summary>
    static string Gun(int fark) => Saat.Bugun.AddDays(fark).ToString("yyyy-MM-dd", Inv);
    /// <summary>
    /// Rounds to two decimals with halves away from zero. For example, 12.345 becomes 12.35 and
    /// −0.005 becomes −0.01.
    /// </summary>
    static decimal R(decimal x) => Math.Round(x, 2, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Writes two decimals with a comma and no thousands grouping, the way an amount is typed into
    /// the screen. For example, 1234.5 becomes "1234,50".
    /// </summary>
    static string Tl(decimal x) => x.ToString("0.00", Inv).Replace('.', ',');
    /// <summary>
    /// ThrowsAny also accepts subclasses of Hata, and the helper returns only the message for an
    /// exact comparison.
    /// </summary>
    static string Red(Func<object?> f) => Assert.ThrowsAny<Hata>(f).Message;

    /// <summary>PosSayfasi'nın çalıştırıcısı gibi: adisyonu okur, komutu tek hareket içinde yürütür.</summary>
    static PosSonucu Pos(Uygulama app, long? aid, Kayit p, PosBaglami? baglam = null)
    {
        // A null bill id passes a null bill to PosIslem, which then opens a new bill from the
        // context (table, or channel and customer). When no context is given, an empty PosBaglami
        // is used.
        var adisyon = aid is long id ? app.Bul("adisyon", id) : null;
        return app.Islem(() => Mp.PosIslem(app, p, adisyon, baglam ?? new PosBaglami()));
    }
    static PaketSonucu Paket(Uygulama app, Kayit p, bool kuryeModu = false) => app.Islem(() => Mp.PaketIslem(app, p, kuryeModu));
    static string Mutfak(Uygulama app, string komut) => app.Islem(() => Mp.MutfakIslem(app, new Kayit { ["komut"] = komut }));
    /// <summary>
    /// The handler is never detached. The returned list keeps filling for the life of the
    /// application, so tests read the latest entry with [^1].
    /// </summary>
    static List<(string Tur, string Mesaj)> Dinle(Uygulama app)
    {
        var liste = new List<(string, string)>();
        app.Bildirildi += (tur, mesaj) => liste.Add((tur, mesaj));
        return liste;
    }

    // ============================ 1. ADİSYON EKRANI ============================

    [Fact]
    public void Adisyon_ekrani_kalem_ekler_mutfaga_gonderir_PINle_ikram_iptal_eder_indirim_ve_pay_hesaplar()
    {
        var app = Ortam.Demo();
        long masa = BosMasalar(app)[0];
        var baglam = new PosBaglami(Masa: masa);
        long adana = Urun(app, "Adana kebap"), kahve = Urun(app, "Türk kahvesi"), ayran = Urun(app, "Ayran"),
            mercimek = Urun(app, "Mercimek çorbası"), salata = Urun(app, "Çoban salata");
        // Demo'da zorunlu seçenek yok: yönetici kahvenin şeker grubunu seçenek kaydından zorunlu yapar.
        long orta = Id(app, "SELECT id FROM secenek WHERE urun_id = ? AND ad = 'Orta'", kahve);
        app.Islem(() => app.Kaydet("secenek", new Kayit { ["zorunlu"] = 1 }, orta));
        Assert.Equal(1, Id(app, "SELECT COUNT(*) FROM secenek WHERE zorunlu = 1 AND urun_id = ?", kahve));

        Assert.Equal("Ürün seçin.", Red(() => Pos(app, null, new Kayit { ["komut"] = "ekle" }, baglam)));
        Assert.Equal("«Türk kahvesi» için «Şeker» seçimi zorunludur.", Red(() => Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = kahve }, baglam)));
        // Both failed adds left no open bill on the table. The rejected first add did not create a
        // bill before it failed.
        Assert.Equal(0, Id(app, "SELECT COUNT(*) FROM adisyon WHERE masa_id = ? AND durum NOT IN ('kapandi','iptal')", masa));

        // The first add has no bill id, so it opens a bill on the context's table. Quantity and
        // guest count arrive as strings, as they would from form fields.
        var s = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = adana, ["miktar"] = "2", ["kisi"] = "3" }, baglam);
        long aid = s.Adisyon!.Value;
        Assert.Equal("2 × Adana kebap eklendi.", s.Mesaj);
        var a = app.Bul("adisyon", aid)!;
        // A new table bill starts as "acik" and takes the guest count from the first add. Its
        // total is quantity times the salon sale price.
        Assert.Equal(("acik", masa, 3L, 2 * Fiyat(app, adana)), (a.Metin("durum"), a.Tam("masa_id"), a.Tam("kisi_sayisi"), a.Ondalik("toplam")));
        Assert.Equal("salon", app.Db.DegerMetin("SELECT tur FROM kanal WHERE id = ?", a.Tam("kanal_id")));
        Assert.Equal("dolu", MasaDurumu(app, masa));
        // Options are passed as a string of option ids, and an empty string means none were
        // chosen.
        foreach (var (urun, secenek) in new[] { (kahve, orta.ToString(Inv)), (ayran, ""), (mercimek, ""), (salata, "") })
            Pos(app, aid, new Kayit { ["komut"] = "ekle", ["urun_id"] = urun, ["secenek"] = secenek, ["miktar"] = "1" }, baglam);
        var kahveK = Kalem(app, aid, kahve);
        Assert.Equal(("Orta", orta.ToString(Inv)), (kahveK.Metin("secenek_metni"), kahveK.Metin("secenek_ids")));

        // Gönderilmemiş satır: adet ve sil.
        Pos(app, aid, new Kayit { ["komut"] = $"adet:{kahveK.Id}:1" });
        Pos(app, aid, new Kayit { ["komut"] = $"sil:{Kalem(app, aid, ayran).Id}" });
        // "adet:{id}:1" adds one to the line. The coffee line started at 1 and now reads 2, so the
        // value is a change, not a new quantity.
        Assert.Equal(2m, Kalem(app, aid, kahve).Ondalik("miktar"));
        Assert.Equal(0, Id(app, "SELECT COUNT(*) FROM adisyon_kalem WHERE adisyon_id = ? AND urun_id = ?", aid, ayran));

        // The four remaining unsent lines are kebab, coffee, soup and salad, because ayran was
        // deleted. The result asks for a kitchen slip ("mutfak").
        s = Pos(app, aid, new Kayit { ["komut"] = "gonder" });
        Assert.Equal(("4 satır mutfağa gönderildi.", "mutfak"), (s.Mesaj, s.Fis));
        Assert.Equal("mutfakta", app.Bul("adisyon", aid)!.Metin("durum"));
        Assert.Equal(0, Id(app, "SELECT COUNT(*) FROM adisyon_kalem WHERE adisyon_id = ? AND COALESCE(mutfak_durumu,'') <> 'gonderildi'", aid));

        // Gönderilmiş satır: kasiyer PIN'iyle ikram; garson PIN'siz iptal edemez, kasiyerin PIN'iyle eder.
        long elif = Personel(app, "Elif Yıldız");
        s = Pos(app, aid, new Kayit { ["komut"] = "onay", ["kalem_id"] = kahveK.Id, ["tur"] = "ikram", ["neden"] = "diger", ["pin"] = "1111" });
        Assert.EndsWith("ikram edildi; onaylayan: Elif Yıldız", s.Mesaj);
        long mercimekK = Kalem(app, aid, mercimek).Id;
        Assert.True(app.GirisYap("garson@demo.local", "Demo1234"));
        Assert.Equal("Bu işlem için kasiyer ya da yönetici PIN onayı gerekir.",
            Red(() => Pos(app, aid, new Kayit { ["komut"] = "onay", ["kalem_id"] = mercimekK, ["tur"] = "iptal", ["neden"] = "musteri_vazgecti", ["pin"] = "" })));
        // With the PIN, the waiter's session is allowed to cancel. The message carries the
        // reason's label and notes that the line had already been sent.
        s = Pos(app, aid, new Kayit { ["komut"] = "onay", ["kalem_id"] = mercimekK, ["tur"] = "iptal", ["neden"] = "musteri_vazgecti", ["pin"] = "1111" });
        Assert.EndsWith("iptal edildi — Müşteri vazgeçti, mutfağa gönderilmişti; onaylayan: Elif Yıldız", s.Mesaj);
        app.CikisYap();
        var kk = Kalem(app, aid, kahve);
        var mk = Kalem(app, aid, mercimek);
        decimal kahveTutar = 2 * Fiyat(app, kahve), mercimekTutar = Fiyat(app, mercimek);
        // The comped line keeps its cost in ikram_tutar and has tutar zero. Its quantity is 2
        // after the earlier increment, so the amount is twice the price.
        Assert.Equal((1L, elif, 0m, kahveTutar), (kk.Tam("ikram"), kk.Tam("onaylayan_id"), kk.Ondalik("tutar"), kk.Ondalik("ikram_tutar")));
        Assert.Equal((1L, "musteri_vazgecti", elif, mercimekTutar), (mk.Tam("iptal"), mk.Metin("iptal_nedeni"), mk.Tam("onaylayan_id"), mk.Ondalik("iptal_tutar")));
        // The subtotal leaves out the comped and cancelled lines and counts only two kebabs and
        // the salad. The bill tracks those removed amounts separately.
        decimal ara = 2 * Fiyat(app, adana) + Fiyat(app, salata);
        a = app.Bul("adisyon", aid)!;
        Assert.Equal((ara, kahveTutar, mercimekTutar), (a.Ondalik("ara_toplam"), a.Ondalik("ikram_tutari"), a.Ondalik("iptal_tutari")));

        // %10 indirim ve işaretli satırın (salata) indirim dağıtılmış payı.
        Assert.Equal("İndirim uygulandı.", Pos(app, aid, new Kayit { ["komut"] = "indirim", ["oran"] = "10", ["tutar"] = "0", ["pin"] = "" }).Mesaj);
        a = app.Bul("adisyon", aid)!;
        // Ten percent of the subtotal is taken off the total, and the remaining amount follows
        // because nothing has been paid yet. For example, 1000 gives a discount of 100, a total of
        // 900 and a remaining amount of 900.
        Assert.Equal((R(ara * 0.1m), R(ara * 0.9m), R(ara * 0.9m)), (a.Ondalik("indirim_tutari"), a.Ondalik("toplam"), a.Ondalik("kalan")));
        // "bol" with a line id returns that line's share of the bill in Ek["tutar"], with the
        // discount spread over it. The salad is expected at 90% of its price.
        s = Pos(app, aid, new Kayit { ["komut"] = "bol", ["kalem"] = Kalem(app, aid, salata).Id.ToString(Inv) });
        Assert.Equal(R(Fiyat(app, salata) * 0.9m), Tr.SayiCoz(s.Ek["tutar"]));
    }

    [Fact]
    public void Adisyon_hesabi_istenir_iki_yontemle_odenip_kapanir_masa_bosalir_ve_veresiyeye_yazilir()
    {
        var app = Ortam.Demo();
        var bos = BosMasalar(app);
        long kiymali = Urun(app, "Kıymalı pide"), ayran = Urun(app, "Ayran"), lahmacun = Urun(app, "Lahmacun");
        long vardiya = Id(app, "SELECT id FROM vardiya WHERE durum = 'acik'");
        // The positional argument to PosBaglami is the table.
        long aid = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = kiymali }, new PosBaglami(bos[0])).Adisyon!.Value;
        Pos(app, aid, new Kayit { ["komut"] = "ekle", ["urun_id"] = ayran, ["miktar"] = "2" });
        decimal toplam = Fiyat(app, kiymali) + 2 * Fiyat(app, ayran);

        var s = Pos(app, aid, new Kayit { ["komut"] = "hesap" });
        Assert.Equal(("Masa «hesap istendi» olarak işaretlendi.", "hesap"), (s.Mesaj, s.Fis));
        Assert.Equal("hesap_istendi", MasaDurumu(app, bos[0]));

        s = Pos(app, aid, new Kayit { ["komut"] = "odeme", ["tutar"] = "200", ["yontem"] = "nakit" });
        // After a partial payment, Plan stays false and the message reports the remaining amount.
        Assert.False(s.Plan);
        Assert.Contains("Kalan:", s.Mesaj);
        var a = app.Bul("adisyon", aid)!;
        Assert.Equal(("acik", 200m, toplam - 200m), (a.Metin("durum"), a.Ondalik("odenen"), a.Ondalik("kalan")));
        s = Pos(app, aid, new Kayit { ["komut"] = "odeme", ["tutar"] = Tl(toplam - 200m), ["yontem"] = "kredi_karti" });
        // The closing payment sets Plan to true. It closes the bill, frees the table and records
        // the shift.
        Assert.True(s.Plan);
        Assert.EndsWith("Adisyon kapandı.", s.Mesaj);
        a = app.Bul("adisyon", aid)!;
        Assert.Equal(("kapandi", toplam, 0m, vardiya), (a.Metin("durum"), a.Ondalik("odenen"), a.Ondalik("kalan"), a.Tam("vardiya_id")));
        Assert.Equal("bos", MasaDurumu(app, bos[0]));
        var odemeler = app.Db.Satirlar("SELECT yontem, tutar, vardiya_id FROM odeme WHERE adisyon_id = ? ORDER BY id", aid)
            .Select(o => (o.Metin("yontem"), o.Ondalik("tutar"), o.Tam("vardiya_id"))).ToList();
        Assert.Equal(new[] { ("nakit", 200m, vardiya), ("kredi_karti", toplam - 200m, vardiya) }, odemeler);

        // Limitli esnaf müşteriye veresiye: kalanın tamamı hesaba yazılır, masa kapanır.
        long musteri = Id(app, "SELECT id FROM musteri WHERE veresiye_limiti > 0 AND kara_liste = 0 ORDER BY veresiye_limiti DESC, id LIMIT 1");
        // The credit balance is credit sales minus credit collections, summed over this customer's
        // payment rows.
        string bakiyeSql = "SELECT COALESCE(SUM(CASE WHEN yontem = 'veresiye' THEN tutar WHEN yontem = 'veresiye_tahsilat' THEN -tutar ELSE 0 END),0) FROM odeme WHERE musteri_id = ?";
        decimal bakiye = app.Db.DegerOndalik(bakiyeSql, musteri);
        long aid2 = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = lahmacun }, new PosBaglami(bos[1])).Adisyon!.Value;
        // Credit posts the whole remaining amount as a single "veresiye" payment tied to the
        // customer. It also writes the customer onto the bill and closes it.
        s = Pos(app, aid2, new Kayit { ["komut"] = "veresiye", ["musteri_id"] = musteri.ToString(Inv), ["pin"] = "" });
        Assert.True(s.Plan);
        Assert.EndsWith(" hesabına veresiye yazıldı.", s.Mesaj);
        var a2 = app.Bul("adisyon", aid2)!;
        Assert.Equal(("kapandi", musteri), (a2.Metin("durum"), a2.Tam("musteri_id")));
        var v = app.Db.Satir("SELECT * FROM odeme WHERE adisyon_id = ?", aid2)!;
        Assert.Equal(("veresiye", Fiyat(app, lahmacun), musteri), (v.Metin("yontem"), v.Ondalik("tutar"), v.Tam("musteri_id")));
        // The balance grows by exactly the lahmacun price. Both sides are rounded because the
        // balance is summed in SQL.
        Assert.Equal(R(bakiye + Fiyat(app, lahmacun)), R(app.Db.DegerOndalik(bakiyeSql, musteri)));
        Assert.Equal("bos", MasaDurumu(app, bos[1]));
    }

    [Fact]
    public void Odeme_kutusuna_kalan_binlik_ayracla_yazildiginda_adisyon_tam_odenip_kapanir()
    {
        // Ödeme kutusu kalanla dolu gelir: Tr.SayiKisa 4300'ü "4.300" yazar; PosIslem tutarı aynı sayı olarak okumalı.
        var app = Ortam.Demo();
        // Needs a remaining amount of at least 1000, so that the short format contains a thousands
        // separator.
        long aid = Id(app, "SELECT id FROM adisyon WHERE masa_id IS NOT NULL AND durum NOT IN ('kapandi','iptal') AND kalan >= 1000 ORDER BY id LIMIT 1");
        var a = app.Bul("adisyon", aid)!;
        string tutar = Tr.SayiKisa(a["kalan"], 2);
        // Requires one to three digits, a dot, then three digits, with no decimal part. The dot
        // must therefore be grouping, and the chosen bill's remaining amount must be a whole
        // number.
        Assert.Matches(@"^[1-9][0-9]{0,2}\.[0-9]{3}$", tutar);

        Pos(app, aid, new Kayit { ["komut"] = "odeme", ["tutar"] = tutar, ["yontem"] = "nakit" });
        a = app.Bul("adisyon", aid)!;
        // Full payment proves that "4.300" was read as 4300, not as 4.3.
        Assert.Equal(("kapandi", a.Ondalik("toplam")), (a.Metin("durum"), a.Ondalik("odenen")));
    }

    [Fact]
    public void Adisyon_bos_masaya_tasinir_dolu_masayla_birlesir_bilgisi_guncellenir_PINle_iptal_edilir_ve_hizli_dugmeyle_eklenir()
    {
        var app = Ortam.Demo();
        var bos = BosMasalar(app);
        long m1 = bos[0], m2 = bos[1], m3 = bos[2];
        long lahmacun = Urun(app, "Lahmacun"), ayran = Urun(app, "Ayran"), cay = Urun(app, "Çay");
        long x = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = lahmacun, ["kisi"] = "2" }, new PosBaglami(m1)).Adisyon!.Value;
        long y = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = ayran, ["miktar"] = "2", ["kisi"] = "3" }, new PosBaglami(m3)).Adisyon!.Value;

        // Moving a bill to an empty table keeps the same bill id, frees the old table and occupies
        // the new one.
        var s = Pos(app, x, new Kayit { ["komut"] = "tasi", ["hedef_masa"] = m2.ToString(Inv) });
        Assert.Equal(("Adisyon yeni masaya taşındı.", (long?)x), (s.Mesaj, s.Adisyon));
        Assert.Equal((m2, "bos", "dolu"), (app.Bul("adisyon", x)!.Tam("masa_id"), MasaDurumu(app, m1), MasaDurumu(app, m2)));

        // Moving onto an occupied table merges into the target's bill. The source bill closes with
        // no lines, guest counts add up (2 + 3 = 5), and the lines are moved without being
        // combined.
        s = Pos(app, x, new Kayit { ["komut"] = "tasi", ["hedef_masa"] = m3.ToString(Inv) });
        Assert.Equal(("Masalar birleştirildi.", (long?)y), (s.Mesaj, s.Adisyon));
        var ax = app.Bul("adisyon", x)!;
        var ay = app.Bul("adisyon", y)!;
        Assert.Equal(("kapandi", 0L), (ax.Metin("durum"), Id(app, "SELECT COUNT(*) FROM adisyon_kalem WHERE adisyon_id = ?", x)));
        Assert.Equal((5L, 2L, Fiyat(app, lahmacun) + 2 * Fiyat(app, ayran)),
            (ay.Tam("kisi_sayisi"), Id(app, "SELECT COUNT(*) FROM adisyon_kalem WHERE adisyon_id = ?", y), ay.Ondalik("toplam")));
        Assert.Equal(("bos", "dolu"), (MasaDurumu(app, m2), MasaDurumu(app, m3)));

        long garson = Personel(app, "Ayşe Koç");
        // An empty customer id is sent along with the other fields.
        s = Pos(app, y, new Kayit { ["komut"] = "bilgi", ["kisi_sayisi"] = "6", ["garson_id"] = garson.ToString(Inv), ["musteri_id"] = "", ["musteri_notu"] = "Cam kenarı" });
        Assert.Equal("Adisyon bilgileri güncellendi.", s.Mesaj);
        ay = app.Bul("adisyon", y)!;
        Assert.Equal((6L, garson, "Cam kenarı"), (ay.Tam("kisi_sayisi"), ay.Tam("garson_id"), ay.Metin("musteri_notu")));

        // Cancelling a whole bill needs a reason and a PIN. The reason is stored with the approver
        // appended in parentheses, the table is freed, and no bill is returned.
        s = Pos(app, y, new Kayit { ["komut"] = "iptal_et", ["neden"] = "Müşteri kalktı", ["pin"] = "1111" });
        Assert.True(s.Plan);
        Assert.Null(s.Adisyon);
        Assert.Equal(ay.Metin("no") + " iptal edildi.", s.Mesaj);
        ay = app.Bul("adisyon", y)!;
        Assert.Equal(("iptal", "Müşteri kalktı (onay: Elif Yıldız)", "bos"), (ay.Metin("durum"), ay.Metin("iptal_nedeni"), MasaDurumu(app, m3)));

        // Masa planındaki hızlı düğme: boş masaya çay açılır ve hemen gönderilir.
        s = Pos(app, null, new Kayit { ["komut"] = "hizli", ["urun_id"] = cay, ["masa"] = m1.ToString(Inv) });
        // The quick button opens a bill on the table given in "masa", adds one item and sends it
        // in the same command.
        Assert.True(s.Plan);
        Assert.Equal("1 × Çay eklendi ve gönderildi.", s.Mesaj);
        var h = app.Bul("adisyon", s.Adisyon!.Value)!;
        Assert.Equal((m1, "mutfakta", "gonderildi", "dolu"), (h.Tam("masa_id"), h.Metin("durum"), Kalem(app, h.Id, cay).Metin("mutfak_durumu"), MasaDurumu(app, m1)));
    }

    // ============================ 2. PAKET MASASI ============================

    [Fact]
    public void Paket_masasi_musteri_ekler_siparisi_gonderir_hazirlar_yola_cikarir_teslimde_tahsil_eder_ve_tekrarlar()
    {
        var app = Ortam.Demo();
        long kanal = Id(app, "SELECT id FROM kanal WHERE tur = 'paket_kendi' AND aktif = 1 ORDER BY id LIMIT 1");
        var bolge = app.Db.Satir("SELECT * FROM bolge WHERE teslimat_ucreti > 0 AND mesafe_km > 0 ORDER BY id LIMIT 1")!;
        var ps = Paket(app, new Kayit
        {
            ["komut"] = "musteri_ekle", ["ad_soyad"] = "Deniz Ekinci", ["telefon"] = "05325556677", ["bolge_id"] = bolge.Id.ToString(Inv),
            ["adres"] = "Akasya Sok. No:5 Nilüfer/Bursa", ["adres_tarifi"] = "Köşedeki sarı bina", ["kvkk"] = "1", ["izin"] = ""
        });
        long musteri = Id(app, "SELECT id FROM musteri WHERE ad_soyad = 'Deniz Ekinci'");
        var mu = app.Bul("musteri", musteri)!;
        // The result navigates to the delivery page with the stored phone number as the "tel"
        // parameter.
        Assert.Equal(("Müşteri kaydedildi.", "paket", mu.Metin("telefon")), (ps.Mesaj, ps.GitSayfa, ps.GitParametre!["tel"]));
        Assert.Equal((bolge.Id, 1L, 0L), (mu.Tam("bolge_id"), mu.Tam("kvkk_aydinlatma"), mu.Tam("ticari_ileti_izni")));

        long kiymali = Urun(app, "Kıymalı pide");
        decimal paketFiyat = app.Db.DegerOndalik("SELECT paket_fiyati FROM urun WHERE id = ?", kiymali);
        // A bill opened from a channel and a customer, with no table, waits for approval. It
        // defaults to cash at the door and copies the customer's zone and address.
        long aid = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = kiymali, ["miktar"] = "2" }, new PosBaglami(YeniKanal: kanal, Musteri: musteri)).Adisyon!.Value;
        var a = app.Bul("adisyon", aid)!;
        // Delivery bills use the delivery price plus the zone fee. For example, a delivery price
        // of 180 and a zone fee of 30 give 2 × 180 + 30 = 390.
        decimal toplam = 2 * paketFiyat + bolge.Ondalik("teslimat_ucreti");
        Assert.Equal(("onay_bekliyor", "kapida_nakit", bolge.Id, mu.Metin("adres")), (a.Metin("durum"), a.Metin("paket_odeme_sekli"), a.Tam("bolge_id"), a.Metin("teslim_adresi")));
        Assert.Equal((bolge.Ondalik("teslimat_ucreti"), toplam), (a.Ondalik("teslimat_ucreti"), a.Ondalik("toplam")));

        Assert.EndsWith(" mutfağa gönderildi.", Paket(app, new Kayit { ["komut"] = "gonder:" + aid }).Mesaj);
        Assert.Equal("mutfakta", app.Bul("adisyon", aid)!.Metin("durum"));
        Assert.EndsWith(" hazır.", Paket(app, new Kayit { ["komut"] = "hazir:" + aid }).Mesaj);
        Assert.Equal("hazir", app.Bul("adisyon", aid)!.Metin("durum"));
        // Marking the bill ready also marks its lines ready.
        Assert.Equal("hazir", Kalem(app, aid, kiymali).Metin("mutfak_durumu"));

        var kurye = app.Db.Satir("SELECT * FROM personel WHERE ad_soyad = 'Serkan Tunç'")!;
        // Packets are sent out by courier id plus a list of bill ids in "ids", which here holds a
        // single id.
        ps = Paket(app, new Kayit { ["komut"] = "yola", ["kurye_id"] = kurye.Id.ToString(Inv), ["ids"] = aid.ToString(Inv) });
        Assert.EndsWith(" → Serkan Tunç ile yola çıktı.", ps.Mesaj);
        a = app.Bul("adisyon", aid)!;
        Assert.Equal(("yolda", kurye.Id), (a.Metin("durum"), a.Tam("kurye_id")));
        Assert.False(a.Bos("yola_cikis"));

        // Kurye Murat, Serkan'ın paketini teslim edemez.
        Assert.True(app.GirisYap("kurye@demo.local", "Demo1234"));
        // In courier mode, a courier who is logged in cannot deliver a packet assigned to another
        // courier.
        Assert.Equal("Bu paket size atanmamış.", Red(() => Paket(app, new Kayit { ["komut"] = "teslim:" + aid }, kuryeModu: true)));
        app.CikisYap();

        // Delivery outside courier mode closes the bill and collects the remaining amount.
        Assert.EndsWith(" teslim edildi ve kapandı.", Paket(app, new Kayit { ["komut"] = "teslim:" + aid }).Mesaj);
        a = app.Bul("adisyon", aid)!;
        // The courier fee is the per-packet fee plus zone distance times the km rate, then
        // rounded. For example, 40 + 3.5 × 6 = 61.
        decimal ucret = R(kurye.Ondalik("paket_basi_ucret") + bolge.Ondalik("mesafe_km") * kurye.Ondalik("km_ucreti"));
        Assert.Equal(("kapandi", toplam, 0m, ucret), (a.Metin("durum"), a.Ondalik("odenen"), a.Ondalik("kalan"), a.Ondalik("kurye_ucreti")));
        Assert.False(a.Bos("teslim_zamani"));
        var o = app.Db.Satir("SELECT * FROM odeme WHERE adisyon_id = ?", aid)!;
        // The collected payment is cash and records the assigned courier as the collector.
        Assert.Equal(("nakit", toplam, kurye.Id), (o.Metin("yontem"), o.Ondalik("tutar"), o.Tam("alan_id")));

        // Repeating an order creates a new bill with the same channel, customer, lines and total.
        // The new lines are unsent, and the result navigates to the POS page with the new bill id.
        ps = Paket(app, new Kayit { ["komut"] = "tekrarla:" + aid });
        Assert.Equal(("Sipariş tekrarlandı; kontrol edip mutfağa gönderin.", "pos"), (ps.Mesaj, ps.GitSayfa));
        long yeni = long.Parse(ps.GitParametre!["adisyon"]!, Inv);
        var t = app.Bul("adisyon", yeni)!;
        Assert.NotEqual(aid, yeni);
        Assert.Equal(("onay_bekliyor", kanal, musteri, toplam), (t.Metin("durum"), t.Tam("kanal_id"), t.Tam("musteri_id"), t.Ondalik("toplam")));
        var tk = app.Kalemler("adisyon", yeni);
        Assert.Equal(new[] { (kiymali, 2m) }, tk.Select(k => (k.Tam("urun_id"), k.Ondalik("miktar"))).ToList());
        Assert.True(tk[0].Bos("mutfak_durumu"));
    }

    // ============================ 3. MUTFAK EKRANI ============================

    [Fact]
    public void Mutfak_ekrani_satiri_ve_karti_baslatir_hazirlar_iptali_gorur_ve_tukenen_urunu_satistan_kaldirir()
    {
        var app = Ortam.Demo();
        long masa = BosMasalar(app)[0];
        long adana = Urun(app, "Adana kebap"), tavuk = Urun(app, "Tavuk şiş"), kunefe = Urun(app, "Künefe"),
            mercimek = Urun(app, "Mercimek çorbası"), lahmacun = Urun(app, "Lahmacun");
        long aid = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = adana }, new PosBaglami(masa)).Adisyon!.Value;
        foreach (var u in new[] { tavuk, kunefe, mercimek }) Pos(app, aid, new Kayit { ["komut"] = "ekle", ["urun_id"] = u });
        Pos(app, aid, new Kayit { ["komut"] = "gonder" });
        string Durum(long urun) => Kalem(app, aid, urun).Metin("mutfak_durumu");
        // Each line takes its kitchen station from the product, so kebab and skewer land on izgara
        // and künefe lands on tatli.
        Assert.Equal(("izgara", "izgara", "tatli"), (Kalem(app, aid, adana).Metin("istasyon"), Kalem(app, aid, tavuk).Metin("istasyon"), Kalem(app, aid, kunefe).Metin("istasyon")));

        long adanaK = Kalem(app, aid, adana).Id;
        Assert.Equal("Adana kebap hazırlanıyor.", Mutfak(app, "basla:" + adanaK));
        Assert.Equal("hazirlaniyor", Durum(adana));
        Assert.Equal("Adana kebap hazır.", Mutfak(app, "hazir:" + adanaK));
        Assert.Equal("hazir", Durum(adana));
        Assert.False(Kalem(app, aid, adana).Bos("hazir_zamani"));

        // A card command acts on one bill's lines at one station. Only the skewer moves; the
        // already-ready kebab and the lines at other stations are left as they were.
        Assert.EndsWith(" hazırlanıyor.", Mutfak(app, $"kart_basla:{aid}:izgara"));
        Assert.Equal(("hazirlaniyor", "gonderildi", "gonderildi"), (Durum(tavuk), Durum(kunefe), Durum(mercimek)));
        Assert.EndsWith(" hazır.", Mutfak(app, $"kart_hazir:{aid}:izgara"));
        Assert.Equal(("hazir", "gonderildi"), (Durum(tavuk), Durum(kunefe)));

        // Kasada iptal edilen satırı mutfak «Gördüm» ile kapatır.
        long mercimekK = Kalem(app, aid, mercimek).Id;
        Pos(app, aid, new Kayit { ["komut"] = "onay", ["kalem_id"] = mercimekK, ["tur"] = "iptal", ["neden"] = "gecikme", ["pin"] = "1111" });
        // Acknowledging a cancelled line sets it to "servis_edildi". The bill stays "mutfakta"
        // because künefe is still waiting.
        Assert.Equal("Mercimek çorbası iptali görüldü.", Mutfak(app, "gordum:" + mercimekK));
        Assert.Equal("servis_edildi", Durum(mercimek));
        Assert.Equal("mutfakta", app.Bul("adisyon", aid)!.Metin("durum"));
        Mutfak(app, $"kart_hazir:{aid}:tatli");
        Assert.Equal("hazir", Durum(kunefe));
        // Once the last live card is ready, the bill turns "hazir". The acknowledged cancelled
        // line does not hold it back.
        Assert.Equal("hazir", app.Bul("adisyon", aid)!.Metin("durum"));

        Assert.Equal("Lahmacun tükendi olarak işaretlendi; adisyon ekranında satılamaz.", Mutfak(app, "tukendi:" + lahmacun));
        Assert.Equal(1, Id(app, "SELECT tukendi FROM urun WHERE id = ?", lahmacun));
        // The sold-out flag blocks adding the product to any bill until "var" clears it.
        Assert.Equal("«Lahmacun» tükendi olarak işaretli.", Red(() => Pos(app, aid, new Kayit { ["komut"] = "ekle", ["urun_id"] = lahmacun })));
        Assert.Equal("Lahmacun yeniden satışta.", Mutfak(app, "var:" + lahmacun));
        Assert.Equal(0, Id(app, "SELECT tukendi FROM urun WHERE id = ?", lahmacun));
        Pos(app, aid, new Kayit { ["komut"] = "ekle", ["urun_id"] = lahmacun });
        Assert.Equal(1m, Kalem(app, aid, lahmacun).Ondalik("miktar"));
    }

    // ============================ 4. VARDİYA VE GÜN SONU ============================

    [Fact]
    public void Gun_sonu_vardiya_acar_tahsilat_ve_kasadan_gideri_toplar_sayimsiz_kapatmaz_sayimla_farklari_hesaplar()
    {
        var app = Ortam.Demo();
        // The cashier logs in, so the new shift records this user as its cashier.
        Assert.True(app.GirisYap("kasiyer@demo.local", "Demo1234"));
        // Demo'nun bugünkü açık vardiyası önce kapatılır (kasiyer başına tek açık vardiya).
        foreach (var eski in app.Db.KolonTam("SELECT id FROM vardiya WHERE durum = 'acik'"))
        {
            // Each old shift is closed with counted cash equal to expected cash, leaving no
            // difference.
            decimal beklenen = app.Bul("vardiya", eski)!.Ondalik("beklenen_nakit");
            app.Islem<long?>(() => { app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = beklenen }, eski, null, KaydetSecenek.SessizSecenek); return eski; });
        }
        // Saving without an id opens a new shift with a cash float of 500.
        long vid = app.Islem<long?>(() => app.Kaydet("vardiya", new Kayit { ["acilis_nakit"] = 500m, ["aciklama"] = null }, null, null, KaydetSecenek.SessizSecenek))!.Value;
        var v = app.Bul("vardiya", vid)!;
        Assert.Equal(("acik", app.Kimlik.KullaniciId ?? 0), (v.Metin("durum"), v.Tam("kasiyer_id")));
        Assert.False(v.Bos("acilis"));

        long kiymali = Urun(app, "Kıymalı pide"), ayran = Urun(app, "Ayran");
        long aid = Pos(app, null, new Kayit { ["komut"] = "ekle", ["urun_id"] = kiymali }, new PosBaglami(BosMasalar(app)[0])).Adisyon!.Value;
        Pos(app, aid, new Kayit { ["komut"] = "ekle", ["urun_id"] = ayran });
        decimal ciro = Fiyat(app, kiymali) + Fiyat(app, ayran);
        Pos(app, aid, new Kayit { ["komut"] = "odeme", ["tutar"] = "200", ["yontem"] = "nakit" });
        Pos(app, aid, new Kayit { ["komut"] = "odeme", ["tutar"] = Tl(ciro - 200m), ["yontem"] = "kredi_karti" });
        Assert.Equal(("kapandi", vid), (app.Bul("adisyon", aid)!.Metin("durum"), app.Bul("adisyon", aid)!.Tam("vardiya_id")));
        long gider = app.Islem<long?>(() => app.Kaydet("gider", new Kayit
        {
            ["tarih"] = Tr.Bugun(), ["kategori"] = "mutfak_alisveris", ["tutar"] = 75m, ["odeme_yontemi"] = "nakit_kasadan", ["aciklama"] = "Limon ve maydanoz"
        }, null, null, KaydetSecenek.SessizSecenek))!.Value;
        // A cash-from-register expense is attached to the open shift automatically.
        Assert.Equal(vid, app.Bul("gider", gider)!.Tam("vardiya_id"));

        // Closing without a counted cash amount is rejected. The shift stays open because the
        // transaction did not commit.
        Assert.Equal("Vardiyayı kapatmak için kasada sayılan nakit tutarını girin.", Red(() => app.Islem<long?>(() =>
        {
            app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = null, ["okc_z_no"] = null, ["okc_z_toplam"] = null, ["aciklama"] = null }, vid, null, KaydetSecenek.SessizSecenek);
            return vid;
        })));
        Assert.Equal("acik", app.Bul("vardiya", vid)!.Metin("durum"));

        // The register Z total is set 10 above turnover, so the register difference is z − cash −
        // card = 10.
        decimal z = ciro + 10m;
        app.Islem<long?>(() =>
        {
            app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = 600m, ["okc_z_no"] = "Z-2001", ["okc_z_toplam"] = z, ["aciklama"] = null }, vid, null, KaydetSecenek.SessizSecenek);
            return vid;
        });
        v = app.Bul("vardiya", vid)!;
        // Expected cash is the float plus cash taken minus cash spent: 500 + 200 − 75 = 625. The
        // difference is 600 − 625 = −25.
        decimal beklenenNakit = 500m + 200m - 75m;
        Assert.Equal(("kapandi", 200m, ciro - 200m, 75m), (v.Metin("durum"), v.Ondalik("nakit_tahsilat"), v.Ondalik("kart_tahsilat"), v.Ondalik("kasadan_gider")));
        Assert.Equal((beklenenNakit, 600m - beklenenNakit, z - 200m - (ciro - 200m)), (v.Ondalik("beklenen_nakit"), v.Ondalik("fark"), v.Ondalik("okc_fark")));
        Assert.Equal((ciro, 1L), (v.Ondalik("ciro"), v.Tam("adisyon_sayisi")));
        Assert.False(v.Bos("kapanis"));
    }

    // ============================ 5. KURYE HAKEDİŞİ ============================

    [Fact]
    public void Kurye_hakedisi_odenmemis_paketleri_toplar_gider_yazar_paketleri_odendi_isaretler_ve_ikinci_kez_odemez()
    {
        var app = Ortam.Demo();
        var kurye = app.Bul("personel", Personel(app, "Serkan Tunç"))!;
        // The window runs from 14 days before today through today, inclusive. The SQL below adds
        // day-start and day-end times.
        string bas = Gun(-14), bit = Gun(0);
        // Elle: dönemde teslim edilmiş, kendi kuryemizle giden, ödenmemiş paketler; ücret = paket başı + km × km ücreti.
        var paketler = app.Db.Satirlar(
            "SELECT a.id, COALESCE(b.mesafe_km,0) AS km FROM adisyon a JOIN kanal k ON k.id = a.kanal_id LEFT JOIN bolge b ON b.id = a.bolge_id " +
            "WHERE a.kurye_id = ? AND a.durum IN ('teslim_edildi','kapandi') AND a.hakedis_gider_id IS NULL AND a.teslim_zamani >= ? AND a.teslim_zamani <= ? " +
            "AND k.tur IN ('paket_kendi','platform') AND COALESCE(k.kurye_platformdan,0) = 0", kurye.Id, bas + " 00:00:00", bit + " 23:59:59");
        Assert.NotEmpty(paketler);
        decimal beklenen = paketler.Sum(p => R(kurye.Ondalik("paket_basi_ucret") + p.Ondalik("km") * kurye.Ondalik("km_ucreti")));
        // This precondition makes sure some packets in the window are already paid, so the test
        // shows that they are left out.
        Assert.True(Id(app, "SELECT COUNT(*) FROM adisyon WHERE kurye_id = ? AND hakedis_gider_id IS NOT NULL AND teslim_zamani >= ?", kurye.Id, bas + " 00:00:00") > 0,
            "Demo'nun önceki ödemesi dönemin başını kapsamalı.");

        var d = KuryeHakedisSayfasi.Hazirla(app, kurye.Id, bas, bit, false);
        Assert.Equal(paketler.Select(p => p.Tam("id")).Order().ToList(), d.Paketler.Select(p => p.Adisyon.Id).Order().ToList());
        Assert.Equal((R(beklenen), R(paketler.Sum(p => p.Ondalik("km")))), (R(d.Toplam), R(d.Km)));

        var bildirim = Dinle(app);
        long oncekiGider = Id(app, "SELECT COALESCE(MAX(id),0) FROM gider");
        // The payout reports success through a notification rather than a return value. The packet
        // count is at the end of the message.
        KuryeHakedisSayfasi.Ode(app, kurye, bas, bit, "banka");
        Assert.Contains(bildirim, b => b.Tur == "basari" && b.Mesaj.EndsWith($"hakediş ödendi ({paketler.Count} paket).", StringComparison.Ordinal));
        var g = app.Db.Satir("SELECT * FROM gider WHERE id > ? AND kategori = 'kurye_hakedis'", oncekiGider)!;
        Assert.Equal((R(beklenen), "banka", kurye.Id), (g.Ondalik("tutar"), g.Metin("odeme_yontemi"), g.Tam("personel_id")));
        // Every paid packet is linked to the new expense through hakedis_gider_id. That link is
        // what keeps them out of later payouts.
        Assert.Equal(paketler.Count, Id(app, "SELECT COUNT(*) FROM adisyon WHERE hakedis_gider_id = ?", g.Id));

        var ikinci = KuryeHakedisSayfasi.Hazirla(app, kurye.Id, bas, bit, false);
        Assert.Equal((0, 0m), (ikinci.Paketler.Count, ikinci.Toplam));
        KuryeHakedisSayfasi.Ode(app, kurye, bas, bit, "banka");
        // A second payout finds nothing, reports an error and creates no second expense.
        Assert.Equal(("hata", "Ödenmemiş hakediş yok."), bildirim[^1]);
        Assert.Equal(1, Id(app, "SELECT COUNT(*) FROM gider WHERE id > ? AND kategori = 'kurye_hakedis'", oncekiGider));
        // Hakediş gideri silinince paketler yeniden ödenmemiş görünür.
        app.Sil("gider", g.Id);
        // Once the expense is deleted, no packet points to it, so all of them count as unpaid
        // again.
        Assert.Equal(paketler.Count, KuryeHakedisSayfasi.Hazirla(app, kurye.Id, bas, bit, false).Paketler.Count);
    }

    // ============================ 6. TOPLU FİYAT GÜNCELLEME ============================

    [Fact]
    public void Toplu_fiyat_onerilene_yuzdeyle_ve_tutarla_gunceller_ve_adima_gore_yukari_yuvarlar()
    {
        var app = Ortam.Demo();
        const string Mesaj = "1 ürünün fiyatı güncellendi. Masa üstü fiyat listesini yeniden yazdırmayı unutmayın.";
        // Rounds up to the next multiple of the step and leaves exact multiples unchanged. For
        // example, Yukari(123.4, 5) = 125.
        static decimal Yukari(decimal x, decimal adim) => Math.Ceiling(x / adim) * adim;
        Kayit Oku(long id) => app.Db.Satir("SELECT * FROM urun WHERE id = ?", id)!;

        var oneri = app.Db.Satir("SELECT * FROM urun WHERE aktif = 1 AND onerilen_fiyat > satis_fiyati AND onerilen_fiyat > paket_fiyati ORDER BY id LIMIT 1")!;
        decimal o = oneri.Ondalik("onerilen_fiyat");
        // The suggestion mode sets both prices to the suggested price rounded up to 5. The query
        // requires the suggestion to be above both current prices.
        Assert.Equal(Mesaj, MaliyetSayfasi.Guncelle(app, [oneri.Id], "oneri", "", "ikisi", "5"));
        var u = Oku(oneri.Id);
        Assert.Equal((Yukari(o, 5), Yukari(o, 5)), (u.Ondalik("satis_fiyati"), u.Ondalik("paket_fiyati")));

        var kola = Oku(Urun(app, "Kola (330 ml)"));
        // Seven percent on the table price only, rounded up to 1; the delivery price is untouched.
        // For example, 45 × 1.07 = 48.15 becomes 49.
        Assert.Equal(Mesaj, MaliyetSayfasi.Guncelle(app, [kola.Id], "yuzde", "7", "masa", "1"));
        u = Oku(kola.Id);
        Assert.Equal((Yukari(kola.Ondalik("satis_fiyati") * 1.07m, 1), kola.Ondalik("paket_fiyati")), (u.Ondalik("satis_fiyati"), u.Ondalik("paket_fiyati")));

        var ayran = Oku(Urun(app, "Ayran"));
        // The amount is typed with a comma and the step with a dot, and both are parsed. For
        // example, a delivery price of 30 plus 12.3 gives 42.3, which rounds up to 42.5.
        Assert.Equal(Mesaj, MaliyetSayfasi.Guncelle(app, [ayran.Id], "tutar", "12,3", "paket", "0.5"));
        u = Oku(ayran.Id);
        Assert.Equal((ayran.Ondalik("satis_fiyati"), Yukari(ayran.Ondalik("paket_fiyati") + 12.3m, 0.5m)), (u.Ondalik("satis_fiyati"), u.Ondalik("paket_fiyati")));
    }

    // ============================ 7. STOK SAYIMI ============================

    [Fact]
    public void Sayim_farki_hareketi_yazar_stok_sayilana_esitlenir_bos_satir_degismez_gecersiz_miktari_reddeder()
    {
        var app = Ortam.Demo();
        Kayit H(string kod) => app.Bul("hammadde", Id(app, "SELECT id FROM hammadde WHERE kod = ?", kod))!;
        var domates = H("H009");
        var maydanoz = H("H012");
        var ayran = H("H015");
        string SayimSql = "SELECT COUNT(*) FROM stok_hareket WHERE tur = 'sayim_farki'";
        long onceSayi = Id(app, SayimSql);
        var bildirim = Dinle(app);

        Assert.Null(SayimSayfasi.Kaydet(app, [(maydanoz, "7"), (domates, "abc")]));
        Assert.Equal(("hata", domates.Metin("ad") + " için geçerli bir miktar girin."), bildirim[^1]);
        Assert.Equal((onceSayi, maydanoz.Ondalik("mevcut_stok")), (Id(app, SayimSql), app.Bul("hammadde", maydanoz.Id)!.Ondalik("mevcut_stok")));

        // A blank row is skipped and is not counted, so three rows give two counts.
        var mesaj = SayimSayfasi.Kaydet(app, [(domates, "12,5"), (ayran, ""), (maydanoz, "7")]);
        Assert.StartsWith("2 hammadde sayıldı.", mesaj);
        Assert.Equal(onceSayi + 2, Id(app, SayimSql));
        foreach (var (h, sayilan) in new[] { (domates, 12.5m), (maydanoz, 7m) })
        {
            var son = app.Db.Satir("SELECT * FROM stok_hareket WHERE hammadde_id = ? AND tur = 'sayim_farki' ORDER BY id DESC LIMIT 1", h.Id)!;
            var simdi = app.Bul("hammadde", h.Id)!;
            // The movement is the counted amount minus the old stock. For example, stock 9 counted
            // as 7 writes −2.
            Assert.Equal(sayilan - h.Ondalik("mevcut_stok"), son.Ondalik("miktar"));
            Assert.Equal(sayilan, simdi.Ondalik("mevcut_stok"));
            // Stock must equal the sum of all its movements, to three decimals.
            Assert.Equal(sayilan, Math.Round(app.Db.DegerOndalik("SELECT SUM(miktar) FROM stok_hareket WHERE hammadde_id = ?", h.Id), 3));
            Assert.Equal(Gun(0), simdi.Metin("son_sayim_tarihi"));
        }
        var ayranSonra = app.Bul("hammadde", ayran.Id)!;
        // The blank row's stock and last count date are unchanged.
        Assert.Equal((ayran.Ondalik("mevcut_stok"), ayran.Metin("son_sayim_tarihi")), (ayranSonra.Ondalik("mevcut_stok"), ayranSonra.Metin("son_sayim_tarihi")));
    }

    // ============================ 8. KANAL KÂRLILIĞI ============================

    [Fact]
    public void Kanal_ozeti_ve_kayma_hesabi_elle_hesaplanan_adet_brut_komisyon_ve_kurye_ile_tutar()
    {
        var app = Ortam.Demo();
        string bas = Gun(-30), bit = Gun(0);
        var kanallar = app.Db.Satirlar("SELECT * FROM kanal").ToDictionary(k => k.Id);
        var personel = app.Db.Satirlar("SELECT * FROM personel").ToDictionary(p => p.Id);
        var bolgeler = app.Db.Satirlar("SELECT * FROM bolge").ToDictionary(b => b.Id);
        // Elle: satırlardan ara toplam, indirim, teslimat → toplam; kanalın oranlarından komisyon; kurye ücreti.
        var el = new Dictionary<long, (long Adet, decimal Brut, decimal Kom, decimal Kurye)>();
        // The subtotal adds each line rounded to cents and skips comped or cancelled lines,
        // mirroring how bills are totaled.
        foreach (var a in app.Db.Satirlar(
            "SELECT a.kanal_id, a.kurye_id, a.bolge_id, COALESCE(a.indirim_orani,0) AS oran, COALESCE(a.indirim_elle,0) AS elle, COALESCE(a.teslimat_ucreti,0) AS teslimat, " +
            "(SELECT COALESCE(SUM(CASE WHEN k.ikram = 1 OR k.iptal = 1 THEN 0 ELSE ROUND(k.miktar * (k.birim_fiyat + COALESCE(k.secenek_tutari,0)), 2) END),0) FROM adisyon_kalem k WHERE k.adisyon_id = a.id) AS ara " +
            "FROM adisyon a WHERE a.durum = 'kapandi' AND a.kapanis_zamani >= ? AND a.kapanis_zamani <= ?", bas + " 00:00:00", bit + " 23:59:59"))
        {
            var kanal = kanallar[a.Tam("kanal_id")];
            decimal ara = R(a.Ondalik("ara"));
            // The discount is the rate percent of the subtotal plus the manual amount, capped at
            // the subtotal. For example, a subtotal of 500 with 10% and 20 gives 70, leaving 430
            // plus the delivery fee.
            decimal toplam = R(ara - R(Math.Min(ara, ara * a.Ondalik("oran") / 100 + a.Ondalik("elle"))) + a.Ondalik("teslimat"));
            // Commission applies only to platform orders with a positive total. For example, 430 ×
            // (15 + 2) / 100 + 3 = 76.10.
            decimal kom = kanal.Metin("tur") == "platform" && toplam > 0
                ? R(toplam * (kanal.Ondalik("komisyon_orani") + kanal.Ondalik("odeme_hizmet_orani")) / 100 + kanal.Ondalik("sabit_islem_ucreti")) : 0m;
            decimal kurye = 0m;
            // Courier cost counts only when a courier is set, the channel is own delivery or
            // platform, and the platform does not supply the courier. With no zone, the distance
            // is zero.
            if (a.Tam("kurye_id") != 0 && kanal.Metin("tur") is "paket_kendi" or "platform" && kanal.Tam("kurye_platformdan") == 0)
            {
                var p = personel[a.Tam("kurye_id")];
                kurye = R(p.Ondalik("paket_basi_ucret") + (a.Tam("bolge_id") != 0 ? bolgeler[a.Tam("bolge_id")].Ondalik("mesafe_km") : 0m) * p.Ondalik("km_ucreti"));
            }
            var e = el.GetValueOrDefault(kanal.Id);
            el[kanal.Id] = (e.Adet + 1, e.Brut + toplam, e.Kom + kom, e.Kurye + kurye);
        }
        // Needs orders in at least four channels so that the comparison covers more than a trivial
        // case.
        Assert.True(el.Count >= 4, "Demo dönemi birkaç kanalda kapanmış sipariş içermeli.");

        var ozet = Mp.KanalOzet(app, bas, bit);
        Assert.Equal(el.Keys.Order().ToList(), ozet.Select(o => o.Kanal.Id).Order().ToList());
        foreach (var o in ozet)
            Assert.Equal((el[o.Kanal.Id].Adet, el[o.Kanal.Id].Brut, el[o.Kanal.Id].Kom, el[o.Kanal.Id].Kurye), (o.Adet, R(o.Brut), R(o.Komisyon), R(o.Kurye)));

        string Tur(long id) => kanallar[id].Metin("tur");
        var platform = el.Where(x => Tur(x.Key) == "platform").ToList();
        var kendi = el.Where(x => Tur(x.Key) == "paket_kendi").ToList();
        long platformAdet = platform.Sum(x => x.Value.Adet), kendiAdet = kendi.Sum(x => x.Value.Adet);
        // These platform orders are the ones delivered by the platform's own couriers. Moving them
        // to own delivery would add the courier cost.
        long platformKuryeli = platform.Where(x => kanallar[x.Key].Tam("kurye_platformdan") == 1).Sum(x => x.Value.Adet);
        // The average courier cost per own-delivery order. It is zero when there are no
        // own-delivery orders, which avoids dividing by zero.
        decimal komisyon = platform.Sum(x => x.Value.Kom), ortKurye = kendiAdet > 0 ? kendi.Sum(x => x.Value.Kurye) / kendiAdet : 0m;
        var k = Mp.KaymaHesabi(app, ozet, 20m);
        Assert.Equal((R(komisyon), platformAdet, kendiAdet), (R(k.Komisyon), k.PlatformAdet, k.KendiAdet));
        Assert.Equal(Math.Round((decimal)kendiAdet / (platformAdet + kendiAdet) * 100, 1, MidpointRounding.AwayFromZero), k.KendiPay);
        // The gain is the given rate times commission minus the courier cost those orders would
        // need, floored at zero. For example, 0.2 × (10000 − 50 × 60) = 1400.
        Assert.Equal((R(ortKurye), R(Math.Max(0, 0.2m * (komisyon - platformKuryeli * ortKurye))), 20m), (R(k.OrtKurye), R(k.Kazanc), k.Oran));
    }

    // ============================ 9. ÜRÜN SATIŞ SINIFLARI ============================

    [Fact]
    public void Urun_satis_her_urunu_elle_hesaplanan_esiklere_gore_yildiz_at_bulmaca_kopek_siniflar()
    {
        var app = Ortam.Demo();
        string bas = Gun(-30), bit = Gun(0);
        var el = new Dictionary<long, (decimal Adet, decimal Ciro, decimal Kdv, decimal Maliyet)>();
        foreach (var s in app.Db.Satirlar(
            "SELECT k.urun_id, k.miktar, k.birim_fiyat, COALESCE(k.secenek_tutari,0) AS ek, COALESCE(k.kdv_orani,0) AS kdv, COALESCE(k.birim_maliyet,0) AS bm, k.ikram, k.iptal " +
            "FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id WHERE a.durum = 'kapandi' AND a.kapanis_zamani >= ? AND a.kapanis_zamani <= ?", bas + " 00:00:00", bit + " 23:59:59"))
        {
            if (s.Tam("ikram") != 0 || s.Tam("iptal") != 0) continue;
            decimal miktar = s.Ondalik("miktar"), tutar = R(miktar * (s.Ondalik("birim_fiyat") + s.Ondalik("ek")));
            var e = el.GetValueOrDefault(s.Tam("urun_id"));
            // VAT is taken out of a price that includes it. For example, 110 at 10% gives 110 × 10
            // / 110 = 10.
            el[s.Tam("urun_id")] = (e.Adet + miktar, e.Ciro + tutar, e.Kdv + R(tutar * s.Ondalik("kdv") / (100 + s.Ondalik("kdv"))), e.Maliyet + miktar * s.Ondalik("bm"));
        }
        decimal Katki((decimal Adet, decimal Ciro, decimal Kdv, decimal Maliyet) x) => x.Ciro - x.Kdv - x.Maliyet;
        // The popularity threshold is 70% of an equal share, so 20 products give 0.035. The
        // contribution threshold is average contribution per unit sold.
        decimal popEsik = 0.7m / el.Count, katkiEsik = el.Values.Sum(Katki) / el.Values.Sum(x => x.Adet), toplamAdet = el.Values.Sum(x => x.Adet);

        var sonuc = Mp.UrunSatis(app, bas, bit);
        Assert.Equal((popEsik, R(katkiEsik)), (sonuc.PopEsik, R(sonuc.KatkiEsik)));
        Assert.Equal(el.Keys.Order().ToList(), sonuc.Liste.Select(x => x.UrunId).Order().ToList());
        foreach (var u in sonuc.Liste)
        {
            var x = el[u.UrunId];
            bool cok = x.Adet / toplamAdet >= popEsik, karli = Katki(x) / x.Adet >= katkiEsik;
            // High share and high margin is "yildiz", high share only is "at", high margin only is
            // "bulmaca", and neither is "kopek".
            string sinif = cok ? (karli ? "yildiz" : "at") : (karli ? "bulmaca" : "kopek");
            Assert.Equal((u.Ad, x.Adet, R(x.Ciro), R(Katki(x)), sinif), (u.Ad, u.Adet, R(u.Ciro), R(u.Katki), u.Sinif));
        }
        Assert.True(sonuc.Liste.Select(x => x.Sinif).Distinct().Count() >= 3, "Demo satışları en az üç sınıfa dağılmalı.");
    }

    // ============================ 10. PLATFORM MUTABAKATI ============================

    [Fact]
    public void Platform_mutabakati_donem_kaydini_bir_kez_olusturur_tam_yatan_yatti_eksik_yatan_eksik_olur()
    {
        var app = Ortam.Demo();
        // Uses a period that ended 21 days ago, so that the expected deposit date can be checked
        // against the payment term.
        string bas = Gun(-40), bit = Gun(-21);
        (decimal Beklenen, Kayit Kayit) Olustur(string ad)
        {
            var kanal = app.Db.Satir("SELECT * FROM kanal WHERE tur = 'platform' AND ad = ?", ad)!;
            // There must be no record for this channel and period before the first call, so that
            // the "created" message is the one that applies.
            Assert.Equal(0, Id(app, "SELECT COUNT(*) FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanal.Id, bas, bit));
            // Elle: dönemde kapanan platform siparişleri; komisyon kanalın oranlarından.
            long n = 0; decimal brut = 0, kom = 0, online = 0, kapida = 0;
            foreach (var a in app.Db.Satirlar("SELECT toplam, paket_odeme_sekli FROM adisyon WHERE kanal_id = ? AND durum = 'kapandi' AND kapanis_zamani >= ? AND kapanis_zamani <= ?",
                kanal.Id, bas + " 00:00:00", bit + " 23:59:59"))
            {
                decimal t = a.Ondalik("toplam");
                decimal c = t > 0 ? R(t * (kanal.Ondalik("komisyon_orani") + kanal.Ondalik("odeme_hizmet_orani")) / 100 + kanal.Ondalik("sabit_islem_ucreti")) : 0m;
                n++; brut += t; kom += c;
                // For pay-at-door orders the platform collected nothing, so its commission is owed
                // back. Online orders add their net amount, and the expected payment is online
                // minus that commission.
                if (a.Metin("paket_odeme_sekli") is "kapida_nakit" or "kapida_kart" or "veresiye") kapida += c; else online += t - c;
            }
            Assert.True(n > 0 && online - kapida > 0, ad + ": dönemde ödemesi beklenen sipariş olmalı.");
            Assert.Equal(ad + " hakediş kaydı oluşturuldu.", PlatformMutabakatSayfasi.Olustur(app, kanal.Id, bas, bit));
            var h = app.Db.Satir("SELECT * FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanal.Id, bas, bit)!;
            Assert.Equal((n, R(brut), R(kom), R(online), R(kapida)),
                (h.Tam("siparis_sayisi"), h.Ondalik("brut_satis"), h.Ondalik("komisyon"), h.Ondalik("online_net"), h.Ondalik("kapida_komisyon")));
            // The expected deposit date is the period end plus the channel's payment term in days,
            // and a new record starts as "bekliyor".
            Assert.Equal((R(online - kapida), Saat.Bugun.AddDays(-21 + kanal.Tam("odeme_vadesi_gun")).ToString("yyyy-MM-dd", Inv), "bekliyor"),
                (h.Ondalik("beklenen_odeme"), h.Metin("beklenen_yatis"), h.Metin("durum")));
            // İkinci basış aynı kaydı günceller, yenisini açmaz.
            Assert.Equal(ad + " hakediş kaydı güncellendi.", PlatformMutabakatSayfasi.Olustur(app, kanal.Id, bas, bit));
            // The second call keeps the same record id, and the next line confirms there is still
            // only one row.
            Assert.Equal(h.Id, Id(app, "SELECT id FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanal.Id, bas, bit));
            Assert.Equal(1, Id(app, "SELECT COUNT(*) FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanal.Id, bas, bit));
            return (R(online - kapida), h);
        }

        var (ty, tyKayit) = Olustur("Trendyol Yemek");
        // Depositing exactly the expected amount marks the record "yatti" with a difference of
        // zero.
        Assert.Equal("Ödeme işlendi: tutar beklenenle uyumlu.", PlatformMutabakatSayfasi.Yatti(app, tyKayit.Id, Tl(ty), Gun(0)));
        var h1 = app.Bul("hakedis", tyKayit.Id)!;
        Assert.Equal(("yatti", ty, 0m, Gun(0)), (h1.Metin("durum"), h1.Ondalik("yatan_tutar"), h1.Ondalik("fark"), h1.Metin("yatis_tarihi")));

        var (ys, ysKayit) = Olustur("Yemeksepeti");
        // Depositing 50 less marks the record "eksik" and stores a difference of −50 along with
        // the given date.
        Assert.StartsWith("Ödeme işlendi: fark ", PlatformMutabakatSayfasi.Yatti(app, ysKayit.Id, Tl(ys - 50m), Gun(-1)));
        var h2 = app.Bul("hakedis", ysKayit.Id)!;
        Assert.Equal(("eksik", ys - 50m, -50m, Gun(-1)), (h2.Metin("durum"), h2.Ondalik("yatan_tutar"), h2.Ondalik("fark"), h2.Metin("yatis_tarihi")));
    }
}
