/*
 * Builds six report pages: product sales with a menu-engineering matrix, comps and cancellations,
 * courier performance, stock consumption, monthly profit and loss, and customer analysis. Each
 * public method reads its period or month count from the SayfaBaglami, pulls rows from app.Db or
 * Mp helpers, turns them into formatted table cells and sometimes plain export rows, and returns a
 * vertical layout or a SayfaIcerigi carrying a CSV action. Date periods are widened to full-day
 * timestamps before they are compared with order or movement times. The period bar and the month
 * selector react to a change by navigating to the same report key with new parameters, so every
 * change rebuilds the page through the same method. Row clicks map a table index back to the
 * source list, so each view list is built in the same order as the list it indexes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CY.Arayuz;
using CY.Veri;
using static CY.Arayuz.Ui;

namespace MasaPaket;

public static class MpRaporlar
{
    /// <summary>
    /// Integer counts and date keys are formatted with the invariant culture, so the text does not
    /// depend on the machine's regional settings.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// The period bar's callback navigates with "k" set to anahtar and the new bounds. Each report
    /// passes its own key, so picking a range reopens the same report for that range.
    /// </summary>
    static Border Donem(SayfaBaglami b, string anahtar, string bas, string bit) =>
        MpArayuz.DonemCubugu(bas, bit, (s1, s2) => MpArayuz.Git(b, ("k", anahtar), ("bas", s1), ("bit", s2)));

    /// <summary>
    /// The headers and rows are built by the caller before the page is shown. A click exports
    /// exactly those values through DisaAktar.Tablo and does not query again.
    /// </summary>
    static Button CsvDugmesi(Uygulama app, string dosyaAdi, string sayfaAdi, List<string> basliklar, List<IReadOnlyList<object?>> satirlar) =>
        Buton("Excel / CSV indir", "hayalet", "indir", () => DisaAktar.Tablo(app, dosyaAdi, sayfaAdi, basliklar, satirlar));

    /// <summary>
    /// Joins several inline runs into one wrapping cell, for example a bold quantity followed by a
    /// small " +3 ikram" suffix. The foreground uses a resource reference, so it follows theme
    /// brush changes.
    /// </summary>
    static TextBlock Parca(params Inline[] parcalar)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.8, TextTrimming = TextTrimming.CharacterEllipsis };
        t.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        foreach (var p in parcalar) t.Inlines.Add(p);
        return t;
    }

    /// <summary>
    /// Looks up the label, colour and explanatory note for sinif in Mp.Siniflar, and a key missing
    /// there throws. A null sayiMetni leaves only the badge in the header. The 4-unit bottom border
    /// gives the card a coloured base.
    /// </summary>
    internal static Border Ceyrek(string sinif, string? sayiMetni, IEnumerable<string> adlar)
    {
        var (etiket, renk, not) = Mp.Siniflar[sinif];
        var kart = new Border
        {
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1, 1, 1, 4),
            Padding = new Thickness(14, 12, 14, 12),
        };
        // Background and border brushes come from palette keys derived from the class colour, with
        // "Zemin" selecting the pale background variant.
        kart.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        kart.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        var baslik = Yatay(8, Rozet(etiket, renk));
        if (sayiMetni is not null)
        {
            var sayi = Yazi(sayiMetni, true, 12);
            sayi.VerticalAlignment = VerticalAlignment.Center;
            baslik.Children.Add(sayi);
        }
        // An empty name sequence gives an empty string, and a dash is shown in its place.
        var liste = string.Join(", ", adlar);
        kart.Child = Dikey(6, baslik,
            MpArayuz.Not(not),
            Yazi(liste.Length > 0 ? liste : "—", false, 12.5, kaydir: true));
        return kart;
    }

    /// <summary>
    /// Builds one product list into three shapes from the result of Mp.UrunSatis: plain rows for
    /// CSV, formatted cells for the screen, and names grouped by class for the quadrant cards. The
    /// thresholds shown in the matrix note also come from that result.
    /// </summary>
    public static object UrunSatis(Uygulama app, SayfaBaglami b)
    {
        // Mp.Donem turns the optional "bas" and "bit" parameters and the given day offset into the
        // period used for the query, the period bar and the export file name.
        var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"), Mp.GunEkle(-29));
        var sonuc = Mp.UrunSatis(app, bas, bit);

        var basliklar = new List<string>
        {
            "Ürün", "Adet", "İkram adet", "Ciro (KDV dahil)", "Net (KDV hariç)", "Maliyet",
            "Katkı payı", "Birim katkı", "Maliyet oranı %", "Sınıf",
        };
        // Export rows keep comp quantity and net sales as separate columns and use short number
        // formatting with no currency. The screen table instead shows comps inside the quantity
        // cell and adds a share column.
        var satirlar = sonuc.Liste.Select(l => (IReadOnlyList<object?>)new object?[]
        {
            l.Ad, Tr.SayiKisa(l.Adet), Tr.SayiKisa(l.IkramAdet), Tr.SayiKisa(l.Ciro), Tr.SayiKisa(l.Net),
            Tr.SayiKisa(l.Maliyet), Tr.SayiKisa(l.Katki), Tr.SayiKisa(l.BirimKatki),
            Tr.SayiKisa(l.MaliyetOrani, 1), Mp.Siniflar[l.Sinif].Etiket,
        }).ToList();

        var satirView = new List<object?[]>();
        decimal tAdet = 0, tCiro = 0, tNet = 0, tMaliyet = 0, tKatki = 0;
        // Every key of Mp.Siniflar gets an empty list up front, so all quadrants render even when
        // a class has no products. A product whose Sinif is not one of these keys makes the
        // indexing below throw.
        var siniflar = Mp.Siniflar.Keys.ToDictionary(k => k, _ => new List<string>(), StringComparer.Ordinal);
        foreach (var l in sonuc.Liste)
        {
            var (etiket, renk, _) = Mp.Siniflar[l.Sinif];
            siniflar[l.Sinif].Add(l.Ad);
            // These totals feed only the footer row. tNet is used solely as the denominator of the
            // overall cost ratio.
            tAdet += l.Adet; tCiro += l.Ciro; tNet += l.Net; tMaliyet += l.Maliyet; tKatki += l.Katki;
            // Pay is a fraction and is multiplied by 100 for display, so 0.125 appears as 12.5
            // with one decimal. The quantity cell gains an "+N ikram" suffix only when comps
            // exist.
            satirView.Add(new object?[]
            {
                MpArayuz.Kalin(l.Ad),
                l.IkramAdet > 0
                    ? Parca(MpArayuz.D(Tr.SayiKisa(l.Adet)), MpArayuz.S(" +" + Tr.SayiKisa(l.IkramAdet) + " ikram"))
                    : Tr.SayiKisa(l.Adet),
                "%" + Tr.SayiKisa(l.Pay * 100, 1),
                Tr.ParaBicim(l.Ciro),
                Tr.ParaBicim(l.Maliyet),
                Tr.ParaBicim(l.Katki),
                Tr.ParaBicim(l.BirimKatki),
                "%" + Tr.SayiKisa(l.MaliyetOrani, 1),
                Rozet(etiket, renk),
            });
        }

        // Dört çeyrek özeti
        var ceyrekler = Mp.Siniflar.Keys.Select(k => Ceyrek(k,
            siniflar[k].Count + " ürün",
            siniflar[k].Take(12))).ToList();
        // Quadrants sit in a two-column grid. PopEsik is also a fraction and is scaled by 100 in
        // the note, while KatkiEsik is a money amount.
        var ceyrekKart = Kart(Dikey(14,
            Izgara(ceyrekler, 2, 14, 300),
            MpArayuz.Not("Popülerlik eşiği: satış payı ≥ %" + Tr.SayiKisa(sonuc.PopEsik * 100, 1)
                + " (ortalama payın %70'i). Kârlılık eşiği: ağırlıklı ortalama birim katkı "
                + Tr.ParaBicim(sonuc.KatkiEsik)
                + ". Katkı payı = KDV hariç satış − reçete maliyeti.")),
            "Menü mühendisliği matrisi");

        // The footer row exists only when there are rows. Its cells follow the screen columns:
        // share, unit contribution and class stay null because their sums mean nothing. The
        // overall cost ratio is total cost over total net, so 300 over 1000 gives 30.0, and it is
        // skipped when net is zero to avoid dividing by zero.
        object?[]? toplamSatir = satirView.Count == 0 ? null : new object?[]
        {
            "Toplam", Tr.SayiKisa(tAdet), null, Tr.ParaBicim(tCiro), Tr.ParaBicim(tMaliyet),
            Tr.ParaBicim(tKatki), null, tNet > 0 ? "%" + Tr.SayiKisa(tMaliyet / tNet * 100, 1) : null, null,
        };
        // The click lambda captures this list. Index i matches because satirView was filled in the
        // same order from the same list.
        var liste = sonuc.Liste;
        // Strings with a ":sag" suffix convert implicitly to TabloSutunu columns and sit alongside
        // the explicitly constructed ones.
        var tablo = Tablo(new TabloSutunu[]
            {
                new TabloSutunu("Ürün", oran: "2*"),
                "Adet:sag", "Pay:sag", "Ciro:sag", "Maliyet:sag", "Katkı payı:sag", "Birim katkı:sag", "Maliyet oranı:sag",
                new TabloSutunu("Sınıf", oran: "Auto"),
            },
            satirView, toplamSatir, i => Gezgin.Ac("urun", liste[i].UrunId),
            "Seçilen dönemde kapanmış satış yok.");

        // The export file name carries both period bounds. The CSV button is attached as a page
        // action, not placed in the content.
        return new SayfaIcerigi(Dikey(16,
            Donem(b, "urun-satis", bas, bit),
            ceyrekKart,
            Kart(tablo, "Ürün bazında satış")))
        { Aksiyonlar = { CsvDugmesi(app, "urun-satis-" + bas + "-" + bit, "Ürün satışı", basliklar, satirlar) } };
    }

    /// <summary>
    /// Six queries over the same order-time window, based on adisyon.siparis_zamani and not the
    /// closing time. They feed the summary cards, four grouped tables and a detail list of items
    /// cancelled after being sent to the kitchen.
    /// </summary>
    public static object IkramIptal(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"), Tr.AyBasi());
        // Appending day start and day end makes both bounds inclusive, so an order late on the
        // last day still matches "<= bit2".
        var bas2 = bas + " 00:00:00"; var bit2 = bit + " 23:59:59";
        var db = app.Db;

        // Only items that are comps or cancellations are grouped by approver. The comp count
        // excludes items that are also cancelled, and results are ordered by comp amount.
        var onaylayanlar = db.Satirlar("""
            SELECT k.onaylayan_id, COALESCE(SUM(k.ikram_tutar),0) AS ikram,
                SUM(CASE WHEN k.ikram = 1 AND k.iptal = 0 THEN 1 ELSE 0 END) AS ikram_adet,
                COALESCE(SUM(k.iptal_tutar),0) AS iptal,
                SUM(CASE WHEN k.iptal = 1 THEN 1 ELSE 0 END) AS iptal_adet
            FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id
            WHERE a.siparis_zamani >= ? AND a.siparis_zamani <= ? AND (k.ikram = 1 OR k.iptal = 1)
            GROUP BY k.onaylayan_id ORDER BY ikram DESC
            """, bas2, bit2);
        // Kaçak takibi: mutfağa gönderildikten sonra iptal edilen kalemler,
        // kalemi ekleyen kullanıcıya göre.
        var olusturan = db.Satirlar("""
            SELECT k.olusturan_id,
                SUM(CASE WHEN k.iptal = 1 AND k.mutfak_durumu IS NOT NULL THEN 1 ELSE 0 END) AS gonderim_sonrasi,
                COALESCE(SUM(CASE WHEN k.iptal = 1 AND k.mutfak_durumu IS NOT NULL THEN k.iptal_tutar ELSE 0 END),0) AS gs_tutar,
                COALESCE(SUM(k.ikram_tutar),0) AS ikram, COUNT(*) AS satir
            FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id
            WHERE a.siparis_zamani >= ? AND a.siparis_zamani <= ?
            GROUP BY k.olusturan_id ORDER BY gonderim_sonrasi DESC
            """, bas2, bit2);
        // A null reason forms its own group, which is later labelled "Belirtilmedi".
        var nedenler = db.Satirlar("""
            SELECT k.iptal_nedeni, COUNT(*) AS n, COALESCE(SUM(k.iptal_tutar),0) AS t
            FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id
            WHERE k.iptal = 1 AND a.siparis_zamani >= ? AND a.siparis_zamani <= ?
            GROUP BY k.iptal_nedeni ORDER BY t DESC
            """, bas2, bit2);
        // Only discounts on closed checks are counted, grouped by the waiter of the check.
        var indirim = db.Satirlar("""
            SELECT garson_id, COUNT(*) AS n, COALESCE(SUM(indirim_tutari),0) AS t
            FROM adisyon WHERE indirim_tutari > 0 AND durum = 'kapandi'
              AND siparis_zamani >= ? AND siparis_zamani <= ? GROUP BY garson_id ORDER BY t DESC
            """, bas2, bit2);
        // Whole cancelled checks are counted with their subtotal. The "?? new()" supplies an empty
        // row when the query returns none.
        var iptalEdilen = db.Satir("""
            SELECT COUNT(*) AS n, COALESCE(SUM(ara_toplam),0) AS t FROM adisyon
            WHERE durum = 'iptal' AND siparis_zamani >= ? AND siparis_zamani <= ?
            """, bas2, bit2) ?? new();
        // The check's id is aliased to aid because k.* already brings the item's own id. Only the
        // 40 most recent matching items are listed.
        var detay = db.Satirlar("""
            SELECT k.*, a.no, a.id AS aid, a.siparis_zamani
            FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id
            WHERE k.iptal = 1 AND k.mutfak_durumu IS NOT NULL
              AND a.siparis_zamani >= ? AND a.siparis_zamani <= ?
            ORDER BY a.siparis_zamani DESC LIMIT 40
            """, bas2, bit2);

        // An approver id of 0 is shown as the session's manager or cashier, not as a looked-up
        // person.
        object OnaylayanAdi(long id) => id == 0 ? (object)Yazi("Oturumdaki yönetici / kasiyer", true, 12.8) : app.GorunumAdi("personel", id);
        // The item's creator is resolved as a user account through KullaniciAdi, not as a
        // personnel record. An id of 0 or a blank name shows a dash.
        string EkleyenAdi(long id)
        {
            var ad = id != 0 ? app.KullaniciAdi(id) : string.Empty;
            return string.IsNullOrWhiteSpace(ad) ? "—" : ad;
        }

        // Card totals are summed from the approver groups. Every comp or cancelled item falls into
        // exactly one group, so the totals cover the whole window.
        decimal tIkram = 0, tIptal = 0;
        var onaylayanSatirlari = new List<object?[]>();
        foreach (var r in onaylayanlar)
        {
            tIkram += r.Ondalik("ikram"); tIptal += r.Ondalik("iptal");
            onaylayanSatirlari.Add(new object?[] { OnaylayanAdi(r.Tam("onaylayan_id")), r.Tam("ikram_adet").ToString(Inv), Tr.ParaBicim(r["ikram"]), r.Tam("iptal_adet").ToString(Inv), Tr.ParaBicim(r["iptal"]) });
        }
        // The post-send cancellation count turns red whenever it is above zero.
        var ekleyenSatirlari = olusturan.Select(r => new object?[]
        {
            EkleyenAdi(r.Tam("olusturan_id")),
            r.Tam("satir").ToString(Inv),
            MpArayuz.RenkliMetin(r.Tam("gonderim_sonrasi").ToString(Inv), r.Tam("gonderim_sonrasi") > 0 ? "kirmizi" : null, true),
            Tr.ParaBicim(r["gs_tutar"]), Tr.ParaBicim(r["ikram"]),
        }).ToList();
        var nedenSatirlari = nedenler.Select(r => new object?[]
        {
            Mp.Etiketi(Mp.IptalNedenleri, r.MetinVeyaNull("iptal_nedeni"), "Belirtilmedi"),
            r.Tam("n").ToString(Inv), Tr.ParaBicim(r["t"]),
        }).ToList();
        var indirimSatirlari = indirim.Select(r => new object?[]
        {
            r.Tam("garson_id") != 0 ? app.GorunumAdi("personel", r.Tam("garson_id")) : "—",
            r.Tam("n").ToString(Inv), Tr.ParaBicim(r["t"]),
        }).ToList();
        // Each detail row shows the product name with its quantity to four decimals, the cancelled
        // amount, the reason label, and the approver and creator resolved as above.
        var detaySatirlari = detay.Select(r => new object?[]
        {
            Tr.TarihSaatBicim(r["siparis_zamani"]), MpArayuz.Kalin(r.Metin("no")),
            app.GorunumAdi("urun", r.Tam("urun_id")) + " × " + Tr.SayiKisa(r["miktar"], 4),
            Tr.ParaBicim(r["iptal_tutar"]), Mp.Etiketi(Mp.IptalNedenleri, r.MetinVeyaNull("iptal_nedeni"), "—"),
            OnaylayanAdi(r.Tam("onaylayan_id")), EkleyenAdi(r.Tam("olusturan_id")),
        }).ToList();

        // The discount card total is the sum of the per-waiter amounts, because the discount query
        // has no overall row.
        var ozet = Izgara(new UIElement[]
        {
            Istatistik("İkram", Tr.ParaBicim(tIkram), "kalp", "pembe"),
            Istatistik("Kalem iptali", Tr.ParaBicim(tIptal), "kapat", "kirmizi"),
            Istatistik("İptal edilen adisyon", iptalEdilen.Tam("n").ToString(Inv), "sil", "gri", Tr.ParaBicim(iptalEdilen["t"])),
            Istatistik("İndirim", Tr.ParaBicim(indirim.Sum(r => r.Ondalik("t"))), "yuzde", "turuncu"),
        }, 4, 16, 190);
        // Four summary tables in a two-column grid. None of them has a row click.
        var ikiKolon = Izgara(new UIElement[]
        {
            Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Onaylayan", oran: "2*"), "İkram:sag", "İkram tutarı:sag", "İptal:sag", "İptal tutarı:sag" },
                onaylayanSatirlari, bosMesaj: "İkram / iptal yok."), "Onaylayana göre"),
            Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Kalemi ekleyen", oran: "2*"), "Satır:sag", "Gönderim sonrası iptal:sag",
                "Tutar:sag", "İkram:sag" }, ekleyenSatirlari, bosMesaj: "Kayıt yok."), "Ekleyen kullanıcıya göre (kaçak takibi)"),
            Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Neden", oran: "2*"), "Adet:sag", "Tutar:sag" }, nedenSatirlari, bosMesaj: "İptal yok."), "İptal nedenleri"),
            Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Garson", oran: "2*"), "Adisyon:sag", "İndirim:sag" }, indirimSatirlari, bosMesaj: "İndirim yok."), "İndirimler"),
        }, 2, 16, 420);
        // A click opens the check through aid, taken from detay at the same index as the row.
        var tablo = Tablo(new TabloSutunu[]
            {
                new TabloSutunu("Zaman", oran: "Auto"), new TabloSutunu("Adisyon", oran: "Auto"),
                new TabloSutunu("Ürün", oran: "2*"), "Tutar:sag", new TabloSutunu("Neden"), new TabloSutunu("Onaylayan"),
                new TabloSutunu("Ekleyen"),
            },
            detaySatirlari, null, i => Gezgin.Ac("adisyon", detay[i].Tam("aid")),
            "Mutfağa gönderildikten sonra iptal edilen kalem yok.");

        return Dikey(16,
            Donem(b, "ikram-iptal", bas, bit),
            ozet,
            ikiKolon,
            Kart(tablo, "Mutfağa gönderildikten sonra yapılan iptaller (fire olarak stoktan düşer)"));
    }

    /// <summary>
    /// Per-courier accumulators. Sure is total minutes over SureN timed deliveries, Gec sums the
    /// gecikti column, Odenmemis holds fees with no linked expense record, and Kapida is the
    /// payment collected at the door.
    /// </summary>
    sealed class KuryeVerisi
    {
        public long Adet, Sure, SureN, Gec;
        public decimal Km, Hakedis, Odenmemis, Kapida;
    }

    /// <summary>
    /// Aggregates delivered or closed courier orders in the period, then adds door collections.
    /// Each courier becomes one row that links to their earnings page for the same period.
    /// </summary>
    public static object KuryePerformans(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"), Tr.AyBasi());
        var bas2 = bas + " 00:00:00"; var bit2 = bit + " 23:59:59";

        // Insertion order is kept, so the rows and the kuryeler list used by the click handler
        // stay aligned.
        var v = new OrderedDictionary<long, KuryeVerisi>();
        // Only orders with a courier and status delivered or closed are read. The LEFT JOIN keeps
        // orders without a region, which contribute no stored distance.
        foreach (var a in app.Db.Satirlar("SELECT a.*, b.mesafe_km FROM adisyon a LEFT JOIN bolge b ON b.id = a.bolge_id WHERE a.kurye_id IS NOT NULL AND a.durum IN ('teslim_edildi','kapandi') AND a.siparis_zamani >= ? AND a.siparis_zamani <= ?", bas2, bit2))
        {
            var kid = a.Tam("kurye_id");
            if (!v.TryGetValue(kid, out var d)) { d = new(); v[kid] = d; }
            d.Adet++;
            d.Km += a.Ondalik("mesafe_km");
            // Delivery minutes are used only when a delivery time exists and DkFarki returns a
            // value. Untimed orders therefore leave the average's divisor unchanged.
            var sure = a.Bos("teslim_zamani") ? null : Mp.DkFarki(a["siparis_zamani"], a["teslim_zamani"]);
            if (sure is not null) { d.Sure += sure.Value; d.SureN++; }
            d.Gec += a.Tam("gecikti");
            d.Hakedis += a.Ondalik("kurye_ucreti");
            // A fee counts as unpaid while the order has no hakedis_gider_id.
            if (a.Bos("hakedis_gider_id")) d.Odenmemis += a.Ondalik("kurye_ucreti");
        }
        // Door collections count cash, card and meal-card payments on orders marked as paid at the
        // door. A courier missing from v, with no qualifying delivery in the period, is skipped.
        foreach (var r in app.Db.Satirlar("SELECT a.kurye_id, COALESCE(SUM(o.tutar),0) AS t FROM odeme o JOIN adisyon a ON a.id = o.adisyon_id WHERE a.kurye_id IS NOT NULL AND o.yontem IN ('nakit','kredi_karti','yemek_karti') AND a.paket_odeme_sekli IN ('kapida_nakit','kapida_kart') AND a.siparis_zamani >= ? AND a.siparis_zamani <= ? GROUP BY a.kurye_id", bas2, bit2))
            if (v.TryGetValue(r.Tam("kurye_id"), out var d)) d.Kapida = r.Ondalik("t");
        var kuryeler = v.Keys.ToList();

        var satirlar = v.Select(kv =>
        {
            var d = kv.Value;
            // Late ratio example: 3 late out of 20 gives 0.15, which is not red because the test
            // is strictly greater than 0.15. 4 out of 20 gives 0.2, which turns red.
            var gecOran = d.Adet > 0 ? (decimal)d.Gec / d.Adet : 0;
            return new object?[]
            {
                MpArayuz.Kalin(app.GorunumAdi("personel", kv.Key)),
                d.Adet.ToString(Inv),
                Tr.SayiKisa(d.Km, 1) + " km",
                d.SureN > 0 ? Mp.DkBicim((long)Math.Round((decimal)d.Sure / d.SureN, MidpointRounding.AwayFromZero)) : "—",
                MpArayuz.RenkliMetin("%" + Tr.SayiKisa(gecOran * 100, 1), d.Adet > 0 && gecOran > 0.15m ? "kirmizi" : null),
                Tr.ParaBicim(d.Kapida),
                Tr.ParaBicim(d.Hakedis),
                MpArayuz.Kalin(Tr.ParaBicim(d.Odenmemis)),
            };
        }).ToList();
        // The average is rounded away from zero, so 62 minutes over 4 orders (15.5) shows 16. A
        // click opens the earnings page with the courier id and the same bounds.
        var tablo = Tablo(new TabloSutunu[]
            {
                new TabloSutunu("Kurye", oran: "2*"),
                "Paket:sag", "Toplam mesafe:sag", "Ort. teslim:sag", "Geciken:sag", "Kapıda tahsilat:sag", "Hakediş:sag", "Ödenmemiş:sag",
            },
            satirlar, null, i => Gezgin.Sayfa("kurye-hakedis", new { kurye = kuryeler[i], bas, bit }),
            "Bu dönemde kuryeyle teslim edilen paket yok.", false);
        return Dikey(16,
            Donem(b, "kurye-performans", bas, bit),
            Kart(tablo, "Kurye bazında"),
            MpArayuz.Not("Teslim süresi sipariş zamanından teslime kadardır; bölgenin tahmini süresini aşan paket gecikmiş sayılır. Kuryeyi platformun sağladığı siparişlerde hakediş oluşmaz."));
    }

    // ------------------------------------------------------------------ stok tüketim

    public static object StokTuketim(Uygulama app, SayfaBaglami b)
    {
        // Builds a theoretical stock ledger per active raw material: opening balance, signed
        // movements by type in the period, closing balance, and waste cost.
        var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"), Tr.AyBasi());
        var bas2 = bas + " 00:00:00"; var bit2 = bit + " 23:59:59";
        // Quantities are shown with three decimals.
        string F(decimal u) => Tr.SayiKisa(u, 3);

        // The opening balance is the sum of all signed movement quantities before the period
        // start. Outflows are stored negative, which is why the display negates them.
        var oncesi = new Dictionary<long, decimal>();
        foreach (var r in app.Db.Satirlar("SELECT hammadde_id, COALESCE(SUM(miktar),0) AS m FROM stok_hareket WHERE tarih < ? GROUP BY hammadde_id", bas2))
            oncesi[r.Tam("hammadde_id")] = r.Ondalik("m");
        // Quantity and amount are kept per material and per movement type inside the period.
        var hareketler = new Dictionary<long, Dictionary<string, (decimal, decimal)>>();
        foreach (var r in app.Db.Satirlar("SELECT hammadde_id, tur, COALESCE(SUM(miktar),0) AS m, COALESCE(SUM(tutar),0) AS t FROM stok_hareket WHERE tarih >= ? AND tarih <= ? GROUP BY hammadde_id, tur", bas2, bit2))
        {
            var hid = r.Tam("hammadde_id");
            if (!hareketler.TryGetValue(hid, out var d)) { d = new(StringComparer.Ordinal); hareketler[hid] = d; }
            d[r.Metin("tur")] = (r.Ondalik("m"), r.Ondalik("t"));
        }

        var basliklar = new List<string>
        {
            "Hammadde", "Birim", "Dönem başı", "Giriş", "Satış düşümü", "İkram", "Fire", "Sayım farkı", "Diğer", "Dönem sonu", "Mevcut", "Fire tutarı",
        };
        var satirlar = new List<IReadOnlyList<object?>>();
        var satirView = new List<object?[]>();
        var idler = new List<long>();
        decimal tFire = 0, tIkram = 0, tOtomatik = 0;
        // Only active materials are listed, in name order. Movements of inactive materials do not
        // appear in the table or in the totals.
        foreach (var h in app.Listele("hammadde", new() { ["aktif"] = 1 }, "ad ASC"))
        {
            var hid = h.Id;
            var d = hareketler.TryGetValue(hid, out var x) ? x : new Dictionary<string, (decimal, decimal)>(StringComparer.Ordinal);
            decimal G(string tur) => d.TryGetValue(tur, out var v) ? v.Item1 : 0;
            decimal T(string tur) => d.TryGetValue(tur, out var v) ? v.Item2 : 0;
            // Inflows are opening entries plus purchases. The "other" column combines supplier
            // returns and other exits.
            var giris = G("acilis") + G("alis");
            var diger = G("tedarikci_iade") + G("diger_cikis");
            var donemBasi = oncesi.TryGetValue(hid, out var o) ? o : 0;
            // Closing equals opening plus the signed quantities of the listed types, and types not
            // named here are left out. Example: opening 10, purchase +5, sales −3, waste −1 gives
            // 11.
            var donemSonu = donemBasi + giris + G("satis_dusumu") + G("ikram") + G("fire") + G("sayim_farki") + diger;
            // Amounts are negative for outflows, so negating them yields a positive cost.
            var fireTutar = -T("fire");
            tFire += fireTutar; tIkram += -T("ikram"); tOtomatik += -T("satis_dusumu");

            // Rows with no period movements and a zero opening and current stock (within 0.0001)
            // are skipped. They would add nothing to the totals above.
            if (d.Count == 0 && Math.Abs(donemBasi) < 0.0001m && Math.Abs(h.Ondalik("mevcut_stok")) < 0.0001m) continue;
            // The export row keeps the unit and the current stock as separate columns. The screen
            // shows the unit beside the name and omits current stock.
            satirlar.Add(new object?[]
            {
                h.Metin("ad"), h.Metin("birim"), F(donemBasi), F(giris),
                F(-G("satis_dusumu")), F(-G("ikram")), F(-G("fire")), F(G("sayim_farki")), F(-diger),
                F(donemSonu), F(h.Ondalik("mevcut_stok")), Tr.SayiKisa(fireTutar, 2),
            });
            idler.Add(hid);
            // The waste cell turns red when the waste quantity is negative, meaning some waste was
            // recorded. The count difference stays signed and is not negated.
            satirView.Add(new object?[]
            {
                Parca(MpArayuz.K(h.Metin("ad")), MpArayuz.S(" " + h.Metin("birim"))),
                F(donemBasi), F(giris), F(-G("satis_dusumu")), F(-G("ikram")),
                MpArayuz.RenkliMetin(F(-G("fire")), G("fire") < 0 ? "kirmizi" : null),
                F(G("sayim_farki")), F(-diger), MpArayuz.Kalin(F(donemSonu)), Tr.ParaBicim(fireTutar),
            });
        }
        var ozet = Izgara(new UIElement[]
        {
            Istatistik("Satıştan düşen maliyet", Tr.ParaBicim(tOtomatik), "yemek", "mavi"),
            Istatistik("İkram tüketimi", Tr.ParaBicim(tIkram), "kalp", "pembe"),
            Istatistik("Fire", Tr.ParaBicim(tFire), "sil", "kirmizi"),
        }, 3, 16, 200);
        // idler was filled alongside satirView, so index i opens the matching material.
        var tablo = Tablo(new TabloSutunu[]
            {
                new TabloSutunu("Hammadde", oran: "2*"),
                "Dönem başı:sag", "Giriş:sag", "Satış:sag", "İkram:sag", "Fire:sag", "Sayım farkı:sag",
                "İade / diğer:sag", "Dönem sonu:sag", "Fire tutarı:sag",
            },
            satirView, secim: i => Gezgin.Ac("hammadde", idler[i]), bosMesaj: "Hareket yok.");
        return new SayfaIcerigi(Dikey(16,
            Donem(b, "stok-tuketim", bas, bit), ozet,
            Kart(tablo, "Hammadde bazında teorik stok"),
            MpArayuz.Not("Satış ve ikram düşümleri kapanan adisyonların reçetelerinden (gramaj × (1 + fire) × adet) hesaplanır. Sayımla bulunan fark \"Sayım farkı\" sütununda görünür; büyük farklar reçete gramajını ya da kayıt dışı tüketimi gösterir.")))
        { Aksiyonlar = { CsvDugmesi(app, "stok-tuketim-" + bas + "-" + bit, "Stok tüketimi", basliklar, satirlar) } };
    }

    // ------------------------------------------------------------------ kâr-zarar

    sealed class AyVerisi
    {
        /// <summary>
        /// Month bucket: net sales, recipe cost and platform commission from closed checks, the
        /// check count, and expenses per category. Kar is recomputed on each read from all of
        /// these.
        /// </summary>
        public decimal Satis, Maliyet, Komisyon;
        public long Adet;
        public decimal Kar => Satis - Maliyet - Komisyon - Gider.Values.Sum();
        public readonly Dictionary<string, decimal> Gider = new(StringComparer.Ordinal);
    }

    /// <summary>
    /// Turns a "yyyy-MM" key into the first three letters of the month name from Tr.AyAdi plus the
    /// year's last two digits. A key without "-" uses month 1, and a year shorter than four
    /// characters is kept whole.
    /// </summary>
    static string AyEtiketi(string ay)
    {
        var parca = ay.Split('-');
        var ayNo = parca.Length > 1 ? (int)Cevir.Tam(parca[1]) : 1;
        var ayAdi = Tr.AyAdi(ayNo);
        var yil = parca[0];
        return (ayAdi.Length >= 3 ? ayAdi[..3] : ayAdi) + " " + (yil.Length < 4 ? yil : yil[2..]);
    }

    public static object KarZarar(Uygulama app, SayfaBaglami b)
    {
        // The month count comes from "ay" (default 6) and is clamped to 2–12, so 24 becomes 12 and
        // 1 becomes 2.
        var aySayisi = (int)Math.Max(2, Math.Min(12, Cevir.Tam(b.Al("ay") ?? "6")));
        // Moves back Day − 1 days to the first of the current month, so on day 17 it subtracts 16.
        var buAyBasi = Saat.Bugun.AddDays(1 - Saat.Bugun.Day);
        // The window starts at the first day of the month aySayisi − 1 months back, so 6 covers
        // the current month and the five before it.
        var bas = buAyBasi.AddMonths(-(aySayisi - 1)).ToString("yyyy-MM-dd", Inv);
        var db = app.Db;
        var aylar = new OrderedDictionary<string, AyVerisi>(StringComparer.Ordinal);
        // Month keys are inserted oldest first, which orders the table columns and chart bars
        // chronologically. Query months outside these keys are dropped by TryGetValue.
        for (var i = aySayisi - 1; i >= 0; i--) aylar[buAyBasi.AddMonths(-i).ToString("yyyy-MM", Inv)] = new();
        // Net sales are toplam − kdv_tutari of closed checks, grouped by closing month. AyIfadesi
        // must yield the same "yyyy-MM" text as the keys, or rows will not match.
        foreach (var r in db.Satirlar($"SELECT {db.AyIfadesi("`kapanis_zamani`")} AS ay, COUNT(*) AS n, COALESCE(SUM(toplam - kdv_tutari),0) AS s, COALESCE(SUM(recete_maliyeti),0) AS m, COALESCE(SUM(platform_komisyon),0) AS k FROM adisyon WHERE durum = 'kapandi' AND kapanis_zamani >= ? GROUP BY ay", bas + " 00:00:00"))
            if (aylar.TryGetValue(r.Metin("ay"), out var v)) { v.Satis = r.Ondalik("s"); v.Maliyet = r.Ondalik("m"); v.Komisyon = r.Ondalik("k"); v.Adet = r.Tam("n"); }

        // Reçete maliyeti tüketildiğinde hammaddenin alış fiyatlarıyla gidere
        // yansır; tedarikçiye yapılan nakit ödemesi de aynı paranın ikinci kez
        // gideri olmamalı.
        var kategoriler = new List<string>();
        // Expenses are grouped by month and category. Platform commission is also excluded here
        // because it is already taken from the checks.
        foreach (var r in db.Satirlar($"SELECT {db.AyIfadesi("`tarih`")} AS ay, kategori, COALESCE(SUM(tutar),0) AS t FROM gider WHERE tarih >= ? AND kategori NOT IN ('tedarikci_odeme','platform_komisyon') GROUP BY ay, kategori", bas))
            if (aylar.TryGetValue(r.Metin("ay"), out var v))
            {
                var k = r.Metin("kategori");
                v.Gider[k] = r.Ondalik("t");
                // Categories keep the order they are first seen, and that order sets the expense
                // row order.
                if (!kategoriler.Contains(k)) kategoriler.Add(k);
            }

        // A label column, then one right-aligned column per month in key order.
        var sutunlar = new List<TabloSutunu> { new("Kalem", oran: "2*", minGenislik: 170) };
        sutunlar.AddRange(aylar.Keys.Select(a => new TabloSutunu(AyEtiketi(a), sag: true)));
        var degerler = aylar.Values.ToList();
        // Builds one row: the label, then one currency cell per month. degerler follows aylar
        // order, so the cells line up with the month columns.
        object?[] Sira(string etiket, Func<AyVerisi, decimal> fn, bool kalin = false)
        {
            var s = new List<object?> { kalin ? (object)MpArayuz.Kalin(etiket) : etiket };
            s.AddRange(degerler.Select(d => kalin ? (object)MpArayuz.Kalin(Tr.ParaBicim(fn(d))) : Tr.ParaBicim(fn(d))));
            return s.ToArray();
        }
        // Gross profit is computed inline from sales, cost and commission. Operating profit uses
        // Kar, which also subtracts every expense category.
        var satirlar = new List<object?[]>
        {
            Sira("Net satış (KDV hariç)", d => d.Satis, kalin: true),
            Sira("− Reçete maliyeti", d => d.Maliyet),
            Sira("− Platform komisyonu", d => d.Komisyon),
            Sira("= Brüt kâr", d => d.Satis - d.Maliyet - d.Komisyon, kalin: true),
        };
        // A category is labelled with its display text from app.Goster, or with the raw key when
        // that text is blank.
        foreach (var kat in kategoriler)
            satirlar.Add(Sira("− " + (string.IsNullOrWhiteSpace(app.Goster("gider", "kategori", kat)) ? kat : app.Goster("gider", "kategori", kat)),
                d => d.Gider.TryGetValue(kat, out var v) ? v : 0));
        satirlar.Add(Sira("= İşletme kârı", d => d.Kar, kalin: true));

        // Çubuk grafik yalnız kârı pozitif aylar için gösterir (negatif değer 0 olarak).
        var grafik = aylar.Select(kv => (AyEtiketi(kv.Key), (double)Math.Max(0, kv.Value.Kar))).ToList();

        // The variable is declared outside so the change handler can read the selector created
        // inside SecimKapsayicisi.
        SecimAlani? secim = null;
        Border SecimKapsayicisi()
        {
            secim = Secim(null,
            [
                new("3", "Son 3 ay"), new("6", "Son 6 ay"), new("12", "Son 12 ay"),
            ], aySayisi.ToString(Inv));
            secim.Width = 170;
            secim.HorizontalAlignment = HorizontalAlignment.Left;
            secim.Degisti += (_, _) =>
            {
                var s = secim.SeciliDeger;
                // Navigation happens only when the chosen value differs from the current count, so
                // setting the same value does nothing.
                if (s is not null && s != aySayisi.ToString(Inv)) MpArayuz.Git(b, ("k", "kar-zarar"), ("ay", s));
            };
            var kap = new Border { Child = Yatay(10, Yazi("Dönem", true, 13), secim) };
            kap.SetResourceReference(Border.StyleProperty, "Card");
            kap.Padding = new Thickness(16, 12, 16, 12);
            // Vertically centres the label and the selector inside the horizontal panel.
            if (kap.Child is Panel p) foreach (var oge in p.Children.OfType<FrameworkElement>()) oge.VerticalAlignment = VerticalAlignment.Center;
            return kap;
        }

        var tablo = Tablo(sutunlar, satirlar, bosMesaj: "Kayıt bulunamadı.");
        return Dikey(16,
            SecimKapsayicisi(),
            Kart(Dikey(14, CubukGrafik(grafik, "para", 190, "ana"), tablo), "Aylık kâr-zarar"),
            MpArayuz.Not("Hammadde alımları reçete maliyeti olarak satıldıkça gidere yazılır; bu yüzden tedarikçi ödemeleri ayrıca düşülmez. Kurye hakedişi ödendiği ay gider olur. Bu tablo yönetim amaçlı bir tahmindir, resmi mali tablo değildir."));
    }

    // ------------------------------------------------------------------ müşteri analizi

    public static object MusteriAnalizi(Uygulama app, SayfaBaglami b)
    {
        // The inactivity threshold comes from a sector setting (default 30) and is at least 7
        // days.
        var esik = (int)Math.Max(7, app.SektorAyarTam("geri_kazanma_gun", 30));
        var esikTarih = Saat.Simdi.AddDays(-esik).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        var firma = app.Ayar("firma_adi", "işletmemiz") ?? "işletmemiz";

        // The ten customers with the most orders, excluding those with none.
        var enCok = app.Listele("musteri", new() { ["siparis_sayisi >"] = 0 }, "siparis_sayisi DESC", 10);
        // The average basket divides spending by at least 1, so a zero count cannot divide by
        // zero; 900 over 6 gives 150.
        var enCokView = enCok.Select(m => new object?[]
        {
            MpArayuz.Kalin(m.Metin("ad_soyad")), m.Tam("siparis_sayisi").ToString(Inv),
            Tr.ParaBicim(m["toplam_harcama"]),
            Tr.ParaBicim(m.Ondalik("toplam_harcama") / Math.Max(1, m.Tam("siparis_sayisi"))),
            Tr.TarihSaatBicim(m["son_siparis"]),
        }).ToList();

        // Win-back candidates have at least 3 orders, a last order before the threshold time, and
        // are not blacklisted. At most 50 are listed, highest spending first.
        var geri = app.Listele("musteri", new() { ["siparis_sayisi >="] = 3, ["son_siparis <"] = esikTarih, ["kara_liste"] = 0 }, "toplam_harcama DESC", 50);
        var geriView = geri.Select(m =>
        {
            var izinli = !m.Bos("ticari_ileti_izni");
            // A WhatsApp link is built only when the consent field is not empty, using the first
            // word of the name. Otherwise plain text replaces the button.
            var wa = izinli ? Mp.WaBaglanti(m.Metin("telefon"), $"Merhaba {m.Metin("ad_soyad").Split(' ')[0]}, {firma} olarak sizi özledik! Bir sonraki paket siparişinizde tatlı ikramımız olsun.") : null;
            object islem = wa is null ? Yazi("Mesaj gönderilemez (İYS)", true, 11.5) : MpArayuz.Kucuk(Buton("WhatsApp", "basari", "whatsapp", () => Ileti.Baglanti(wa)));
            // Days since the last order are counted from its date part, the first 10 characters,
            // up to today.
            return new object?[]
            {
                MpArayuz.Kalin(m.Metin("ad_soyad")), Tr.TelefonBicim(m.Metin("telefon")), m.Tam("siparis_sayisi").ToString(Inv),
                Tr.GunFarki(Tr.AltMetin(m.Metin("son_siparis"), 0, 10), Tr.Bugun()) + " gün",
                izinli ? Rozet("İzinli", "yesil") : Rozet("İzin yok", "gri"), islem,
            };
        }).ToList();

        // Delivery-type orders are closed checks without a table from the last 90 days. A region
        // id of 0 is shown as no region.
        var bolgeler = app.Db.Satirlar("SELECT bolge_id, COUNT(*) AS n, COALESCE(SUM(toplam),0) AS t FROM adisyon WHERE durum = 'kapandi' AND masa_id IS NULL AND kapanis_zamani >= ? GROUP BY bolge_id ORDER BY n DESC", Mp.GunEkle(-90) + " 00:00:00")
            .Select(r => new object?[]
            {
                r.Tam("bolge_id") == 0 ? Yazi("Bölgesiz (gel-al / platform)", true, 12.8) : app.GorunumAdi("bolge", r.Tam("bolge_id")),
                r.Tam("n").ToString(Inv), Tr.ParaBicim(r["t"]),
            }).ToList();

        var veresiye = new List<object?[]>();
        var veresiyeIdler = new List<long>();
        // Open balances are split into three age buckets by their oldest unpaid credit sale.
        var kovalar = new decimal[3]; // ≤30, 31-60, >60
        // Candidates are every customer who ever had a credit sale or a credit collection.
        var idler = app.Db.KolonTam("SELECT DISTINCT musteri_id FROM odeme WHERE yontem IN ('veresiye','veresiye_tahsilat') AND musteri_id IS NOT NULL");
        foreach (var id in idler)
        {
            var bakiye = Mp.VeresiyeBakiye(app, id);
            // Balances up to 0.009 are treated as settled.
            if (bakiye <= 0.009m) continue;
            // Yaşlandırma: tahsilatlar en eski borçlardan başlayarak (FIFO) düşüldükten sonra
            // hâlâ açık kalan en eski borcun tarihi esas alınır.
            var tahsilat = app.Db.DegerOndalik("SELECT COALESCE(SUM(tutar),0) FROM odeme WHERE musteri_id = ? AND yontem = 'veresiye_tahsilat'", id);
            // FIFO example: collections total 150 and credit sales are 100, 80, 60 by date. The
            // 100 is covered, leaving 50, then 80 is not covered, so its date becomes eski. The
            // 0.009 tolerance lets an almost fully paid entry count as covered.
            string? eski = null;
            foreach (var d in app.Db.Satirlar("SELECT tarih, tutar FROM odeme WHERE musteri_id = ? AND yontem = 'veresiye' ORDER BY tarih ASC, id ASC", id))
            {
                if (tahsilat >= d.Ondalik("tutar") - 0.009m) { tahsilat -= d.Ondalik("tutar"); continue; }
                eski = d.Metin("tarih"); break;
            }
            // When every credit sale is covered, eski stays null and the age is 0.
            var yas = eski is null ? 0 : Tr.GunFarki(Tr.AltMetin(eski, 0, 10), Tr.Bugun());
            // The whole balance goes into the bucket of the oldest open entry: up to 30 days is
            // index 0, 31–60 is index 1, and anything older is index 2.
            kovalar[yas <= 30 ? 0 : yas <= 60 ? 1 : 2] += bakiye;
            // The customer may be missing. The name then falls back to "#" plus the id, and the
            // limit falls back to 0.
            var m = app.Bul("musteri", id);
            veresiyeIdler.Add(id);
            veresiye.Add(new object?[]
            {
                MpArayuz.Kalin(m?.Metin("ad_soyad") ?? "#" + id.ToString(Inv)),
                MpArayuz.Kalin(Tr.ParaBicim(bakiye)), Tr.ParaBicim(m?.Ondalik("veresiye_limiti") ?? 0),
                eski is null ? "—" : Tr.TarihBicim(eski),
                MpArayuz.RenkliMetin(yas + " gün", yas > 30 ? "kirmizi" : null),
            });
        }

        var uyari = Kart(Dikey(12,
            Uyari("Yalnızca ticari ileti izni (İYS) olan müşterilere kampanya mesajı gönderin. Bağlantı WhatsApp'ı hazır metinle açar; mesaj sizin telefonunuzdan gider.", "bilgi"),
            Tablo(new TabloSutunu[]
                {
                    new TabloSutunu("Müşteri", oran: "2*"), new TabloSutunu("Telefon"), "Sipariş:sag", new TabloSutunu("Son sipariş", oran: "Auto"),
                    new TabloSutunu("İzin", oran: "Auto"), new TabloSutunu("", oran: "Auto"),
                },
                geriView, secim: i => Gezgin.Ac("musteri", geri[i].Id), bosMesaj: "Geri kazanılacak müşteri yok.")),
            "Geri kazanma: en az 3 siparişli, " + esik + " gündür sipariş vermeyenler");

        // Bucket cards above the balance table. Its clicks open the customer through
        // veresiyeIdler, which holds only the customers that were not skipped.
        var veresiyeKart = Kart(Dikey(14,
            Izgara(new UIElement[]
            {
                Istatistik("0–30 gün", Tr.ParaBicim(kovalar[0]), "saat", "yesil"),
                Istatistik("31–60 gün", Tr.ParaBicim(kovalar[1]), "saat", "turuncu"),
                Istatistik("60+ gün", Tr.ParaBicim(kovalar[2]), "uyari", "kirmizi"),
            }, 3, 16, 180),
            Tablo(new TabloSutunu[] { new TabloSutunu("Müşteri", oran: "2*"), "Bakiye:sag", "Limit:sag", new TabloSutunu("En eski açık veresiye"), "Yaş:sag" },
                veresiye, secim: i => Gezgin.Ac("musteri", veresiyeIdler[i]), bosMesaj: "Açık veresiye yok.")),
            "Veresiye bakiyeleri ve yaşlandırma");

        // Top customers and regional orders share a two-column row, followed by the win-back card
        // and the credit card.
        return Dikey(16,
            Izgara(new UIElement[]
            {
                Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Müşteri", oran: "2*"), "Sipariş:sag", "Harcama:sag", "Ort. sepet:sag",
                    new TabloSutunu("Son sipariş", oran: "Auto") }, enCokView, secim: i => Gezgin.Ac("musteri", enCok[i].Id),
                    bosMesaj: "Sipariş veren müşteri yok."), "En çok sipariş verenler"),
                Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Bölge", oran: "2*"), "Sipariş:sag", "Ciro:sag" }, bolgeler,
                    bosMesaj: "Paket siparişi yok."), "Bölgelere göre paket siparişi (son 90 gün)"),
            }, 2, 16, 440),
            uyari, veresiyeKart);
    }
}
