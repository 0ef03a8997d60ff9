/*
 * Defines the restaurant, cafe and delivery sector for the shared interface framework. It supplies
 * brand metadata and fixed interface texts. In `Davranislar`, it registers per-table behaviour on
 * the `Davranis` object, keyed by table name strings: virtual columns, defaults, save and delete
 * hooks, detail panels, row colours, list filters, action conditions, dashboard cards, reports,
 * documents, pages, demo data and tests. Most of the logic is delegated to `Mp`, `MpArayuz`,
 * `MpRaporlar`, `MpBelgeler` and the page classes. `EkranSenaryolari` queries the database for
 * suitable records and yields page scenarios with parameters for them, skipping a scenario when
 * its query finds nothing.
 */
using System;
using System.Collections.Generic;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace MasaPaket;

/// <summary>MasaPaket'in Sektör tipi: Restoran, kafe ve paket servis işletmeleri.</summary>
public sealed class MasaPaketSektoru : ArayuzSektoru
{
    /// <summary>
    /// Each `GirisMaddeleri` entry packs two parts into one string, separated by a pipe: a short
    /// key before the '|' and the display text after it.
    /// </summary>
    public override Marka Marka { get; } = new Marka
    {
        Ad = "MasaPaket",
        AsciiAd = "MasaPaket",
        UrunKodu = "MP",
        Sektor = "Restoran, Kafe ve Paket Servis İşletmeleri",
        Slogan = "Masa, paket, mutfak ve maliyet tek ekranda — internetsiz çalışır",
        Renk = "#b4441c",
        Ikon = "yemek",
        Surum = "1.0.0",
        GirisMaddeleri = new[]
        {
            "izgara|Masa planı, adisyon, PIN onaylı ikram / iptal ve hesap bölme",
            "kamyon|Telefon, WhatsApp ve platform siparişleri tek paket panosunda",
            "alev|İstasyon bazlı mutfak ekranı, bekleme süresi ve tükendi işareti",
            "hesap|Reçeteli stok, porsiyon maliyeti, enflasyon alarmı ve fiyat önerisi",
            "cuzdan|Kasa vardiyası, Z raporu karşılaştırması ve kanal kârlılığı"
        }
    };
    public override string GirisBasligi => "Masa, paket servis, mutfak ve maliyet tek ekranda.";
    public override string SektorSatiri => "Restoran, Kafe ve Paket Servis Programı";
    public override string FirmaEtiketi => "İşletme";
    public override string FirmaOrnegi => "Örn. Çınaraltı Pide & Kebap Salonu";
    public override string DemoFirmaAdi => "Çınaraltı Pide & Kebap Salonu";

    /// <summary>
    /// Table names passed as strings here must match the database table names used in the SQL
    /// below. A typo registers a hook that never fires.
    /// </summary>
    public override void Davranislar(Davranis d)
    {
        // ---------- Kategori ----------
        d.Sanal("kategori", "urun_sayisi", (k, app) => app.Db.DegerTam("SELECT COUNT(*) FROM urun WHERE kategori_id = ?", k.Id));

        // ---------- Ürün / reçete ----------
        d.Varsayilan("urun", "hedef_maliyet_orani", app => app.SektorAyarOndalik("hedef_maliyet_orani", 30m));
        // The before-save hook returns the record to store, so `Mp.UrunOnce` can adjust or replace
        // it. After the save, the recipe cost is refreshed using the saved product's Id.
        d.KaydetOnce("urun", (u, eski, app, kalemler) => Mp.UrunOnce(u, eski, app));
        d.KaydetSonra("urun", (u, eski, app, kalemler) => Mp.ReceteYenile(app, u.Id));
        d.DetayEk("urun", (u, app) => MpArayuz.UrunDetay(app, u));
        // A sold-out product (`tukendi` not empty) is grey regardless of cost. Otherwise it turns
        // yellow only when it has a positive recipe cost and its cost ratio exceeds its target,
        // whose default comes from the sector setting (30). Example: `maliyet_orani` 35 with
        // target 30 gives "sari"; a product with `recete_maliyet` 0 is never flagged.
        d.SatirRengi("urun", (k, app) => k.Bos("tukendi") ? (k.Ondalik("recete_maliyet") > 0 && k.Ondalik("maliyet_orani") > k.Ondalik("hedef_maliyet_orani") ? "sari" : null) : "gri");

        // ---------- Seçenek ----------
        d.KaydetOnce("secenek", (s, eski, app, kalemler) => Mp.SecenekOnce(s, eski, app));

        // ---------- Hammadde ----------
        d.Sanal("hammadde", "kullanildigi", (k, app) => app.Db.DegerTam("SELECT COUNT(DISTINCT urun_id) FROM recete_kalem WHERE hammadde_id = ?", k.Id));
        // Saving a raw material triggers `Mp.HammaddeSonra`, which receives the old record
        // (`eski`) so it can compare previous and new values.
        d.KaydetSonra("hammadde", (h, eski, app, kalemler) => Mp.HammaddeSonra(h, eski, app));
        d.DetayEk("hammadde", (h, app) => MpArayuz.HammaddeDetay(app, h));
        // A `kritik_stok` of 0 disables the stock alarm. Example: `kritik_stok` 10 and
        // `mevcut_stok` 10 gives "kirmizi", because the test is <=. Only when stock is fine is a
        // price change of 5 percent or more marked yellow.
        d.SatirRengi("hammadde", (k, app) => k.Ondalik("kritik_stok") > 0 && k.Ondalik("mevcut_stok") <= k.Ondalik("kritik_stok") ? "kirmizi" : k.Ondalik("fiyat_degisim_yuzde") >= 5m ? "sari" : null);

        // ---------- Masa	----------
        d.Sanal("masa", "acik_tutar", (k, app) => app.Db.DegerOndalik("SELECT COALESCE(SUM(toplam - COALESCE(odenen,0)),0) FROM adisyon WHERE masa_id = ? AND durum IN " + Mp.AcikSql, k.Id));
        d.KaydetOnce("masa", (m, eski, app, kalemler) =>
        {   // Açık hesabı olan masa kapatılamaz
            // The check applies only to existing tables (`eski` not null) and looks up open checks
            // by the stored Id. A newly created table saved as "kapali" passes through.
            if (eski != null && m.Metin("durum") == "kapali" && Mp.MasaAcikAdisyon(app, eski.Id) != null)
                throw new Hata("Açık adisyonu olan masa kapatılamaz.");
            return m;
        });
        // "hesap_istendi" is tested first, so a table whose bill has been requested shows red
        // rather than the yellow used for occupied tables.
        d.SatirRengi("masa", (k, app) => k.Metin("durum") == "hesap_istendi" ? "kirmizi" : k.Metin("durum") == "dolu" ? "sari" : null);

        // ---------- Müşteri / kanal ----------
        d.Sanal("musteri", "veresiye_bakiye", (k, app) => Mp.VeresiyeBakiye(app, k.Id));
        d.DetayEk("musteri", (m, app) => MpArayuz.MusteriDetay(app, m));
        // Blacklisted customers are red before anything else. Otherwise yellow needs a positive
        // balance above the credit limit; with `veresiye_limiti` 0, any positive balance is
        // flagged.
        d.SatirRengi("musteri", (k, app) => k.Bos("kara_liste") ? (k.Ondalik("veresiye_bakiye") > 0 && k.Ondalik("veresiye_bakiye") > k.Ondalik("veresiye_limiti") ? "sari" : null) : "kirmizi");

        // ---------- Personel / kurye ----------
        d.Sanal("personel", "pin_var", (k, app) => k.Bos("pin_ozet") ? 0L : 1L);
        // `Mp.PersonelOnce` runs before every staff save and returns the record to store.
        d.KaydetOnce("personel", (p, eski, app, kalemler) => Mp.PersonelOnce(p, eski, app));
        // Action 0 on a staff row is offered only when the person's `gorev` is "kurye".
        d.IslemKosulu("personel", 0, (k, app) => k.Metin("gorev") == "kurye");
        d.SatirRengi("personel", (k, app) => k.Bos("aktif") ? "gri" : null);

        // ---------- Adisyon ----------
        d.Varsayilan("adisyon", "kanal_id", app => Mp.KanalId(app, "salon"));
        // Both check save hooks receive the line items (`kalemler`) as well as the header, so
        // totals and item-level effects are handled together.
        d.KaydetOnce("adisyon", (k, eski, app, kalemler) => Mp.AdisyonOnce(k, eski, app, kalemler));
        d.KaydetSonra("adisyon", (k, eski, app, kalemler) => Mp.AdisyonSonra(k, eski, app, kalemler));
        d.SilOnce("adisyon", (k, app) => Mp.AdisyonSilOnce(k, app));
        d.SilSonra("adisyon", (k, app) => Mp.AdisyonSilSonra(k, app));
        d.DetayEk("adisyon", (k, app) => MpArayuz.AdisyonDetay(app, k));
        // If a courier's staff Id cannot be resolved, the filter falls back to `kurye_id` 0
        // instead of being dropped. Other roles get null, meaning no extra condition.
        d.ListeKosul("adisyon", app => Mp.Rol(app) == "kurye" ? new CY.Veri.Kosul { ["kurye_id"] = Mp.PersonelId(app) ?? 0 } : null); // kurye yalnız kendi siparişlerini görür
        d.IslemKosulu("adisyon", 0, (k, app) => Mp.AcikMi(k.Metin("durum")));
        // Order matters: cancelled is grey, then a non-empty `gecikti` is red, then open statuses
        // are blue. A late open check therefore shows red.
        d.SatirRengi("adisyon", (k, app) => k.Metin("durum") == "iptal" ? "gri" : !k.Bos("gecikti") ? "kirmizi" : Mp.AcikMi(k.Metin("durum")) ? "mavi" : null);

        // ---------- Ödeme ----------
        d.KaydetOnce("odeme", (o, eski, app, kalemler) => Mp.OdemeOnce(o, eski, app));
        // Payment save and delete hooks come in before/after pairs, so balances can be checked
        // first and recomputed afterwards.
        d.KaydetSonra("odeme", (o, eski, app, kalemler) => Mp.OdemeSonra(o, eski, app));
        d.SilOnce("odeme", (o, app) => Mp.OdemeSilOnce(o, app));
        d.SilSonra("odeme", (o, app) => Mp.OdemeSilSonra(o, app));
        d.SatirRengi("odeme", (k, app) => k.Metin("yontem") == "veresiye" ? "sari" : null);

        // ---------- Vardiya ----------
        d.KaydetOnce("vardiya", (v, eski, app, kalemler) => Mp.VardiyaOnce(v, eski, app));
        d.KaydetSonra("vardiya", (v, eski, app, kalemler) => Mp.VardiyaSonra(v, eski, app));
        // Open shifts are always green. A closed shift is red only when the absolute cash
        // difference exceeds the threshold (default 100): `fark` -150 gives red, while exactly 100
        // does not.
        d.SatirRengi("vardiya", (k, app) => k.Metin("durum") == "acik" ? "yesil" : Math.Abs(k.Ondalik("fark")) > app.SektorAyarOndalik("kasa_fark_esigi", 100m) ? "kirmizi" : null);

        // ---------- Alış ----------
        d.Sanal("tedarikci", "bakiye", (k, app) => Mp.Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(genel_toplam - COALESCE(odenen,0)),0) FROM alis WHERE tedarikci_id = ?", k.Id), 2));
        // Purchase deletion uses `Mp.AlisSil` as its before-delete hook; no after-delete hook is
        // registered for purchases.
        d.KaydetOnce("alis", (a, eski, app, kalemler) => Mp.AlisOnce(a, eski, app));
        d.KaydetSonra("alis", (a, eski, app, kalemler) => Mp.AlisSonra(a, eski, app, kalemler));
        d.SilOnce("alis", (a, app) => Mp.AlisSil(a, app));
        // Overdue detection compares date strings ordinally, which relies on `vade_tarihi` and
        // `Tr.Bugun()` sharing a format whose text order equals date order. Paid purchases and
        // ones without a due date are never red.
        d.SatirRengi("alis", (k, app) => k.Metin("odeme_durumu") != "odendi" && !k.Bos("vade_tarihi") && string.CompareOrdinal(k.Metin("vade_tarihi"), Tr.Bugun()) < 0 ? "kirmizi" : null);

        // ---------- Stok hareket ----------
        d.KaydetOnce("stok_hareket", (s, eski, app, kalemler) => Mp.StokOnce(s, eski, app));
        d.KaydetSonra("stok_hareket", (s, eski, app, kalemler) => Mp.StokSonra(s, eski, app));
        d.SilOnce("stok_hareket", (s, app) => Mp.StokSilOnce(s, app));
        // After a stock movement is deleted, stock for its raw material is recomputed. The flag
        // passed is true when the removed movement was of type "acilis".
        d.SilSonra("stok_hareket", (s, app) => Mp.StokYenile(app, s.Tam("hammadde_id"), s.Metin("tur") == "acilis"));
        d.SatirRengi("stok_hareket", (k, app) => k.Metin("tur") == "fire" ? "kirmizi" : null);

        // ---------- Gider ----------
        d.KaydetOnce("gider", (g, eski, app, kalemler) => Mp.GiderOnce(g, eski, app));
        d.KaydetSonra("gider", (g, eski, app, kalemler) => Mp.GiderSonra(g, eski, app));
        d.SilOnce("gider", (g, app) => Mp.GiderSilOnce(g, app));
        d.SilSonra("gider", (g, app) => Mp.GiderSilSonra(g, app));

        // ---------- Kurye hakedişi ----------
        d.KaydetOnce("hakedis", (h, eski, app, kalemler) => Mp.HakedisOnce(h, eski, app));
        // A pending payout whose expected deposit date has passed is red. Incomplete ("eksik")
        // payouts are yellow.
        d.SatirRengi("hakedis", (k, app) => k.Metin("durum") == "bekliyor" && !k.Bos("beklenen_yatis") && string.CompareOrdinal(k.Metin("beklenen_yatis"), Tr.Bugun()) < 0 ? "kirmizi" : k.Metin("durum") == "eksik" ? "sari" : null);

        // ---------- Pano kartları ----------
        d.PanoOzel(6, app => MpArayuz.PanoPaket(app));
        d.PanoOzel(7, app => MpArayuz.PanoKanal(app));
        d.PanoOzel(8, app => MpArayuz.PanoMaliyet(app));

        // ---------- Raporlar ----------
        d.Rapor("urun-satis", MpRaporlar.UrunSatis);
        d.Rapor("ikram-iptal", MpRaporlar.IkramIptal);
        d.Rapor("kurye-performans", MpRaporlar.KuryePerformans);
        d.Rapor("stok-tuketim", MpRaporlar.StokTuketim);
        d.Rapor("kar-zarar", MpRaporlar.KarZarar);
        d.Rapor("musteri-analizi", MpRaporlar.MusteriAnalizi);

        // ---------- Belgeler ----------
        d.BelgeKosulu("hesap-fisi", (k, app) => k.Metin("durum") != "iptal");
        // The delivery slip is offered only for checks with no table, i.e. orders outside the
        // dining room.
        d.BelgeKosulu("paket-fisi", (k, app) => k.Bos("masa_id"));
        d.BelgeYaz("hesap-fisi", MpBelgeler.HesapFisi);
        d.BelgeYaz("paket-fisi", MpBelgeler.PaketFisi);
        d.BelgeYaz("gun-sonu-raporu", MpBelgeler.GunSonuRaporu);
        d.BelgeYaz("recete-karti", MpBelgeler.ReceteKarti);
        d.BelgeYaz("veresiye-ekstresi", MpBelgeler.VeresiyeEkstresi);

        // ---------- Sayfalar ----------
        d.Sayfa("pos", PosSayfasi.Ciz);
        d.Sayfa("paket", PaketSayfasi.Ciz);
        d.Sayfa("mutfak", MutfakSayfasi.Ciz);
        d.Sayfa("gun-sonu", GunSonuSayfasi.Ciz);
        d.Sayfa("kurye-hakedis", KuryeHakedisSayfasi.Ciz);
        d.Sayfa("maliyet", MaliyetSayfasi.Ciz);
        d.Sayfa("fiyat-listesi", FiyatListesiSayfasi.Ciz);
        d.Sayfa("sayim", SayimSayfasi.Ciz);
        d.Sayfa("kanal-karlilik", KanalKarlilikSayfasi.Ciz);
        d.Sayfa("platform-mutabakat", PlatformMutabakatSayfasi.Ciz);
        d.Sayfa("fis", FisSayfasi.Ciz);

        // Demo data loading and test registration both receive the same `Davranis`, so tests see
        // the hooks registered above.
        d.Demo(MpDemo.Yukle);
        MpTestler.Kaydet(d);
    }

    /// <summary>
    /// This is an iterator, so each query runs only as the sequence is enumerated. A query result
    /// of 0, or null for text, is treated as no matching record, and that scenario is skipped.
    /// </summary>
    public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
    {
        // En kalabalık açık masa adisyonu: adisyon, iptal onayı ve hesap bölme ekranları
        long buyukMasa = app.Db.DegerTam("SELECT a.id FROM adisyon a JOIN masa m ON m.id = a.masa_id WHERE a.durum IN " + Mp.AcikSql + " ORDER BY a.kisi_sayisi DESC, a.id ASC LIMIT 1");
        // The busiest open table check is chosen by guest count, with ties broken by the lowest
        // Id, so the pick is deterministic.
        if (buyukMasa != 0)
        {
            yield return new EkranSenaryosu("sayfa-pos-adisyon", "s:pos", new { adisyon = buyukMasa });
            // Picks the newest non-cancelled item that has a kitchen status, meaning it has
            // already reached the kitchen.
            long mutfakKalemi = app.Db.DegerTam("SELECT id FROM adisyon_kalem WHERE adisyon_id = ? AND mutfak_durumu IS NOT NULL AND iptal = 0 ORDER BY id DESC LIMIT 1", buyukMasa);
            if (mutfakKalemi != 0) yield return new EkranSenaryosu("sayfa-pos-iptal-onayi", "s:pos", new { adisyon = buyukMasa, kalem = mutfakKalemi, islem = "iptal" }); // mutfaktaki ürün gerekçeli iptali
            // Opens the bill-splitting view for the same check, split four ways.
            yield return new EkranSenaryosu("sayfa-pos-hesap-bolme", "s:pos", new { adisyon = buyukMasa, bol = 4 });
        }
        // Seçenekli ürün eklenirken
        long acikMasa = app.Db.DegerTam("SELECT a.id FROM adisyon a WHERE a.durum = 'acik' AND a.masa_id IS NOT NULL ORDER BY a.id DESC LIMIT 1");
        // A product qualifies if it is active, not sold out, and has an active option either of
        // its own or shared by its category (option with null `urun_id`).
        long secenekliUrun = app.Db.DegerTam("SELECT u.id FROM urun u WHERE u.aktif = 1 AND u.tukendi = 0 AND (EXISTS (SELECT 1 FROM secenek s WHERE s.aktif = 1 AND s.urun_id = u.id) OR EXISTS (SELECT 1 FROM secenek s WHERE s.aktif = 1 AND s.urun_id IS NULL AND s.kategori_id = u.kategori_id)) ORDER BY u.id LIMIT 1");
        if (acikMasa != 0 && secenekliUrun != 0) yield return new EkranSenaryosu("sayfa-pos-secenek", "s:pos", new { adisyon = acikMasa, urun = secenekliUrun });
        // The simple-mode scenario needs no data, so it is always yielded.
        yield return new EkranSenaryosu("sayfa-pos-sade-mod", "s:pos", new { sade = 1 });
        // Paket servis adisyonu ve paket panosu
        long paket = app.Db.DegerTam("SELECT a.id FROM adisyon a JOIN kanal k ON k.id = a.kanal_id WHERE a.masa_id IS NULL AND k.tur = 'paket_kendi' AND a.durum IN " + Mp.AcikSql + " ORDER BY a.id LIMIT 1");
        if (paket != 0) yield return new EkranSenaryosu("sayfa-pos-paket", "s:pos", new { adisyon = paket });
        // Uses the phone of the most frequent non-blacklisted customer to show the known-customer
        // view.
        string mevcutTelefon = app.Db.DegerMetin("SELECT telefon FROM musteri WHERE siparis_sayisi > 0 AND kara_liste = 0 AND telefon IS NOT NULL ORDER BY siparis_sayisi DESC LIMIT 1");
        if (mevcutTelefon != null) yield return new EkranSenaryosu("sayfa-paket-musteri", "s:paket", new { tel = mevcutTelefon });
        // The new-customer view is always yielded with a fixed phone number.
        yield return new EkranSenaryosu("sayfa-paket-yeni-musteri", "s:paket", new { tel = "05551234567" });
        yield return new EkranSenaryosu("sayfa-mutfak-izgara", "s:mutfak", new { istasyon = "izgara" });
        // En çok hakedişi bekleyen kuryenin son iki haftası
        long kurye = app.Db.DegerTam("SELECT kurye_id FROM adisyon WHERE kurye_id IS NOT NULL AND kurye_ucreti > 0 AND hakedis_gider_id IS NULL GROUP BY kurye_id ORDER BY COUNT(*) DESC LIMIT 1");
        // The range runs from 13 days ago through today, which is 14 days inclusive.
        if (kurye != 0) yield return new EkranSenaryosu("sayfa-kurye-hakedis-kurye", "s:kurye-hakedis", new { kurye, bas = Mp.GunEkle(-13), bit = Tr.Bugun() });
        // Uses the most recently closed shift, ordered by closing time.
        long kapandiVardiya = app.Db.DegerTam("SELECT id FROM vardiya WHERE durum = 'kapandi' ORDER BY kapanis DESC LIMIT 1");
        if (kapandiVardiya != 0) yield return new EkranSenaryosu("sayfa-gun-sonu-kapandi", "s:gun-sonu", new { kapandi = kapandiVardiya });
        // Fiş görünümleri
        if (buyukMasa != 0) { yield return new EkranSenaryosu("sayfa-fis-hesap", "s:fis", new { adisyon = buyukMasa, tur = "hesap" }); yield return new EkranSenaryosu("sayfa-fis-mutfak", "s:fis", new { adisyon = buyukMasa, tur = "mutfak" }); }
        if (paket != 0) yield return new EkranSenaryosu("sayfa-fis-paket", "s:fis", new { adisyon = paket, tur = "paket" });
        yield return new EkranSenaryosu("sayfa-fiyat-listesi-paket", "s:fiyat-listesi", new { paket = 1 });
        yield return new EkranSenaryosu("sayfa-sayim-et-tavuk", "s:sayim", new { grup = "et_tavuk" });
        // The period runs from the first day of the previous month through today; `kayma` is
        // passed as 40.
        yield return new EkranSenaryosu("sayfa-kanal-karlilik-kayma", "s:kanal-karlilik", new { kayma = 40, bas = Tr.AyBasi(Saat.Bugun.AddMonths(-1)), bit = Tr.Bugun() });
    }
}
