/*
 * Builds a diagnostic page that shows profitability per sales channel for a date range, plus a
 * scenario of what would be earned if some platform orders moved to the restaurant's own channel.
 * The period and the shift rate come from the page parameters. Mp.KanalOzet supplies the
 * per-channel rows, which feed both the table and Mp.KaymaHesabi. The slider, the button and the
 * period bar never change the page in place; they navigate again with bas, bit and kayma. A
 * separate query charts the own-channel share of package orders over six calendar months.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CY.Arayuz;
using CY.Veri;

namespace MasaPaket;

/// <summary>
/// Teşhis ekranı — kanal bazında kârlılık.
/// </summary>
public static class KanalKarlilikSayfasi
{
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"), Tr.AyBasi());
        // The shift rate falls back to the sector setting kayma_orani, or 20 if that is unset, and
        // is clamped to 0..100. For example, 150 becomes 100 and -5 becomes 0.
        decimal oran = Math.Max(0m, Math.Min(100m, Mp.Sayi(b.Al("kayma"), app.SektorAyarOndalik("kayma_orani", 20m))));

        List<KanalOzeti> ozet = Mp.KanalOzet(app, bas, bit);
        KaymaSonucu k = Mp.KaymaHesabi(app, ozet, oran);

        // The totals add up every summary row, including rows whose Kanal is null.
        long totAdet = 0;
        decimal totSatis = 0m, totKomisyon = 0m, totNet = 0m, totMal = 0m, totKurye = 0m, totKar = 0m;
        var satirlar = new List<object[]>();
        foreach (KanalOzeti o in ozet)
        {
            totAdet += o.Adet;
            totSatis += o.Brut;
            totKomisyon += o.Komisyon;
            totNet += o.Net;
            totMal += o.Maliyet;
            totKurye += o.Kurye;
            totKar += o.Kar;
            // Margin is profit over net, not over gross. A zero or negative net shows 0 and avoids
            // dividing by zero. Kar 300 on Net 1000 gives 30%, which is coloured orange because it
            // is below 40.
            decimal marj = o.Net > 0m ? o.Kar / o.Net * 100m : 0m;
            // Rows without a channel record show only their name in bold. Other rows add a second
            // line with the channel type label.
            object ad = o.Kanal == null ? MpArayuz.Kalin(o.Ad) : (object)MpArayuz.IkiSatir(o.Ad, app.Goster("kanal", "tur", o.Tur));
            satirlar.Add(new object[]
            {
                ad,
                o.Adet.ToString(Inv),
                Tr.ParaBicim(o.Brut),
                Tr.ParaBicim(o.Adet > 0 ? o.Brut / o.Adet : 0m),
                o.Komisyon > 0m ? (object)MpArayuz.RenkliMetin(Tr.ParaBicim(o.Komisyon), "kirmizi") : "—",
                Tr.ParaBicim(o.Net),
                Tr.ParaBicim(o.Maliyet),
                o.Kurye > 0m ? Tr.ParaBicim(o.Kurye) : "—",
                MpArayuz.Kalin(Tr.ParaBicim(o.Kar)),
                MpArayuz.RenkliMetin("%" + Tr.SayiKisa(marj, 1), marj < 40m ? "turuncu" : null)
            });
        }
        // The totals row leaves the average-basket and margin cells null. It is left out entirely
        // when there are no rows.
        object[]? toplam = satirlar.Count > 0
            ? new object[] { "Toplam", totAdet.ToString(Inv), Tr.ParaBicim(totSatis), null!, Tr.ParaBicim(totKomisyon), Tr.ParaBicim(totNet), Tr.ParaBicim(totMal), Tr.ParaBicim(totKurye), Tr.ParaBicim(totKar), null! }
            : null;

        TextBlock ozetMetin = MpArayuz.Zengin(
            MpArayuz.D("Bu dönemde platformlara "), MpArayuz.R(Tr.ParaBicim(k.Komisyon), "kirmizi", true),
            MpArayuz.D(" komisyon ödediniz (" + k.PlatformAdet + " sipariş)."));
        ozetMetin.FontSize = 17;
        ozetMetin.LineHeight = 26;
        TextBlock senaryoMetin = MpArayuz.Zengin(
            MpArayuz.D("Paket siparişlerinin "), MpArayuz.K("%" + Tr.SayiKisa(k.KendiPay, 1)), MpArayuz.D("'i kendi kanalınızdan (telefon, WhatsApp, QR bağlantısı) geldi. " +
                "Platform siparişlerinin "), MpArayuz.K("%" + Tr.SayiKisa(oran, 4)), MpArayuz.D("'i kendi kanalınıza kayarsa bu dönem yaklaşık "), MpArayuz.R(Tr.ParaBicim(k.Kazanc), "yesil", true),
            MpArayuz.D(" daha kazanırdınız" + (k.OrtKurye > 0m ? " (kuryeyi platformun sağladığı siparişlerde sizin kurye maliyetiniz ortalama " + Tr.ParaBicim(k.OrtKurye) + " olarak düşüldü)" : "") + "."));

        Slider surgu = new Slider { Minimum = 0, Maximum = 100, TickFrequency = 5, IsSnapToTickEnabled = true, Value = (double)oran, Width = 240, VerticalAlignment = VerticalAlignment.Center };
        TextBlock deger = Ui.Yazi("%" + Tr.SayiKisa(oran, 4), false, 13, true); deger.VerticalAlignment = VerticalAlignment.Center; deger.MinWidth = 44;
        surgu.ValueChanged += (a, e) => deger.Text = "%" + Tr.SayiKisa((decimal)e.NewValue, 4);
        void DegerSec()
        {
            // A release that leaves the slider within 0.5 of the current rate does not reload the
            // page.
            if (Math.Abs((decimal)surgu.Value - oran) < 0.5m) return;
            MpArayuz.Git(b, ("bas", bas), ("bit", bit), ("kayma", Tr.SayiKisa((decimal)surgu.Value, 4)));
        }
        // BeginInvoke delays the check until the slider has settled on its final value after the
        // mouse is released.
        surgu.PreviewMouseLeftButtonUp += (a, e) => surgu.Dispatcher.BeginInvoke((Action)DegerSec);   // sürükle bırakınca
        surgu.KeyUp += (a, e) => DegerSec();                                                       // ok tuşlarıyla
        TextBlock etKayma = Ui.Yazi("Kayma oranı:", false, 13.0); etKayma.VerticalAlignment = VerticalAlignment.Center;
        Button sec = MpArayuz.Kucuk(Ui.Buton("Hesapla", "hayalet", "hesap", () => MpArayuz.Git(b, ("bas", bas), ("bit", bit), ("kayma", Tr.SayiKisa((decimal)surgu.Value, 4)))));

        UIElement senaryo = Ui.Dikey(10, ozetMetin, senaryoMetin,
            MpArayuz.Dugmeler(etKayma, surgu, deger, sec),
            MpArayuz.Not("Masaya QR kartı, paket poşetine \"WhatsApp'tan sipariş verin\" etiketi ve kendi kanalda küçük ikram, müşteriyi komisyonsuz kanala taşımanın en ucuz yoludur."));

        // Son 6 ayın kendi kanalı payı (eğilim)
        CY.Veri.Db db = app.Db;
        // Steps back to the first day of the current month; on the 17th it adds -16 days.
        DateTime ayBasi = Saat.Bugun; ayBasi = ayBasi.AddDays(1 - Saat.Bugun.Day);
        // The window starts five months before the current month, so six months are covered
        // including the current one.
        string bas6 = ayBasi.AddMonths(-5).ToString("yyyy-MM-dd", Inv);
        var aylikPay = new List<(string, double)>();
        foreach (Kayit t in db.Satirlar("SELECT " + db.AyIfadesi("a.`kapanis_zamani`") + " AS ay, SUM(CASE WHEN k.tur = 'paket_kendi' THEN 1 ELSE 0 END) AS kendi, SUM(CASE WHEN k.tur = 'platform' THEN 1 ELSE 0 END) AS plat" +
            " FROM adisyon a JOIN kanal k ON k.id = a.kanal_id WHERE a.durum = 'kapandi' AND a.kapanis_zamani >= ? GROUP BY ay ORDER BY ay", bas6 + " 00:00:00"))
        {
            // The share counts only own-channel and platform orders, so other channel types are
            // ignored. With kendi 30 and plat 70, the share is 30.0%.
            long paket = t.Tam("kendi") + t.Tam("plat");
            // The month key is split on '-' into year and month number. The label uses the first
            // three letters of the month name and the last two digits of the year.
            string[] d = t.Metin("ay").Split('-'); string yil = d[0]; string ayAdi = Tr.AyAdi(d.Length > 1 ? (int)Cevir.Tam(d[1]) : 1);
            aylikPay.Add((ayAdi.Substring(0, Math.Min(3, ayAdi.Length)) + " " + (yil.Length >= 4 ? yil.Substring(2) : yil),
                paket > 0 ? (double)Mp.Yuvarla((decimal)t.Tam("kendi") / paket * 100m, 1) : 0));
        }
        UIElement grafik = aylikPay.Count > 0 ? Ui.Dikey(8, Ui.CubukGrafik(aylikPay, "yuzde", 180, "ana"), MpArayuz.Not("Paket siparişleri içinde kendi kanalınızın payı (%).")) : Ui.Bos("Paket siparişi yok.", "grafik");

        // A period change keeps the applied rate oran, not any unapplied slider position.
        Border donem = MpArayuz.DonemCubugu(bas, bit, (s1, s2) => MpArayuz.Git(b, ("bas", s1), ("bit", s2), ("kayma", Tr.SayiKisa(oran, 4))));
        // A row click uses its index into ozet, so satirlar must stay in ozet's order. Rows with a
        // null Kanal open nothing.
        TabloGorunumu tablo = Ui.Tablo(
            new TabloSutunu[]
            {
                new TabloSutunu("Kanal", false, "2*", 140),
                "Sipariş:sag", "Brüt satış:sag", "Ort. sepet:sag", "Komisyon:sag", "Net (KDV hariç):sag", "Reçete maliyeti:sag", "Kurye:sag", "Brüt kâr:sag", "Marj:sag"
            },
            satirlar, toplam, i => { Kayit? kanal = ozet[i].Kanal; if (kanal != null) Gezgin.Ac("kanal", kanal.Id); }, "Bu dönemde kapanmış adisyon yok.");
        return Ui.Dikey(16, donem, Ui.Kart(senaryo, "Komisyonsuz kanal senaryosu"), Ui.Kart(tablo, "Kanal bazında kârlılık"), Ui.Kart(grafik, "Kendi kanal payı — son 6 ay"));
    }
}
