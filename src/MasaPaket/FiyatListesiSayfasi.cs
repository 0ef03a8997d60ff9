/*
 * Builds a customer-facing price list from active categories and products flagged for the QR menu,
 * shown as a WPF preview and exported as a two-column A4 PDF. Hazirla reads the data on every
 * call, and both Onizleme and Belge consume its sections. Both split sections into left and right
 * columns with the same weighted-half rule. Ciz compares the latest product price-change timestamp
 * with the stored "last print" setting to choose a warning. Yazdir updates that setting only when
 * PDF export returns a path. The "paket" page parameter turns on an extra package-price column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace MasaPaket;

/// Masa üstü / giriş fiyat listesi — ekranda önizleme, A4 PDF olarak yazdırma. Son yazdırmadan
/// sonra fiyat değiştiyse uyarır; yazdırınca "son baskı" işaretini günceller. Salt okunur görünüm.
public static class FiyatListesiSayfasi
{
    /// <summary>
    /// Alerjen holds short letters from Mp.AlerjenKisa rather than the allergen keys. Aciklama is
    /// null for an empty description, otherwise shortened with Tr.Kisalt to 110. Masa comes from
    /// satis_fiyati and Paket from Mp.PaketFiyati.
    /// </summary>
    private sealed record Satir(string Ad, IReadOnlyList<string> Alerjen, bool Tukendi, string? Aciklama, decimal Masa, decimal Paket);
    private sealed record Bolum(string Ad, List<Satir> Satirlar);

    /// Aktif kategorileri ve QR menüdeki ürünleri okuyan ortak hazırlık — önizleme ve yazdırma aynı listeyi gösterir.
    private static (List<Bolum> Bolumler, List<string> Alerjenler) Hazirla(Uygulama app)
    {
        var bolumler = new List<Bolum>();
        // Holds allergen keys, not letters, in first-seen order across all products and without
        // duplicates; only this list feeds the legend.
        var kullanilanAlerjenler = new List<string>();
        var kategoriler = app.Listele("kategori",
            new Kosul { ["aktif"] = 1, ["qr_menude"] = 1 }, "sira ASC, ad ASC");
        foreach (var kat in kategoriler)
        {
            var urunler = app.Listele("urun",
                new Kosul { ["aktif"] = 1, ["qr_menude"] = 1, ["kategori_id"] = kat.Id }, "ad ASC");
            // A category with no qualifying products gets no section, so no empty heading is shown
            // or printed.
            if (urunler.Count == 0) continue;
            var satirlar = new List<Satir>();
            foreach (var u in urunler)
            {
                var harfler = new List<string>();
                // The field is a comma-separated key list; for example "a, ,b" yields "a" and "b",
                // because blank entries are trimmed away and dropped.
                foreach (var k in u.Metin("alerjenler").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    // A key missing from Mp.AlerjenKisa is skipped for both the row letters and
                    // the legend.
                    if (!Mp.AlerjenKisa.TryGetValue(k, out var harf)) continue;
                    harfler.Add(harf);
                    if (!kullanilanAlerjenler.Contains(k)) kullanilanAlerjenler.Add(k);
                }
                // Tukendi is true whenever the tukendi field is not empty.
                satirlar.Add(new Satir(u.Metin("ad"), harfler, !u.Bos("tukendi"),
                    u.Bos("aciklama") ? null : Tr.Kisalt(u.Metin("aciklama"), 110),
                    u.Ondalik("satis_fiyati"), Mp.PaketFiyati(u)));
            }
            bolumler.Add(new Bolum(kat.Metin("ad"), satirlar));
        }
        return (bolumler, kullanilanAlerjenler);
    }

    /// <summary>
    /// The keys all came from Mp.AlerjenKisa, so that lookup succeeds. Mp.Alerjenler is also
    /// indexed directly and must contain each of them. It returns an empty string when there are no
    /// allergens, and callers test its length.
    /// </summary>
    private static string Lejant(List<string> alerjenler) =>
        alerjenler.Count == 0 ? "" : "Alerjenler: " + string.Join(" · ", alerjenler.Select(k => Mp.AlerjenKisa[k] + " = " + Mp.Alerjenler[k]));

    /// Sayfa içeriğini üretir.
    public static object? Ciz(Uygulama app, SayfaBaglami b)
    {
        bool paketSutun = Cevir.Bool(b.Al("paket"));
        // These timestamps are compared as text below, so their order follows ordinal character
        // order. The result is empty when no active product has a recorded change.
        var son = app.Db.DegerMetin("SELECT MAX(fiyat_degisim_tarihi) FROM urun WHERE aktif = 1") ?? "";
        var sonBaski = app.Ayar("mpk_fiyat_listesi_baski", "") ?? "";

        var (bolumler, alerjenler) = Hazirla(app);

        // Yazdırma uyarısı: ya hiç yazdırılmadı, ya da son yazdırmadan sonra fiyat değişmiş.
        Border uyari;
        // If there has never been a print, sonBaski is empty and any non-empty son compares
        // greater, giving the "never printed" warning. If son is empty, no change warning is
        // possible.
        if (son.Length > 0 && string.CompareOrdinal(son, sonBaski) > 0)
            uyari = Ui.Uyari($"Son baskıdan sonra fiyat değişti{(sonBaski.Length > 0 ? $" (son baskı {Tr.TarihSaatBicim(sonBaski)})" : " (liste hiç yazdırılmadı)")}. " +
                $"Fiyat Etiketi Yönetmeliği gereği masa üstü / giriş fiyat listesini yeniden yazdırın; kasadaki fiyatla listedeki fiyat aynı olmalıdır.", "uyari");
        else
            uyari = sonBaski.Length > 0
                ? Ui.Uyari($"Fiyat listesi güncel (son baskı {Tr.TarihSaatBicim(sonBaski)}).", "basari")
                : Ui.Uyari("Fiyat listesi henüz yazdırılmadı.", "bilgi");

        var onizleme = Onizleme(bolumler, paketSutun, son, Lejant(alerjenler));

        return new SayfaIcerigi(Ui.Dikey(16, uyari, Ui.Kart(onizleme, "Önizleme")))
        {
            Aksiyonlar =
            {
                Ui.Buton("Yazdır (A4)", "ana", "yazdir", () =>
                {
                    // The page refreshes only when export returned a path, so the new print mark
                    // is re-read and the warning turns to the success message.
                    if (Yazdir(app, paketSutun) is not null) b.Yenile();
                }),
                Ui.Buton(paketSutun ? "Yalnız masa fiyatı" : "Paket fiyatını da göster", "hayalet", "etiket",
                    () => MpArayuz.Git(b, ("paket", paketSutun ? null : (object)1))),
            }
        };
    }

    // ── Önizleme — yazdırmayla aynı sütun dağılımını WPF öğeleriyle kurar ─────────────
    private static UIElement Onizleme(List<Bolum> bolumler, bool paketSutun, string sonDegisim, string lejant)
    {
        var kok = Ui.Dikey(18);
        if (bolumler.Count == 0)
        {
            kok.Children.Add(Ui.Yazi("Fiyat listesinde gösterilecek ürün yok.", false, 13, false, true));
        }
        else
        {
            // İki sütun: bölümleri (ürün sayısına göre) yaklaşık yarı yüksekliğe dağıt — yazdırmayla aynı mantık.
            var sol = Ui.Dikey(22);
            var sag = Ui.Dikey(22);
            // Each section weighs its row count plus 2 for the heading and rule. For sections of
            // 3, 5 and 2 rows, the weights are 5, 7 and 4, the total is 16 and the half is 8. The
            // first section goes left at 0 and the second goes left at 5. The third goes right at
            // 12, and no section is ever split.
            int toplam = bolumler.Sum(x => x.Satirlar.Count + 2);
            int biriken = 0;
            foreach (var bl in bolumler)
            {
                (biriken < toplam / 2.0 ? sol : sag).Children.Add(BolumCiz(bl, paketSutun));
                biriken += bl.Satirlar.Count + 2;
            }
            // Two equal star-width columns separated by a 36 gap.
            kok.Children.Add(Ui.Kolonlar(36, (sol, 1), (sag, 1)));
        }

        var alt = Ui.Dikey(4,
            Ui.Yazi("Fiyatlarımıza KDV dahildir. Servis ücreti, kuver ya da masa ücreti alınmaz; bahşiş isteğe bağlıdır.", false, 12, true, true),
            Ui.Yazi((paketSutun ? "Paket fiyatı paket servis ve gel-al siparişlerinde geçerlidir. " : "") +
                    $"Son fiyat güncellemesi: {(sonDegisim.Length > 0 ? Tr.TarihSaatBicim(sonDegisim) : "—")}", false, 12, false, true));
        // The legend line appears only when at least one listed product has a known allergen.
        if (lejant.Length > 0) alt.Children.Add(Ui.Yazi(lejant, true, 11.5, false, true));
        var altCizgi = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 10, 0, 0),
            Child = alt
        };
        // A resource reference, not a fixed brush, so the line follows theme changes.
        altCizgi.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        kok.Children.Add(altCizgi);
        return kok;
    }

    private static UIElement BolumCiz(Bolum bl, bool paketSutun)
    {
        var baslik = new TextBlock
        {
            Text = Tr.TrBuyuk(bl.Ad), FontSize = 14.5, FontWeight = FontWeights.Bold,
            Margin = new Thickness(0, 0, 0, 4)
        };
        baslik.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        var cizgi = new Border
        {
            Height = 2, Margin = new Thickness(0, 0, 0, 6)
        };
        cizgi.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
        var bolum = Ui.Dikey(0, baslik, cizgi);
        foreach (var s in bl.Satirlar)
        {
            var satir = new Grid { Margin = new Thickness(0, 0, 0, 0) };
            // The star column takes the remaining width for the name. The price columns size to
            // their text, so prices stay right of the name.
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            if (paketSutun) satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var ad = MpArayuz.Zengin(MpArayuz.K(s.Ad));
            ad.FontSize = 13;
            if (s.Alerjen.Count > 0)
            {
                var alerjenRun = MpArayuz.R(" " + string.Join(" ", s.Alerjen), "kirmizi", false);
                alerjenRun.FontSize = 9.5;
                // Letters render raised and small in red after the product name.
                alerjenRun.BaselineAlignment = BaselineAlignment.Superscript;
                ad.Inlines.Add(alerjenRun);
            }
            if (s.Tukendi) ad.Inlines.Add(new Run(" (bugün yok)") { FontStyle = FontStyles.Italic });
            var adKolon = Ui.Dikey(1, ad);
            if (s.Aciklama is not null) adKolon.Children.Add(Ui.Yazi(s.Aciklama, true, 11, false, true));
            satir.Children.Add(adKolon);

            // The table price is bold and the package price at 167 is not, matching the PDF cells.
            var masa = Ui.Yazi(Tr.ParaBicim(s.Masa), false, 13, true, false);
            masa.Margin = new Thickness(10, 0, 0, 0);
            Grid.SetColumn(masa, 1);
            satir.Children.Add(masa);
            if (paketSutun)
            {
                var paket = Ui.Yazi(Tr.ParaBicim(s.Paket), false, 13, false, false);
                paket.Margin = new Thickness(14, 0, 0, 0);
                Grid.SetColumn(paket, 2);
                satir.Children.Add(paket);
            }
            var satirCizgi = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 4, 0, 4),
                Child = satir
            };
            satirCizgi.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            bolum.Children.Add(satirCizgi);
        }
        return bolum;
    }

    // ── Yazdırma — A4 PDF belgesi ──

    /// PDF'e aktarır, "son baskı" işaretini günceller ve kayıt düşer. Başarılıysa dosya yolunu döndürür.
    public static string? Yazdir(Uygulama app, bool paketSutun)
    {
        // Re-reads the timestamp at print time rather than reusing the one Ciz showed, so the
        // footer and log entry describe the database as exported.
        var sonDegisim = app.Db.DegerMetin("SELECT MAX(fiyat_degisim_tarihi) FROM urun WHERE aktif = 1") ?? "";
        var belge = Belge(app, paketSutun, sonDegisim);
        var yol = DisaAktar.Pdf(app, belge, "Fiyat listesi - " + Tr.Bugun());
        if (yol is null) return null;
        // Written only after a successful export; a later price change with a greater timestamp
        // makes Ciz warn again.
        app.AyarYaz("mpk_fiyat_listesi_baski", Tr.Simdi());
        app.KayitEkle("ayar", "urun", null, "Masa üstü fiyat listesi yazdırıldı (son fiyat değişikliği " +
            (sonDegisim.Length > 0 ? Tr.TarihSaatBicim(sonDegisim) : "—") + ")");
        return yol;
    }

    public static BelgeYazici Belge(Uygulama app, bool paketSutun, string sonDegisim)
    {
        var (bolumler, alerjenler) = Hazirla(app);
        // Each call builds a new writer, and Hazirla above re-reads the products, so the PDF
        // reflects current data.
        var w = CY.Arayuz.BelgeServisi.Yazici(app, "Fiyat listesi", "Tüm fiyatlara KDV dahildir", null, Saat.Bugun);
        if (bolumler.Count == 0)
        {
            w.Paragraf("Fiyat listesinde gösterilecek ürün yok.");
        }
        else
        {
            // İki sütunlu A4 raporu — bölümler (ürün sayısına göre) iki sütuna yaklaşık yarı yüksekliğe, bölünmeyerek.
            int toplam = bolumler.Sum(x => x.Satirlar.Count + 2);
            int biriken = 0;
            var sol = new List<Bolum>(); var sag = new List<Bolum>();
            foreach (var bl in bolumler)
            {
                (biriken < toplam / 2.0 ? sol : sag).Add(bl);
                biriken += bl.Satirlar.Count + 2;
            }
            // Each column callback renders only its own section list.
            w.IkiSutun(c => BolumBas(c, sol, paketSutun), c => BolumBas(c, sag, paketSutun));
        }
        // Uses ** for bold and \n for line breaks; the legend is appended only when allergens
        // exist.
        w.Not("**Fiyatlarımıza KDV dahildir. Servis ücreti, kuver ya da masa ücreti alınmaz; bahşiş isteğe bağlıdır.**\n" +
              (paketSutun ? "Paket fiyatı paket servis ve gel-al siparişlerinde geçerlidir. " : "") +
              $"Son fiyat güncellemesi: {(sonDegisim.Length > 0 ? Tr.TarihSaatBicim(sonDegisim) : "—")}" +
              (alerjenler.Count > 0 ? "\n" + Lejant(alerjenler) : ""));
        return w;
    }

    /// Her bölüm: büyük harfli başlık + Ürün/Fiyat/(Paket) tablosu.
    private static void BolumBas(BelgeIcerigi c, List<Bolum> liste, bool paketSutun)
    {
        foreach (var bl in liste)
        {
            c.Bolum(Tr.TrBuyuk(bl.Ad));
            // The headers, the second index array and the width array switch together on
            // paketSutun, so their lengths stay in step with the cells from Hucreler.
            var basliklar = paketSutun ? new[] { "Ürün", "Fiyat", "Paket" } : ["Ürün", "Fiyat"];
            var veriler = bl.Satirlar.Select(s => Hucreler(s)).ToList();
            c.Tablo(basliklar, veriler, paketSutun ? new[] { 1, 2 } : new[] { 1 }, null, paketSutun ? new[] { 5.2f, 1.6f, 1.6f } : new[] { 5.5f, 1.7f });
        }

        // Markdown hücreleri: ürün adı koyu + alerjen harfleri + bugün yok + kısa açıklama satırı + masa fiyatı koyu
        IReadOnlyList<string> Hucreler(Satir s)
        {
            // For a sold-out product with letters A and B and a description, the cell is "**Ad**
            // (A B) (bugün yok)", then a new line and the description. Letters are parenthesised
            // here instead of raised as in the preview.
            var ad = $"**{s.Ad}**" + (s.Alerjen.Count > 0 ? " (" + string.Join(" ", s.Alerjen) + ")" : "") + (s.Tukendi ? " (bugün yok)" : "") + (s.Aciklama is not null ? "\n" + s.Aciklama : "");
            var dizi = new List<string> { ad, "**" + Tr.ParaBicim(s.Masa) + "**" };
            // The package cell is added only with the extra column, keeping the row length equal
            // to the header count.
            if (paketSutun) dizi.Add(Tr.ParaBicim(s.Paket));
            return dizi;
        }
    }
}
