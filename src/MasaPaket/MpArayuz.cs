/*
 * Builds the WPF pieces for MasaPaket screens: summary headers for product, raw material, customer
 * and order (adisyon) records, three dashboard panels, and small text and layout helpers that
 * these share. The detail and panel methods read data through app.Db SQL queries, app.Listele and
 * app.Bul. They turn the results into stat cards, tables and wrapped rich-text lines, and each
 * click handler calls Gezgin. Rich text is assembled from the D/K/R/S/Bag inline builders inside
 * Zengin. OtomatikYenile puts a timer on a page root that calls SayfaBaglami.Yenile. Ticks are
 * skipped while the user has edited a field, has focus in an input, or has an Acilir section open;
 * an open section is marked with Tag "acik" and found by AcikBolumVar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CY.Arayuz;
using CY.Veri;

namespace MasaPaket;

/// <summary>MasaPaket'e özgü arayüz yardımcıları: kayıt özetleri, pano bölümleri, zengin metin köprüleri ve otomatik yenileme.</summary>
public static class MpArayuz
{
    /// <summary>
    /// Invariant culture keeps machine-independent text where it is written back as data: tile
    /// counts, "yyyy-MM-dd" dates in DonemCubugu, and record ids used as selection codes in Ogeler.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ============================ ÖZET KARTLARI ============================

    /// <summary>Ürün kaydının üst kısmındaki özet — maliyet, kanal kârlılığı ve öneri.</summary>
    public static UIElement UrunDetay(Uygulama app, Kayit u)
    {
        // The cost ratio card turns red when oran is above oranHedef and green otherwise,
        // including when the two are equal.
        decimal oranHedef = u.Ondalik("hedef_maliyet_orani"), oran = u.Ondalik("maliyet_orani");
        // Sums the quantity of this product sold since the day returned by Mp.GunEkle(-30).
        // Cancelled lines (iptal) and complimentary lines (ikram) are excluded, and only orders
        // with durum 'kapandi' count. The bound gets " 00:00:00" appended so that the whole
        // starting day is included. COALESCE yields 0 when nothing matches.
        decimal satis = app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(k.miktar),0) FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id"
            + " WHERE k.urun_id = ? AND k.iptal = 0 AND k.ikram = 0 AND a.durum = 'kapandi' AND a.kapanis_zamani >= ?",
            u.Id, Mp.GunEkle(-30) + " 00:00:00");

        // The sales card appends the product's unit label, resolved from the birim code through
        // app.Goster.
        var ozet = Ui.Izgara(new UIElement[]
        {
            Ui.Istatistik("Porsiyon maliyeti", Tr.ParaBicim(u["recete_maliyet"]), "hesap"),
            Ui.Istatistik("Maliyet oranı", "%" + Tr.SayiKisa(oran, 1), "yuzde", oran > oranHedef ? "kirmizi" : "yesil", "Hedef %" + Tr.SayiKisa(oranHedef, 1)),
            Ui.Istatistik("Önerilen fiyat", Tr.ParaBicim(u["onerilen_fiyat"]), "etiket", "turuncu", "Şimdiki: " + Tr.ParaBicim(u["satis_fiyati"])),
            Ui.Istatistik("Son 30 gün satış", Tr.SayiKisa(satis, 4) + " " + app.Goster("urun", "birim", u["birim"]), "grafik", "mor"),
        });

        // aktif kanallarda birim net kâr
        decimal adim = Mp.Adim(app);
        var kanallar = Ui.Dikey(0);
        foreach (Kayit k in app.Listele("kanal", new Kosul { ["aktif"] = 1 }, "id ASC"))
        {
            decimal fiyat = Mp.KanalFiyati(u, k), net = Mp.KanalNetKar(u, k);
            // Only channels whose tur is "platform" get a commission note and a second price from
            // Mp.PlatformFiyati. The others get 0m, which drops that part of the subtitle.
            bool platform = k.Metin("tur") == "platform";
            decimal paketNotu = platform ? Mp.PlatformFiyati(k, Mp.PaketFiyati(u), adim) : 0m;
            // The subtitle always starts with the channel price. " · komisyon" is appended only
            // for platforms, and the extra price only when paketNotu > 0.
            string alt = "Fiyat " + Tr.ParaBicim(fiyat)
                + (platform ? " · komisyon " + Tr.ParaBicim(Mp.Komisyon(k, fiyat)) : string.Empty)
                + (paketNotu > 0 ? " · paket netini koruyan fiyat " + Tr.ParaBicim(paketNotu) : string.Empty);
            // Row colour is red for a negative net. Otherwise it is the channel's own renk when
            // that is non-empty, falling back to "mavi". The right-hand value is the bold net
            // amount, coloured red only when negative.
            kanallar.Children.Add(Ui.ListeOgesi(k.Metin("ad") + " · " + app.Goster("kanal", "tur", k["tur"]), alt,
                net < 0 ? "kirmizi" : (k.Metin("renk") is { Length: > 0 } r ? r : "mavi"), RenkliMetin(Tr.ParaBicim(net), net < 0 ? "kirmizi" : null, true)));
        }
        if (kanallar.Children.Count == 0) kanallar.Children.Add(Ui.Yazi("Aktif kanal yok.", true, 13, false, true));

        var govde = Ui.Dikey(12, ozet, Ui.UstBaslik("Kanal bazında birim net kâr (KDV hariç)"), kanallar);

        // Option groups are flattened into one line and the group names are not shown. Each option
        // shows its fiyat_farki in brackets, with an explicit "+" when positive, and a zero
        // difference shows the name alone.
        var opsiyonlar = new List<string>();
        foreach (var (grup, secenekler) in Mp.UrunSecenekleri(app, u))
            foreach (Kayit s in secenekler)
            {
                decimal fark = s.Ondalik("fiyat_farki");
                opsiyonlar.Add(s.Metin("ad") + (fark != 0 ? " (" + (fark > 0 ? "+" : string.Empty) + Tr.ParaBicim(fark) + ")" : string.Empty));
            }
        // The options line is appended after the channel list only when at least one option
        // exists.
        if (opsiyonlar.Count > 0)
            govde.Children.Add(Zengin(K("Seçenekler: "), D(string.Join(" · ", opsiyonlar))));

        return Ui.Bolum("Maliyet ve kanal kârlılığı", govde);
    }

    /// <summary>Hammaddenin kullanıldığı ürünler ve son alışlar — satırlar ilgili kayda köprülenir.</summary>
    public static UIElement HammaddeDetay(Uygulama app, Kayit h)
    {
        // Each recipe line using this raw material is listed alphabetically by product. The row
        // list is kept so that the table's clicked index i maps back to receteler[i].Id.
        var receteler = app.Db.Satirlar(
            "SELECT u.id, u.ad, u.recete_maliyet, u.maliyet_orani, u.hedef_maliyet_orani, r.miktar, r.fire_orani, r.maliyet"
            + " FROM recete_kalem r JOIN urun u ON u.id = r.urun_id WHERE r.hammadde_id = ? ORDER BY u.ad", h.Id);
        // The first cell shows the quantity in the raw material's unit, plus a waste note only
        // when fire_orani > 0. The ratio cell turns red when maliyet_orani exceeds
        // hedef_maliyet_orani.
        var liste = receteler.Select(r => new object[]
        {
            IkiSatir(r.Metin("ad"), Tr.SayiKisa(r["miktar"], 3) + " " + h.Metin("birim")
                + (r.Ondalik("fire_orani") > 0 ? " · +%" + Tr.SayiKisa(r["fire_orani"], 1) + " fire" : string.Empty)),
            Tr.ParaBicim(r["maliyet"]), Tr.ParaBicim(r["recete_maliyet"]),
            RenkliMetin("%" + Tr.SayiKisa(r["maliyet_orani"], 1), r.Ondalik("maliyet_orani") > r.Ondalik("hedef_maliyet_orani") ? "kirmizi" : null),
        }).ToList();
        // Clicking row i opens the product behind receteler[i]; this relies on the table keeping
        // the query's row order.
        var tablo = Ui.Tablo(new[] { new TabloSutunu("Ürün", false, "2*", 0, false), "Satır:sag", "Porsiyon:sag", "Oran:sag" }, liste,
            bosMesaj: "Bu hammadde hiçbir reçetede yok.", secim: i => Gezgin.Ac("urun", receteler[i].Id));

        // Returns the six most recent purchase lines, newest invoice date first; a.id DESC orders
        // invoices that share a date.
        var alislar = app.Db.Satirlar(
            "SELECT a.id, a.belge_no, a.fatura_tarihi, ak.miktar, ak.birim_fiyat FROM alis_kalem ak"
            + " JOIN alis a ON a.id = ak.alis_id WHERE ak.hammadde_id = ? ORDER BY a.fatura_tarihi DESC, a.id DESC LIMIT 6", h.Id);
        var alisTablosu = Ui.Tablo(new[] { new TabloSutunu("Fatura", false, "2*", 0, false), "Miktar:sag", "Birim fiyat:sag" },
            alislar.Select(r => new object[] { IkiSatir(r.Metin("belge_no"), Tr.TarihBicim(r["fatura_tarihi"])), Tr.SayiKisa(r["miktar"], 3) + " " + h.Metin("birim"), Tr.ParaBicim(r["birim_fiyat"]) }).ToList(),
            bosMesaj: "Alış kaydı yok.", secim: i => Gezgin.Ac("alis", alislar[i].Id));

        return Ui.Dikey(16, Ui.Bolum("Kullanıldığı reçeteler", tablo), Ui.Bolum("Son alışlar", alisTablosu));
    }

    /// <summary>Müşterinin kartındaki özet — adisyon, tahsilat ve paket mesajı kendi ekranlarına köprülenir.</summary>
    public static UIElement MusteriDetay(Uygulama app, Kayit m)
    {
        decimal bakiye = m.Ondalik("veresiye_bakiye");
        // gun stays null when there is no last order. Otherwise only the first 10 characters of
        // son_siparis (the date part) are compared with today.
        int? gun = m.Bos("son_siparis") ? null : Tr.GunFarki(Tr.AltMetin(m.Metin("son_siparis"), 0, 10), Tr.Bugun());
        long siparis = m.Tam("siparis_sayisi");
        var ozet = Ui.Izgara(new[]
        {
            Ui.Istatistik("Sipariş", Tr.SayiBicim(siparis), "fis", "mavi", siparis > 0 ? "Ortalama " + Tr.ParaBicim(m.Ondalik("toplam_harcama") / Math.Max(1, siparis)) : null),
            Ui.Istatistik("Toplam harcama", Tr.ParaBicim(m["toplam_harcama"]), "para", "yesil"),
            Ui.Istatistik("Son sipariş", gun is null ? "—" : gun + " gün önce", "saat", gun > app.SektorAyarTam("geri_kazanma_gun", 30) ? "kirmizi" : "turkuaz"),
            Ui.Istatistik("Veresiye bakiyesi", Tr.ParaBicim(bakiye), "cuzdan", bakiye > 0 ? "turuncu" : "gri", m.Ondalik("veresiye_limiti") > 0 ? "Limit " + Tr.ParaBicim(m["veresiye_limiti"]) : "Limit yok"),
        });

        var butonlar = Dugmeler();
        // The id is copied into a local so the button callbacks capture a plain value.
        long mid = m.Id;
        // The package-order button needs the kasiyer or garson role and a stored phone number,
        // which is passed to the "paket" page as tel.
        if (app.Kimlik.RolIzinli("kasiyer", "garson") && !m.Bos("telefon"))
        {
            string tel = m.Metin("telefon");
            Ekle(butonlar, Ui.Buton("Paket siparişi al", "ana", "kamyon", () => Gezgin.Sayfa("paket", new { tel })));
        }
        // A collection button appears only for a positive balance and odeme write permission, and
        // the new payment is prefilled with the full balance as tutar.
        if (bakiye > 0 && app.Kimlik.Izin("odeme", "yaz"))
            Ekle(butonlar, Ui.Buton("Veresiye tahsilatı", "basari", "para", () => Gezgin.YeniKayit("odeme", new { musteri_id = mid, yontem = "veresiye_tahsilat", tutar = bakiye })));
        // The statement button appears for any non-zero balance, so a negative balance also shows
        // it.
        if (bakiye != 0)
            Ekle(butonlar, Ui.Buton("Veresiye ekstresi", "hayalet", "yazdir", () => Gezgin.Yazdir("musteri", mid, "veresiye-ekstresi")));
        // The campaign message is offered only when ticari_ileti_izni is set and kara_liste is
        // empty. It greets the first space-separated word of ad_soyad, and the button is skipped
        // when Mp.WaBaglanti returns null.
        if (!m.Bos("ticari_ileti_izni") && m.Bos("kara_liste"))
        {
            string? wa = Mp.WaBaglanti(m.Metin("telefon"), "Merhaba " + m.Metin("ad_soyad").Split(' ')[0] + ", " + app.Ayar("firma_adi", "işletmemiz") + " olarak sizi özledik! Bu hafta paket siparişinizde tatlı bizden.");
            if (wa != null)
                Ekle(butonlar, Ui.Buton("WhatsApp (izinli kampanya)", "ikincil", "whatsapp", () => Ileti.Baglanti(wa)));
        }

        var govde = Ui.Dikey(10);
        // The blacklist warning is inserted before the summary so it appears at the top of the
        // section.
        if (!m.Bos("kara_liste")) govde.Children.Add(Ui.Uyari("Bu müşteri kara listede: veresiye yazılamaz, paket siparişi teyit edilmeden hazırlanmamalı.", "hata"));
        govde.Children.Add(ozet);
        if (butonlar.Children.Count > 0) govde.Children.Add(butonlar);
        return Ui.Bolum("Müşteri özeti", govde);
    }

    /// <summary>Adisyonun üst kısmındaki özet — akış süreleri, hesap fişi ve bilgi amaçlı fiş uyarısı.</summary>
    public static UIElement AdisyonDetay(Uygulama app, Kayit a)
    {
        // hazirlik is null unless both the kitchen send time and the ready time are filled.
        long? hazirlik = a.Bos("mutfaga_gonderim") || a.Bos("hazir_zamani") ? null : Mp.DkFarki(a["mutfaga_gonderim"], a["hazir_zamani"]);
        long? teslim = a.Bos("teslim_zamani") ? null : Mp.DkFarki(a["siparis_zamani"], a["teslim_zamani"]);
        // For a closed order the table time runs up to kapanis_zamani; for an open one Mp.DkFarki
        // is called with null as its end.
        long? masada = !a.Bos("kapanis_zamani") ? Mp.DkFarki(a["siparis_zamani"], a["kapanis_zamani"]) : Mp.DkFarki(a["siparis_zamani"], null);
        // Gross profit is the total minus VAT, platform commission, recipe cost and courier fee.
        // Example: 500 − 40 − 75 − 150 − 30 = 205, shown green; any negative result is shown red.
        decimal brutKar = a.Ondalik("toplam") - a.Ondalik("kdv_tutari") - a.Ondalik("platform_komisyon") - a.Ondalik("recete_maliyeti") - a.Ondalik("kurye_ucreti");

        var ozet = Ui.Izgara(new[]
        {
            Ui.Istatistik("Toplam", Tr.ParaBicim(a["toplam"]), "para", "mavi", a.Ondalik("kalan") > 0.009m ? "Kalan " + Tr.ParaBicim(a["kalan"]) : "Ödendi"),
            Ui.Istatistik("Hazırlama", Mp.DkBicim(hazirlik), "alev", "turuncu"),
            Ui.Istatistik(a.Bos("masa_id") ? "Teslim süresi" : "Masada geçen", Mp.DkBicim(a.Bos("masa_id") ? teslim : masada), "saat", a.Bos("gecikti") ? "turkuaz" : "kirmizi", a.Bos("gecikti") ? null : "Gecikti"),
            Ui.Istatistik("Brüt kâr (KDV hariç)", Tr.ParaBicim(brutKar), "artis", brutKar >= 0 ? "yesil" : "kirmizi", "Maliyet " + Tr.ParaBicim(a["recete_maliyeti"])),
        });

        var butonlar = Dugmeler();
        long id = a.Id;
        // The POS button appears only when Mp.AcikMi accepts the order's durum and the user is
        // kasiyer or garson.
        if (Mp.AcikMi(a.Metin("durum")) && app.Kimlik.RolIzinli("kasiyer", "garson"))
            Ekle(butonlar, Ui.Buton("Adisyon ekranında aç", "ana", "yemek", () => Gezgin.Sayfa("pos", new { adisyon = id })));
        if (app.Kimlik.RolIzinli("kasiyer", "garson", "mutfak", "kurye"))
            Ekle(butonlar, Ui.Buton("80 mm hesap fişi", "hayalet", "yazdir", () => Gezgin.Sayfa("fis", new { adisyon = id, tur = "hesap" })));

        var govde = Ui.Dikey(10, ozet);
        if (butonlar.Children.Count > 0) govde.Children.Add(butonlar);
        // The informational-receipt warning is always added, after the buttons.
        govde.Children.Add(Ui.Uyari("Bu adisyon bilgi amaçlıdır ve mali değeri yoktur; mali fiş yazar kasadan (ÖKC) ya da e-Arşiv olarak düzenlenir.", "bilgi"));
        return Ui.Bolum("Adisyon özeti", govde);
    }

    // ============================ PANOLAR ============================

    /// <summary>Sipariş akışı — aşamaların sayıları, en gecikenler ve paket ekranı köprüsüyle.</summary>
    public static UIElement PanoPaket(Uygulama app)
    {
        var sayac = new Dictionary<string, int> { ["onay_bekliyor"] = 0, ["mutfakta"] = 0, ["hazir"] = 0, ["yolda"] = 0 };
        var gecikenler = new List<(Kayit A, long Dk)>();
        // Lists orders with no table whose durum equals Mp.Acik, oldest first, capped at 200.
        foreach (Kayit a in app.Listele("adisyon", new Kosul { ["masa_id"] = null, ["durum"] = Mp.Acik }, "siparis_zamani ASC", 200))
        {
            string durum = a.Metin("durum");
            // "acik" is counted as onay_bekliyor and "teslim_edildi" as yolda; any other durum is
            // its own key. A durum outside the four stages is added to sayac but never displayed.
            string gosterge = durum == "acik" ? "onay_bekliyor" : durum == "teslim_edildi" ? "yolda" : durum;
            sayac[gosterge] = (sayac.TryGetValue(gosterge, out int v) ? v : 0) + 1;

            // The 45-minute default is replaced only when the order has a zone, the zone is found,
            // and its tahmini_sure_dk is non-zero.
            long hedef = 45; // eşleşen teslim bölgesinden gelen süre — bölge seçilmediyse varsayılan
            if (!a.Bos("bolge_id") && app.Bul("bolge", a.Tam("bolge_id")) is { } bo) { long s = bo.Tam("tahmini_sure_dk"); if (s != 0) hedef = s; }
            // The order is late when its age is over the target. For example, a 30-minute zone and
            // an order 40 minutes old adds (order, 40). A null age compares false and is skipped.
            long? yas = Mp.DkFarki(a["siparis_zamani"]);
            if (yas > hedef) gecikenler.Add((a, yas.Value));
        }

        // The four tiles appear in fixed stage order, and every tile opens the "paket" page
        // regardless of stage.
        var akis = new[] { ("onay_bekliyor", "Gönderilmedi", "sari"), ("mutfakta", "Mutfakta", "turuncu"), ("hazir", "Hazır", "turkuaz"), ("yolda", "Yolda", "mor") }
            .Select(e => AkisKutusu(sayac[e.Item1], e.Item2, e.Item3, () => Gezgin.Sayfa("paket")))
            .ToList();
        var govde = Ui.Dikey(12, Ui.Izgara(akis, 4));

        if (gecikenler.Count > 0)
        {
            var satir = Zengin(K("Gecikenler: "));
            bool ilk = true;
            // At most six late orders are shown, oldest first as collected, with " · " placed
            // between entries but not before the first.
            foreach (var (a, dk) in gecikenler.Take(6))
            {
                if (!ilk) satir.Inlines.Add(D(" · "));
                ilk = false;
                // The id is copied per iteration so each link opens its own order in POS.
                long aid = a.Id;
                satir.Inlines.Add(Bag(Mp.Etiket(app, a), () => Gezgin.Sayfa("pos", new { adisyon = aid })));
                satir.Inlines.Add(D(" " + app.GorunumAdi("kanal", a.Tam("kanal_id")) + " · "));
                satir.Inlines.Add(R(Mp.DkBicim(dk), "kirmizi", kalin: true));
            }
            satir.FontSize = 12.5;
            govde.Children.Add(satir);
        }
        else govde.Children.Add(Ui.Ipucu("Geciken paket yok."));
        return govde;
    }

    /// <summary>Bu ayın kanal özeti — ödenen komisyon, kendi kanal payı ve kayma senaryosundaki kazanç.</summary>
    public static UIElement PanoKanal(Uygulama app)
    {
        // Covers the current month, from Tr.AyBasi(null) through today.
        List<KanalOzeti> ozetler = Mp.KanalOzet(app, Tr.AyBasi(null), Tr.Bugun());
        // kayma is the sector setting kayma_orani, defaulting to 20; it is shown as a percentage
        // and passed to Mp.KaymaHesabi.
        decimal kayma = app.SektorAyarOndalik("kayma_orani", 20m);
        KaymaSonucu sonuc = Mp.KaymaHesabi(app, ozetler, kayma);

        var metin = Zengin(D("Bu ay platformlara "), K(Tr.ParaBicim(sonuc.Komisyon)),
            D(" komisyon ödediniz (" + sonuc.PlatformAdet + " sipariş). Paket siparişlerinin "), K("%" + Tr.SayiKisa(sonuc.KendiPay, 1)),
            D("'i kendi kanalınızdan geldi. Platform siparişlerinin "), K("%" + Tr.SayiKisa(kayma, 4)),
            D("'i kendi QR / WhatsApp kanalınıza kayarsa ayda yaklaşık "), R(Tr.ParaBicim(sonuc.Kazanc), "yesil", true), D(" daha kazanırsınız."));

        // Only the first six channel summaries are shown. Commission shows "—" when zero, and
        // secim is null so the rows do not navigate.
        var tablo = Ui.Tablo(new[] { new TabloSutunu("Kanal", false, "2*", 0, false), "Sipariş:sag", "Brüt:sag", "Komisyon:sag", "Brüt kâr:sag" },
            ozetler.Take(6).Select(s => new object[]
            {
                s.Ad, Tr.SayiBicim(s.Adet), Tr.ParaBicim(s.Brut), s.Komisyon > 0 ? Tr.ParaBicim(s.Komisyon) : "—", Kalin(Tr.ParaBicim(s.Kar)),
            }).ToList(),
            bosMesaj: "Bu ay kapanmış adisyon yok.", secim: null);

        return Ui.Dikey(12, metin, tablo, Ui.Buton("Kanal kârlılığı ayrıntısı", "hayalet", "grafik", () => Gezgin.Sayfa("kanal-karlilik")));
    }

    /// <summary>Maliyet panosu — fiyat listesi baskı uyarısı, fiyatı artan hammaddeler, hedefi aşan ürünler ve kritik stok.</summary>
    public static UIElement PanoMaliyet(Uygulama app)
    {
        var govde = Ui.Dikey(12);
        // sonDegisim is the latest price-change timestamp among active products. sonBaski is the
        // stored last print time, or empty when none has been recorded.
        string sonDegisim = app.Db.DegerMetin("SELECT MAX(fiyat_degisim_tarihi) FROM urun WHERE aktif = 1");
        string sonBaski = app.Ayar("mpk_fiyat_listesi_baski", string.Empty) ?? string.Empty;
        // Ordinal comparison orders these same-format timestamps chronologically. An empty
        // sonBaski loses to any non-empty sonDegisim, so the warning shows when no print has ever
        // been recorded.
        if (!string.IsNullOrEmpty(sonDegisim) && string.CompareOrdinal(sonDegisim, sonBaski) > 0)
        {
            // "0000-00-00" sorts before any real date, so when there is no last print every active
            // product with a change date is counted.
            long adet = app.Db.DegerTam("SELECT COUNT(*) FROM urun WHERE aktif = 1 AND fiyat_degisim_tarihi > ?", sonBaski.Length > 0 ? sonBaski : "0000-00-00");
            govde.Children.Add(Ui.Uyari(adet + " ürünün fiyatı masa üstü fiyat listesinin son baskısından sonra değişti"
                + (sonBaski.Length > 0 ? " (son baskı " + Tr.TarihSaatBicim(sonBaski) + ")" : string.Empty)
                + ". Fiyat Etiketi Yönetmeliği gereği listeyi yeniden yazdırın.", "uyari"));
            govde.Children.Add(Ui.Buton("Fiyat listesini yazdır", "ikincil", "yazdir", () => Gezgin.Sayfa("fiyat-listesi")));
        }

        // The threshold comes from fiyat_artis_esigi (default 5). Materials whose change is at or
        // above it are listed, largest first, at most five.
        decimal esik = app.SektorAyarOndalik("fiyat_artis_esigi", 5m);
        var artanlar = app.Db.Satirlar(
            "SELECT id, ad, fiyat_degisim_yuzde, son_alis_fiyati, birim FROM hammadde WHERE aktif = 1 AND fiyat_degisim_yuzde >= ?"
            + " ORDER BY fiyat_degisim_yuzde DESC LIMIT 5", esik);
        if (artanlar.Count > 0)
        {
            var satir = Zengin(K("Fiyatı artan hammaddeler: "));
            for (int i = 0; i < artanlar.Count; i++)
            {
                if (i > 0) satir.Inlines.Add(D(" · "));
                long hid = artanlar[i].Id;
                satir.Inlines.Add(Bag(artanlar[i].Metin("ad"), () => Gezgin.Ac("hammadde", hid)));
                satir.Inlines.Add(R(" +%" + Tr.SayiKisa(artanlar[i]["fiyat_degisim_yuzde"], 1), "kirmizi", false));
            }
            satir.FontSize = 12.5;
            govde.Children.Add(satir);
        }

        // Products with no recipe cost are excluded. The largest gap between ratio and target
        // comes first, up to six rows. The table is always added and shows its empty message when
        // nothing qualifies.
        var asan = app.Db.Satirlar(
            "SELECT id, ad, maliyet_orani, hedef_maliyet_orani, satis_fiyati, onerilen_fiyat FROM urun"
            + " WHERE aktif = 1 AND recete_maliyet > 0 AND maliyet_orani > hedef_maliyet_orani ORDER BY (maliyet_orani - hedef_maliyet_orani) DESC LIMIT 6");
        govde.Children.Add(Ui.Tablo(new[] { new TabloSutunu("Hedefi aşan ürün", false, "2*", 0, false), "Maliyet / hedef:sag", "Fiyat:sag", "Öneri:sag" },
            asan.Select(u => new object[]
            {
                u.Metin("ad"),
                RenkliMetin("%" + Tr.SayiKisa(u["maliyet_orani"], 1) + " / %" + Tr.SayiKisa(u["hedef_maliyet_orani"], 0), "kirmizi"),
                Tr.ParaBicim(u["satis_fiyati"]), Kalin(Tr.ParaBicim(u["onerilen_fiyat"])),
            }).ToList(),
            bosMesaj: "Tüm ürünler hedef maliyet oranının altında.", secim: i => Gezgin.Ac("urun", asan[i].Id)));

        // A kritik_stok of 0 means no threshold and is skipped. A material is listed when its
        // stock is at or below its threshold, alphabetically, at most eight.
        var kritik = app.Db.Satirlar(
            "SELECT id, ad, mevcut_stok, kritik_stok, birim FROM hammadde WHERE aktif = 1 AND kritik_stok > 0 AND mevcut_stok <= kritik_stok ORDER BY ad LIMIT 8");
        if (kritik.Count > 0)
        {
            var satir = Zengin(K("Kritik stok: "));
            for (int i = 0; i < kritik.Count; i++)
            {
                if (i > 0) satir.Inlines.Add(D(" · "));
                long hid = kritik[i].Id;
                satir.Inlines.Add(Bag(kritik[i].Metin("ad"), () => Gezgin.Ac("hammadde", hid)));
                satir.Inlines.Add(D(" " + Tr.SayiKisa(kritik[i]["mevcut_stok"], 2) + " " + kritik[i].Metin("birim")));
            }
            satir.FontSize = 12.5;
            govde.Children.Add(satir);
        }

        // The cost-page button is always the last element of the panel.
        govde.Children.Add(Ui.Buton("Maliyet ve fiyat önerisi", "hayalet", "hesap", () => Gezgin.Sayfa("maliyet")));
        return govde;
    }

    /// <summary>
    /// A clickable stage tile: large count above the stage name, coloured from the palette keys
    /// with the "Zemin" and "Metin" suffixes, with a 4-pixel top border. Marking the click handled
    /// keeps ancestors' MouseLeftButtonUp handlers from also reacting.
    /// </summary>
    static Border AkisKutusu(int sayi, string ad, string renk, Action tikla)
    {
        var kap = new Border { CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1, 4, 1, 1), Padding = new Thickness(12, 10, 12, 10) };
        kap.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        kap.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        var icerik = new TextBlock { Text = sayi.ToString(Inv), FontSize = 24, FontWeight = FontWeights.Bold };
        icerik.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var u = new TextBlock { Text = ad, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis };
        u.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        kap.Child = Ui.Dikey(0, icerik, u);
        kap.Cursor = Cursors.Hand;
        kap.MouseLeftButtonUp += (_, e) => { e.Handled = true; tikla(); };
        return kap;
    }

    /// <summary>İşlemi çalıştırır; doğrulama ya da uygulama hatasını bildirip false döner.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        // Returns true when islem completes. DogrulamaHatasi reports all its Hatalar values joined
        // with spaces, and Hata reports its Message. Both return false, and other exception types
        // propagate to the caller.
        try { islem(); return true; }
        catch (DogrulamaHatasi h) { app.Bildir("hata", string.Join(" ", h.Hatalar.Values)); }
        catch (Hata h) { app.Bildir("hata", h.Message); }
        return false;
    }

    // ============================ YAZI: TEK SATIR = TEK KOD YOLU ============================

    public static Run D(string metin) => new(metin);
    /// <summary>
    /// Semibold run used for labels such as "Gecikenler: ".
    /// </summary>
    public static Run K(string metin) => new(metin) { FontWeight = FontWeights.SemiBold };
    /// <summary>
    /// Run coloured through the palette key for renk; it is semibold unless kalin is false.
    /// </summary>
    public static Run R(string metin, string renk, bool kalin = true)
    {
        var r = new Run(metin) { FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal };
        r.SetResourceReference(TextElement.ForegroundProperty, RenkPaleti.Anahtar(renk));
        return r;
    }
    /// <summary>
    /// Run drawn with the shared "MutedBrush" resource.
    /// </summary>
    public static Run S(string metin)
    {
        var r = new Run(metin);
        r.SetResourceReference(TextElement.ForegroundProperty, "MutedBrush");
        return r;
    }

    /// <summary>
    /// Underline is removed and the accent brush applied, so links read as coloured text; each
    /// click runs tikla.
    /// </summary>
    public static Hyperlink Bag(string metin, Action tikla)
    {
        var h = new Hyperlink(new Run(metin)) { TextDecorations = null, Cursor = Cursors.Hand };
        h.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
        h.Click += (_, _) => tikla();
        return h;
    }

    /// <summary>
    /// Wrapping 13-pt text line whose inlines are added in argument order; callers keep appending
    /// to Inlines afterwards.
    /// </summary>
    public static TextBlock Zengin(params Inline[] parcalar)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap, LineHeight = 20, FontSize = 13 };
        t.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        foreach (var p in parcalar) t.Inlines.Add(p);
        return t;
    }

    public static TextBlock Kalin(string metin) => Ui.Yazi(metin, kalin: true);
    /// <summary>
    /// With a null renk, the colour set by Ui.Yazi is left unchanged.
    /// </summary>
    public static TextBlock RenkliMetin(string metin, string? renk, bool kalin = false)
    {
        var t = Ui.Yazi(metin, kalin: kalin);
        if (renk != null) t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk));
        return t;
    }
    /// <summary>
    /// The second, smaller line is added only when alt is not null, empty or whitespace.
    /// </summary>
    public static StackPanel IkiSatir(string ust, string? alt, bool kalin = false)
    {
        var s = new StackPanel();
        s.Children.Add(Ui.Yazi(ust, kalin: kalin));
        if (!string.IsNullOrWhiteSpace(alt)) s.Children.Add(Ui.Yazi(alt, true, 11.5, false, true));
        return s;
    }

    /// <summary>Bir seçim alanının renkli rozeti — panolardaki küçük durum şeridi.</summary>
    public static UIElement SecimRozeti(Uygulama app, string v, string alan, object? deger)
    {
        // An empty value shows a dash. The colour comes from the field's Renkler map for that code
        // and falls back to "gri" when the field, the map or the entry is missing.
        AlanTanim? a = app.Varlik(v).Alan(alan);
        string kod = Cevir.Metin(deger);
        if (kod.Length == 0) return Ui.Yazi("—", true, 13, false, true);
        string renk = a?.Renkler is { } r && r.TryGetValue(kod, out string? kodRengi) ? kodRengi : "gri";
        return Ui.Rozet(app.Goster(v, alan, deger), renk, notr: true);
    }

    /// <summary>Kanalı tüm listelerdeki gibi renkli rozet olarak gösterir.</summary>
    public static UIElement KanalRozeti(Kayit? kanal)
        => kanal is null ? Ui.Yazi("—", true, 13, false, true) : Ui.Rozet(kanal.Metin("ad"), kanal.Metin("renk") is { Length: > 0 } r ? r : "mavi", notr: true);

    /// <summary>Üst üste sıkışan buton dizisi yerine satıra sarılan buton çubuğu — dar pencerede düğmeler kendi arasında sarar.</summary>
    public static WrapPanel Dugmeler(params UIElement[] ogeler)
    {
        // Null entries are skipped, and every element goes through Ekle so wrapped rows keep their
        // spacing.
        var w = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (UIElement o in ogeler) if (o != null) Ekle(w, o);
        return w;
    }

    /// <summary>Öğeyi sağ ve alt boşluk bırakarak buton çubuğuna ekler.</summary>
    public static void Ekle(WrapPanel w, UIElement oge)
    {
        // The 8-pixel right and bottom margin separates buttons within a row and between wrapped
        // rows; elements that are not FrameworkElement are added with no margin.
        if (oge is FrameworkElement f) f.Margin = new Thickness(0, 0, 8, 8);
        w.Children.Add(oge);
    }

    /// <summary>
    /// Mutates and returns the same button so it can wrap a Ui.Buton call inline.
    /// </summary>
    public static Button Kucuk(Button b)
    {
        b.Padding = new Thickness(10, 4, 10, 4);
        b.MinHeight = 28;
        b.FontSize = 12.5;
        return b;
    }

    /// <summary>
    /// Segmented tab bar built from radio buttons, with the tab equal to secili checked initially.
    /// sec is called only when a tab whose kod differs from secili becomes checked.
    /// </summary>
    public static UIElement Sekmeler(IEnumerable<(string Kod, string Baslik)> sekmeler, string secili, Action<string> sec)
    {
        var kap = new Border { CornerRadius = new CornerRadius(9), Padding = new Thickness(3), BorderThickness = new Thickness(1), HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        kap.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
        kap.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        var wrap = new WrapPanel();
        // A fresh Guid makes the GroupName unique per bar, so two tab bars on one window never
        // uncheck each other.
        string grup = "Sekme" + Guid.NewGuid().ToString("N");
        foreach (var (kod, baslik) in sekmeler)
        {
            var s = new RadioButton { Content = baslik, GroupName = grup, IsChecked = kod == secili };
            s.SetResourceReference(FrameworkElement.StyleProperty, "SegmentToggle");
            s.Checked += (_, _) => { if (kod != secili) sec(kod); };
            wrap.Children.Add(s);
        }
        kap.Child = wrap;
        return kap;
    }

    /// <summary>Başlığına tıklanınca açılıp kapanan bölüm; içerik ilk açılışta kurulur. Açıkken `acik` etiketi taşır ve otomatik yenileme atlanır.</summary>
    public static Border Acilir(string baslik, Func<UIElement> icerik, bool acik = false)
    {
        // The collapsible card is built once. icerik runs lazily on first open and the built
        // content is reused, and while open the card's Tag is "acik", which pauses OtomatikYenile.
        var kap = new Border { CornerRadius = new CornerRadius(9), BorderThickness = new Thickness(1), Padding = new Thickness(0) };
        kap.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        kap.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        // The body starts collapsed and stays empty until it is opened for the first time.
        Border govde = new() { Padding = new Thickness(14, 4, 14, 14), Visibility = Visibility.Collapsed };
        Simge simge = new() { Ad = "ileri", Boyut = 13 };
        simge.Margin = new Thickness(0, 0, 8, 0); simge.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        simge.SetResourceReference(Simge.RenkProperty, "MutedBrush");
        var b = new TextBlock { Text = baslik, FontWeight = FontWeights.SemiBold, FontSize = 13, VerticalAlignment = System.Windows.VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        b.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        // A transparent background makes the whole header strip hit-testable, not only the icon
        // and text.
        Border basCizgi = new() { Padding = new Thickness(14, 10, 14, 10), Cursor = Cursors.Hand, Background = Brushes.Transparent };
        basCizgi.Child = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Children = { simge, b } };
        void AcKapat(bool ac)
        {
            // icerik is called only when opening and no child exists yet, so closing and reopening
            // keeps the same content.
            if (ac && govde.Child == null) govde.Child = icerik();
            govde.Visibility = ac ? Visibility.Visible : Visibility.Collapsed;
            // The icon switches between "asagi" and "ileri". Tag is cleared on close so
            // AcikBolumVar stops finding this card.
            simge.Ad = ac ? "asagi" : "ileri"; kap.Tag = ac ? "acik" : null;
        }
        // Toggles based on current visibility; Handled stops the click from reaching an enclosing
        // Acilir or tile.
        basCizgi.MouseLeftButtonUp += (_, e) => { e.Handled = true; AcKapat(govde.Visibility == Visibility.Collapsed); };
        kap.Child = new StackPanel { Children = { basCizgi, govde } };
        // With acik = true, content is built immediately and the card is created already open.
        if (acik) AcKapat(true);
        return kap;
    }

    // ============================ OTOMATİK YENİLEME ============================

    /// <summary>Öğe, görsel ya da mantıksal ağaçta kökün altında mı.</summary>
    static bool AltindaMi(DependencyObject kok, DependencyObject oge)
    {
        // Walks up from oge, using the visual parent for Visual and Visual3D and the logical
        // parent otherwise, such as for a Hyperlink. It returns true when kok is reached,
        // including when oge is kok itself.
        for (DependencyObject? a = oge; a != null; a = a is Visual || a is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(a) : LogicalTreeHelper.GetParent(a))
            if (a == kok) return true;
        return false;
    }

    /// <summary>Ağaçta `acik` etiketli bir açılır bölüm var mı.</summary>
    static bool AcikBolumVar(DependencyObject d)
    {
        // Depth-first search over visual children only, stopping at the first Border tagged
        // "acik".
        if (d is Border b && b.Tag is string s && s == "acik") return true;
        int say = d is Visual ? VisualTreeHelper.GetChildrenCount(d) : 0;
        for (int i = 0; i < say; i++) if (AcikBolumVar(VisualTreeHelper.GetChild(d, i))) return true;
        return false;
    }

    public static Border DonemCubugu(string bas, string bit, Action<string, string> uygula, params UIElement[] ekler)
    {
        // Both pickers start from bas and bit and are 150 pixels wide.
        var b1 = Ui.Tarih(null, Cevir.Tarih(bas));
        var b2 = Ui.Tarih(null, Cevir.Tarih(bit));
        b1.Width = 150; b2.Width = 150;
        Button f = Ui.Buton("Uygula", "ikincil", "filtre", () =>
        {
            // A cleared picker falls back to the original bas or bit, so uygula always receives
            // two dates.
            string ilk = (b1.Deger?.ToString("yyyy-MM-dd", Inv) ?? bas), son = b2.Deger?.ToString("yyyy-MM-dd", Inv) ?? bit;
            // The yyyy-MM-dd form lets ordinal comparison follow date order, so a reversed range
            // is swapped before uygula runs.
            if (string.CompareOrdinal(son, ilk) < 0) (ilk, son) = (son, ilk);
            uygula(ilk, son);
        });
        var satir = new WrapPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        // The fixed label, pickers and button come first, followed by the extra elements; null
        // extras are skipped.
        foreach (UIElement o in new UIElement[] { Ui.Yazi("Dönem", true, 13), b1, Ui.Yazi("–", true, 13), b2, f }.Concat(ekler))
        {
            if (o == null) continue;
            if (o is FrameworkElement fe) { fe.Margin = new Thickness(0, 0, 10, 0); fe.VerticalAlignment = System.Windows.VerticalAlignment.Center; }
            satir.Children.Add(o);
        }
        var kart = new Border { Padding = new Thickness(16, 12, 16, 12), Child = satir };
        kart.SetResourceReference(FrameworkElement.StyleProperty, "Card");
        return kart;
    }

    /// <summary>Sayfayı verilen sürede (en az 5 sn) yeniler; kullanıcı bir alanı değiştirdiyse, bir giriş alanındaysa ya da açık bir bölüm varsa atlar.</summary>
    public static void OtomatikYenile(FrameworkElement kok, int saniye, SayfaBaglami b)
    {
        // No auto-refresh is set up when KayitIslemleri.Sessiz is true.
        if (KayitIslemleri.Sessiz) return;
        DispatcherTimer? zamanlayici = null;
        // yuklenme stays MaxValue until Loaded, so events before load never count as edits. kirli
        // is never reset here, so after the first user change every later tick returns early.
        DateTime yuklenme = DateTime.MaxValue; bool kirli = false;
        // Root-level routed handlers see change events bubbling from any descendant. Changes
        // within the first second after Loaded are ignored, so controls filling their initial
        // values do not mark the page dirty.
        kok.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, __) => { if (kok.IsLoaded && (DateTime.Now - yuklenme).TotalSeconds > 1) kirli = true; }));
        kok.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler((_, _) => { if (kok.IsLoaded && (DateTime.Now - yuklenme).TotalSeconds > 1) kirli = true; }));
        kok.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler((_, _) => { if (kok.IsLoaded && (DateTime.Now - yuklenme).TotalSeconds > 1) kirli = true; }));
        kok.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((_, _) => { if (kok.IsLoaded && (DateTime.Now - yuklenme).TotalSeconds > 1) kirli = true; }));
        kok.AddHandler(DatePicker.SelectedDateChangedEvent, new EventHandler<SelectionChangedEventArgs>((_, _) => { if (kok.IsLoaded && (DateTime.Now - yuklenme).TotalSeconds > 1) kirli = true; }));
        // Loaded can fire again when the root is re-attached, so yuklenme is refreshed and any
        // previous timer is stopped before a new one starts.
        kok.Loaded += (_, _) =>
        {
            yuklenme = DateTime.Now;
            zamanlayici?.Stop();
            // The interval is at least five seconds; for example, saniye = 2 gives 5 and saniye =
            // 30 gives 30.
            var z = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(5, saniye)) };
            z.Tick += (_, _) =>
            {
                if (!kok.IsVisible || kirli) return;
                // odak bu sayfadaki bir giriş alanındaysa yenileme atlanır
                DependencyObject? oge = Keyboard.FocusedElement as DependencyObject;
                // Focus in a text, password, combo, check or date control under the root skips the
                // tick, so typing is not interrupted.
                if (oge is (TextBox or PasswordBox or ComboBox or ComboBoxItem or CheckBox or DatePicker) && AltindaMi(kok, oge)) return;
                // A focused ComboBoxItem skips the tick even when AltindaMi does not place it
                // under the root.
                if (Keyboard.FocusedElement is ComboBoxItem) return;
                if (AcikBolumVar(kok)) return;
                // The timer is stopped before Yenile, so this timer fires at most one refresh; a
                // new timer starts only on a later Loaded.
                z.Stop();
                b.Yenile();
            };
            zamanlayici = z;
            z.Start();
        };
        // Unloading stops the timer so a detached page does not keep refreshing.
        kok.Unloaded += (_, _) => zamanlayici?.Stop();
    }

    public static long Tam(SayfaBaglami b, string ad)
    {
        // A missing or blank parameter becomes empty and yields 0; text that Cevir.SayisalMi
        // rejects also yields 0.
        string d = (b.Al(ad) ?? string.Empty).Trim();
        return Cevir.SayisalMi(d) ? Cevir.Tam(d) : 0;
    }

    /// <summary>Sayfa parametrelerini verilen boş ve sıfır olmayan ad/değer çiftleriyle değiştirip sayfayı yeniler.</summary>
    public static void Git(SayfaBaglami b, params (string, object?)[] parametreler)
    {
        // All existing parameters are dropped first, so any not passed here are lost. Null, empty
        // and "0" values are omitted: ("musteri", 0) and ("tur", "hesap") leave only tur=hesap.
        b.Parametreler.Clear();
        foreach (var (ad, d) in parametreler)
        {
            string s = d == null ? string.Empty : Cevir.Metin(d);
            if (s.Length > 0 && s != "0") b.Parametreler[ad] = s;
        }
        b.Yenile();
    }

    /// <summary>
    /// Dictionary keys become the selection codes and values become the labels.
    /// </summary>
    public static IEnumerable<SecimOgesi> Ogeler(IEnumerable<KeyValuePair<string, string>> sozluk) => sozluk.Select(kv => new SecimOgesi(kv.Key, kv.Value));
    /// <summary>
    /// Record ids are written with the invariant culture as codes, and the label comes from ad.
    /// </summary>
    public static List<SecimOgesi> Ogeler(IEnumerable<Kayit> kayitlar, Func<Kayit, string> ad) => kayitlar.Select(k => new SecimOgesi(k.Id.ToString(Inv), ad(k))).ToList();

    /// <summary>
    /// A hint text with wrapping turned on, so long notes break onto more lines.
    /// </summary>
    public static TextBlock Not(string metin)
    {
        var u = Ui.Ipucu(metin);
        u.TextWrapping = TextWrapping.Wrap;
        return u;
    }
}
