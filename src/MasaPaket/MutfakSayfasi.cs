/*
 * Builds the kitchen display: kitchen items of open orders that are sent or being prepared
 * (optionally for one station) are grouped per order into cards, each colored by its most overdue
 * item, followed by station tabs, a summary of recently ready items and a sold-out panel. Every
 * button builds a Kayit whose "komut" is a string such as "basla:<id>" and hands it to
 * MutfakIslemi, which runs Mp.MutfakIslem inside a database transaction, reports the returned
 * message and then always refreshes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CY.Arayuz;
using CY.Veri;

namespace MasaPaket
{
    /// <summary>
    /// Mutfak ekranı. Akış adisyon_kalem.mutfak_durumu ile yürür:
    /// gonderildi → hazirlaniyor → hazir. Her istasyon kendi ekranını görür.
    /// </summary>
    public static class MutfakSayfasi
    {
        public static object Ciz(Uygulama app, SayfaBaglami b)
        {
            // A missing, unknown or "yok" station becomes the empty string, which every query and
            // view below treats as all stations.
            string istasyon = b.Al("istasyon") ?? string.Empty;
            if (!Mp.Istasyonlar.ContainsKey(istasyon) || istasyon == "yok")
                istasyon = string.Empty;  // geçersiz/yok → tümü

            // One shared callback, so card, item and sold-out buttons all go through the same
            // transaction, notify and refresh path.
            Action<Kayit> islem = p => MutfakIslemi(app, b, p);

            // Hazırlanacak kalemler — yol sürecindeki (hazır/yolda/servis edildi)
            // siparişler de aktif sayılır, çünkü kart bunlardan çiziliyor.
            var parametreler = new List<object>();
            var ek = string.Empty;
            // The placeholder and its value are added together, so the parameter array always
            // matches the number of question marks.
            if (istasyon.Length > 0) { ek = " AND k.istasyon = ?"; parametreler.Add(istasyon); }
            // Rows come oldest send time first, with id as tie-breaker, which fixes both card
            // order and item order within a card.
            var satirlar = app.Db.Satirlar(
                "SELECT k.*, u.ad AS urun_adi, u.hazirlama_dk FROM adisyon_kalem k " +
                "JOIN adisyon a ON a.id = k.adisyon_id " +
                "LEFT JOIN urun u ON u.id = k.urun_id " +
                "WHERE a.durum IN " + Mp.AcikSql + " " +
                "AND k.mutfak_durumu IN ('gonderildi','hazirlaniyor')" + ek +
                " ORDER BY k.gonderim_zamani ASC, k.id ASC", parametreler.ToArray());

            // Adisyon başına grupla (sırada ilk ulaşan önce)
            var gruplar = new OrderedDictionary<long, List<Kayit>>();
            // Grouping keeps insertion order, so each order's card sits where its earliest item
            // was, and kalemler[0] is that earliest item.
            foreach (var k in satirlar)
            {
                long aid = k.Tam("adisyon_id");
                if (!gruplar.TryGetValue(aid, out var kalemler))
                    gruplar[aid] = kalemler = new List<Kayit>();
                kalemler.Add(k);
            }
            // Channels are loaded once and looked up by id per card instead of queried per order.
            var kanallar = app.Listele("kanal").ToDictionary(k => k.Id);

            var kartlar = new List<UIElement>();
            foreach (var (aid, kalemler) in gruplar)
            {
                Kayit? adisyon = app.Bul("adisyon", aid);
                // An order whose record is not found gets no card, though its rows still count in
                // the subtitle.
                if (adisyon == null) continue;
                Kayit? kanal = kanallar.TryGetValue(adisyon.Tam("kanal_id"), out var kn) ? kn : null;
                // Elapsed minutes come from the first item's send time, falling back to the
                // order's mutfaga_gonderim; a null difference shows as 0.
                long gecen = Mp.DkFarki(!kalemler[0].Bos("gonderim_zamani") ? kalemler[0]["gonderim_zamani"] : adisyon["mutfaga_gonderim"]) ?? 0;

                // En geç ürün — kart renginin gerçeği buradan gelir
                decimal orani = 0;
                foreach (var k in kalemler)
                {
                    // A preparation time of 0 defaults to 10 minutes, and Math.Max keeps the
                    // divisor at least 1; e.g. 12 minutes elapsed on an 8-minute dish gives a
                    // ratio of 1.5.
                    decimal hd = Math.Max(1, k.Tam("hazirlama_dk") == 0 ? 10 : k.Tam("hazirlama_dk"));
                    decimal fark = Mp.DkFarki(k["gonderim_zamani"]) ?? 0;
                    // The card uses the worst ratio among its items, not the order's overall
                    // elapsed time.
                    orani = Math.Max(orani, fark / hd);
                }
                // A ratio of 2 or more is red, 1 or more yellow, otherwise green; e.g. 25 minutes
                // on a default 10-minute item gives 2.5, so red.
                string renk = orani >= 2 ? "kirmizi" : orani >= 1 ? "sari" : "yesil";

                var liste = Ui.Dikey(8);
                foreach (var k in kalemler) liste.Children.Add(KalemSatiri(app, k, istasyon, islem));

                // Table orders show the table's display name; others fall back to the label from
                // Mp.Etiket.
                string masa = !adisyon.Bos("masa_id") ? "Masa " + app.GorunumAdi("masa", adisyon.Tam("masa_id")) : Mp.Etiket(app, adisyon);
                var ust = new Grid();
                // The first column stretches for the title and channel badge; the auto-sized
                // second column right-aligns the elapsed time.
                ust.ColumnDefinitions.Add(new ColumnDefinition());
                ust.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var soldaki = MpArayuz.Dugmeler(
                    Ui.Yazi(masa, false, 17, true), MpArayuz.KanalRozeti(kanal));
                ust.Children.Add(soldaki);
                // The elapsed time is drawn in the same color as the card, so the number and
                // border agree.
                var sure = MpArayuz.RenkliMetin(Mp.DkBicim(gecen), renk, true);
                sure.FontSize = 15;
                Grid.SetColumn(sure, 1);
                ust.Children.Add(sure);

                var kartIcerigi = Ui.Dikey(8, ust);
                // The customer note is shortened to 120 characters to keep cards compact.
                if (!adisyon.Bos("musteri_notu"))
                    kartIcerigi.Children.Add(NotKutusu(Tr.Kisalt(adisyon.Metin("musteri_notu"), 120)));
                kartIcerigi.Children.Add(liste);
                // Card-wide commands carry the order id and the current station, which is empty in
                // the all-stations view.
                kartIcerigi.Children.Add(MpArayuz.Dugmeler(
                    MpArayuz.Kucuk(Ui.Buton("Hepsine başla", "hayalet", "alev", () => islem(new Kayit { ["komut"] = "kart_basla:" + aid + ":" + istasyon }))),
                    MpArayuz.Kucuk(Ui.Buton("Hepsi hazır", "basari", "onay", () => islem(new Kayit { ["komut"] = "kart_hazir:" + aid + ":" + istasyon }))),
                    MpArayuz.Kucuk(Ui.Buton("Fiş", "hayalet", "yazdir", () => Gezgin.Sayfa("fis", new { adisyon = aid, tur = "mutfak", istasyon })))));

                // The 6-pixel top border is the colored strip that shows the card's urgency.
                var kart = new Border
                {
                    CornerRadius = new CornerRadius(12),
                    BorderThickness = new Thickness(1, 6, 1, 1),
                    Padding = new Thickness(14, 12, 14, 12),
                    Child = kartIcerigi,
                };
                // Brushes are set by resource key, so they follow palette changes rather than
                // being fixed colors.
                kart.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
                kart.SetResourceReference(Border.BackgroundProperty, "CardBrush");
                kartlar.Add(kart);
            }

            // İstasyon sekmeleri — ekranları ayrı ayrı açmak için.
            var sekmeler = new List<(string, string)> { (string.Empty, "Tüm istasyonlar") };
            // The empty key comes first as the all-stations tab, and "yok" is left out to match
            // how it is rejected above.
            sekmeler.AddRange(Mp.Istasyonlar.Where(kv => kv.Key != "yok").Select(kv => (kv.Key, kv.Value)));

            // Choosing a tab navigates with a new istasyon value, re-running this method with the
            // new filter.
            var icerik = Ui.Dikey(16, MpArayuz.Sekmeler(sekmeler, istasyon, s => MpArayuz.Git(b, ("istasyon", s))));
            // With no cards, an empty-state card replaces the grid.
            icerik.Children.Add(kartlar.Count > 0
                ? Ui.Izgara(kartlar, 3, 14, 320)
                : Ui.Kart(Ui.Bos("Bekleyen sipariş yok.", "alev")));

            // Son 30 dakikada hazır işlenenler (servis bekleyenler).
            var sonParametreler = new List<object> { Saat.Simdi.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm:ss", Mp.Inv) };
            // The station value is added after the time cutoff, matching the order of the
            // placeholders in the query.
            if (istasyon.Length > 0) sonParametreler.Add(istasyon);
            // At most 12 items that became ready in the last 30 minutes on still-open orders,
            // newest first.
            var son = app.Db.Satirlar(
                "SELECT k.adisyon_id, k.miktar, k.hazir_zamani, u.ad AS urun_adi FROM adisyon_kalem k " +
                "LEFT JOIN urun u ON u.id = k.urun_id JOIN adisyon a ON a.id = k.adisyon_id " +
                "WHERE k.mutfak_durumu = 'hazir' AND k.hazir_zamani >= ? " +
                "AND a.durum IN " + Mp.AcikSql +
                (istasyon.Length > 0 ? " AND k.istasyon = ?" : string.Empty) +
                " ORDER BY k.hazir_zamani DESC LIMIT 12", sonParametreler.ToArray());
            if (son.Count > 0)
                icerik.Children.Add(MpArayuz.Zengin(
                    MpArayuz.K("Son 30 dakikada hazırlanan (servis bekliyor): "),
                    MpArayuz.S(string.Join(" · ", son.Select(r =>
                    {
                        // Each row looks up its order for a label; if the order is not found the
                        // label is empty but the item is still listed.
                        var a = app.Bul("adisyon", r.Tam("adisyon_id"));
                        return (a != null ? Mp.Etiket(app, a) : string.Empty) + " " +
                            Tr.SayiKisa(r["miktar"], 4) + "× " + r.Metin("urun_adi");
                    })))));

            // Tükendi işaretleme — açılır panel. Tükendi işaretlenen ürün satışa kapanır.
            var urunler = app.Db.Satirlar(
                "SELECT u.id, u.ad, u.tukendi, k.istasyon FROM urun u JOIN kategori k ON k.id = u.kategori_id " +
                "WHERE u.aktif = 1" + (istasyon.Length > 0 ? " AND k.istasyon = ?" : string.Empty) +
                " ORDER BY u.tukendi DESC, u.ad ASC",
                istasyon.Length > 0 ? new object[] { istasyon } : Array.Empty<object>());
            // Sold-out products sort first, and this count appears in the panel's header.
            int tukendiSayi = urunler.Count(u => !u.Bos("tukendi"));
            icerik.Children.Add(MpArayuz.Acilir("Tükendi işaretle (" + tukendiSayi + " ürün tükendi)", () =>
            {
                var dugmeler = MpArayuz.Dugmeler();
                foreach (var u in urunler)
                {
                    // The id is copied into a local so each button's callback keeps its own
                    // product.
                    long uid = u.Id;
                    bool tk = !u.Bos("tukendi");
                    // The button toggles state: a sold-out product sends "var:" to reopen it,
                    // others send "tukendi:" to close them.
                    var dugme = tk
                        ? Ui.Buton(u.Metin("ad") + " · tükendi", "tehlike", "kapat",
                            () => islem(new Kayit { ["komut"] = "var:" + uid }), "Yeniden satışa aç")
                        : Ui.Buton(u.Metin("ad"), "hayalet", null,
                            () => islem(new Kayit { ["komut"] = "tukendi:" + uid }), "Tükendi olarak işaretle");
                    MpArayuz.Ekle(dugmeler, MpArayuz.Kucuk(dugme));
                }
                return Ui.Dikey(8, MpArayuz.Not(
                    "Tükendi işaretlenen ürün adisyon ekranında satılamaz. Tekrar satışa açmak için kırmızı düğmeye basın."),
                    dugmeler);
            }));

            // The page refreshes itself on an interval of 15, so new orders appear without user
            // action.
            MpArayuz.OtomatikYenile(icerik, 15, b); // servisteyken bayat ekran bayat mutfak demektir
            // Both subtitle counts come from the raw query result, before any order is skipped.
            return new SayfaIcerigi(icerik, null) { AltBaslik = $"{gruplar.Count} sipariş · {satirlar.Count} kalem bekliyor" };
        }

        /// <summary>
        /// Runs a command in one database transaction; success is announced only when the command
        /// returned a message.
        /// </summary>
        private static void MutfakIslemi(Uygulama app, SayfaBaglami b, Kayit p)
        {
            string? mesaj = null;
            if (MpArayuz.Dene(app, () => mesaj = app.Db.Islem(() => Mp.MutfakIslem(app, p))) && mesaj != null)
            {
                app.Bildir("basari", mesaj);
                // Announces a change to "adisyon" so other views of orders can update.
                KayitIslemleri.Duyur("adisyon", 0);
            }
            // The page is refreshed whether the command succeeded or failed.
            b.Yenile();
        }

        /// <summary>
        /// Yellow-tinted box used for both customer notes and item option text.
        /// </summary>
        private static Border NotKutusu(string metin)
        {
            var kutu = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 4, 8, 4),
                Child = Ui.Yazi(metin, false, 13, true, true),
            };
            kutu.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar("sari", "Zemin"));
            return kutu;
        }

        /// <summary>Tek istasyonda (ocakbaşı…) istasyon adı gösterilmez — zaten her yerde aynı.</summary>
        private static UIElement KalemSatiri(Uygulama app, Kayit s, string istasyon, Action<Kayit> islem)
        {
            // A cancelled item is still listed so the cook sees it, but it is shown crossed out
            // and in red.
            bool iptal = !s.Bos("iptal");
            long kid = s.Id;

            var ust = new Grid();
            ust.ColumnDefinitions.Add(new ColumnDefinition());
            ust.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var baslik = MpArayuz.Zengin(
                MpArayuz.K(Tr.SayiKisa(s["miktar"]) + "× "),
                MpArayuz.K(s.MetinVeyaNull("urun_adi") ?? "?"));
            baslik.FontSize = 15;
            // The station name is added only in the all-stations view, since a single station's
            // screen would repeat it on every line.
            if (istasyon.Length == 0) baslik.Inlines.Add(MpArayuz.S("  " + Mp.Etiketi(Mp.Istasyonlar, s.Metin("istasyon"))));
            if (iptal) baslik.TextDecorations = TextDecorations.Strikethrough;
            var sol = Ui.Dikey(3, baslik);
            if (!s.Bos("secenek_metni")) sol.Children.Add(NotKutusu(s.Metin("secenek_metni")));
            // The cancel warning takes the place of the "Hazırlanıyor" badge; an item that is
            // merely sent gets no badge.
            if (iptal) sol.Children.Add(MpArayuz.RenkliMetin("İPTAL EDİLDİ — hazırlamayın", "kirmizi", true));
            else if (s.Metin("mutfak_durumu") == "hazirlaniyor")
                sol.Children.Add(Ui.Rozet("Hazırlanıyor", "sari", true));
            ust.Children.Add(sol);

            var sag = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
            // A cancelled item offers only an acknowledge button, which sends "gordum:" with the
            // item id.
            if (iptal)
                sag.Children.Add(MpArayuz.Kucuk(Ui.Buton("Gördüm", "tehlike", "tik",
                    () => islem(new Kayit { ["komut"] = "gordum:" + kid }))));
            else
            {
                // "Başla" appears only while the item is still "gonderildi"; "Hazır" is always
                // offered, so an item can go straight to ready.
                if (s.Metin("mutfak_durumu") == "gonderildi")
                {
                    var basla = MpArayuz.Kucuk(Ui.Buton("Başla", "hayalet", "alev",
                        () => islem(new Kayit { ["komut"] = "basla:" + kid })));
                    basla.Margin = new Thickness(0, 0, 6, 0);
                    sag.Children.Add(basla);
                }
                sag.Children.Add(MpArayuz.Kucuk(Ui.Buton("Hazır", "basari", "tik",
                    () => islem(new Kayit { ["komut"] = "hazir:" + kid }))));
            }
            Grid.SetColumn(sag, 1);
            ust.Children.Add(sag);

            var satir = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 2, 0, 8),
                Child = ust,
            };
            satir.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            // Cancelled rows also get a red-tinted background in addition to the strikethrough.
            if (iptal) satir.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar("kirmizi", "Zemin"));
            return satir;
        }
    }
}
