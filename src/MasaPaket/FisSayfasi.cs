/*
 * Builds an on-screen and printable receipt for one order record in three variants: bill, kitchen
 * and delivery. Ciz reads the order id, variant and optional station from the page context, falls
 * back to an empty-state card when no order is found, and otherwise shows variant tabs, the
 * receipt as a shadowed paper preview and action buttons. Govde produces the receipt content for
 * both paths: Kagit wraps it for the preview, and Yazdir builds a fresh copy, lays it out
 * off-screen and sends it to the print dialog.
 */
using CY.Arayuz;
using CY.Veri;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MasaPaket;

public static class FisSayfasi
{
    /// <summary>
    ///     80 mm fiş kağıdı: 72 mm yazıcı alanı + 4 mm taşma payı.
    /// </summary>
    private const double KagitGenislik = 287.244094488189;
    /// <summary>
    /// Invariant culture keeps the dd.MM.yyyy HH:mm stamp on the kitchen slip free of the machine's
    /// regional date and time settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// A font fallback list, so Courier New is used when Consolas is not installed; both are
    /// monospaced, so text stays evenly spaced.
    /// </summary>
    private static readonly FontFamily Yazi = new("Consolas, Courier New");

    /// <summary>
    /// The tab and A4 buttons capture id, variant and station, so switching tabs rebuilds the page
    /// for the same order and station.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // An id of 0 means no order was passed; in that case no lookup is made and the empty state
        // is shown.
        var id = MpArayuz.Tam(b, "adisyon");
        var tur = b.Al<string?>("tur", null);
        // Null or any unknown variant falls back to the bill, so Govde only ever sees the three
        // known values.
        tur = tur is "hesap" or "mutfak" or "paket" ? tur : "hesap";
        var istasyon = b.Al<string?>("istasyon", null) ?? string.Empty;
        var adisyon = id != 0 ? app.Bul("adisyon", id) : null;
        // Seçili adisyon yok → boş durum.
        if (adisyon is null)
        {
            return Ui.Kart(Ui.Bos("Fiş için adisyon seçin; fişler adisyon ekranındaki «Hesap fişi», «Mutfak fişi» " +
                                  "ve «Paket fişi» düğmeleriyle açılır.", "yazdir",
                Ui.Buton("Masalar", "ikincil", "yemek", () => Gezgin.Sayfa("pos"))));
        }

        var baslik = (tur == "mutfak" ? "Mutfak fişi" : tur == "paket" ? "Paket fişi" : "Hesap fişi") + " " +
                     adisyon.Metin("no");
        var kagit = Kagit(Govde(app, adisyon, tur, istasyon));
        var sekmeler = MpArayuz.Sekmeler(
            [("hesap", "Hesap fişi"), ("mutfak", "Mutfak fişi"), ("paket", "Paket fişi")], tur,
            t => MpArayuz.Git(b, ("adisyon", id), ("tur", t), ("istasyon", istasyon.Length > 0 ? istasyon : null)));
        // Fiş, «CardAltBrush» zemini üzerinde kâğıt gibi sunulur.
        var zemin = new Border { Padding = new Thickness(24), CornerRadius = new CornerRadius(10), Child = kagit };
        // A resource reference rather than a fixed brush, so the backdrop follows the theme if the
        // CardAltBrush resource is replaced.
        zemin.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        var icerik = new SayfaIcerigi(Ui.Dikey(16, sekmeler, zemin)) { Baslik = baslik };
        icerik.Aksiyonlar.Add(Ui.Buton("Yazdır", "ana", "yazdir", () => Yazdir(app, adisyon, tur, istasyon, baslik)));
        // Mutfak fişinin A4 karşılığı yoktur; masasız paket siparişi paket fişi belgesiyle açılır.
        if (tur != "mutfak")
        {
            // Only a delivery order with no table uses the delivery document; a delivery order
            // that has a table still gets the bill document.
            var belge = tur == "paket" && adisyon.Bos("masa_id") ? "paket-fisi" : "hesap-fisi";
            icerik.Aksiyonlar.Add(Ui.Buton("A4 PDF", "hayalet", "pdf",
                () => Gezgin.Yazdir("adisyon", adisyon.Id, belge)));
        }

        icerik.Aksiyonlar.Add(Ui.Buton("Adisyon", "hayalet", "fis", () => Gezgin.Ac("adisyon", adisyon.Id)));
        return icerik;
    }

    /// <summary>
    /// Govde is called again rather than reusing the preview body, because a WPF element can have
    /// only one parent and the preview copy is already inside the page.
    /// </summary>
    private static void Yazdir(Uygulama app, Kayit a, string tur, string istasyon, string baslik)
    {
        var pd = new PrintDialog();
        if (pd.ShowDialog() != true) return;
        // Printable widths of 50 or less are treated as missing. For example, 280 prints at 280,
        // 400 is capped at about 287.24 (76 mm at 96 units per inch), and 0 falls back to about
        // 287.24.
        var genislik = pd.PrintableAreaWidth > 50 ? Math.Min(pd.PrintableAreaWidth, KagitGenislik) : KagitGenislik;
        var kok = new Border { Background = Brushes.White, Width = genislik, Child = Govde(app, a, tur, istasyon) };
        // The element is never added to a window, so it must be measured, arranged and updated by
        // hand; otherwise it has no size when PrintVisual renders it.
        kok.Measure(new Size(genislik, double.PositiveInfinity));
        kok.Arrange(new Rect(new Point(0, 0), kok.DesiredSize));
        kok.UpdateLayout();
        pd.PrintVisual(kok, baslik);
    }

    /// <summary>Önizlemede ortalanmış, gölgeli beyaz fiş kâğıdı.</summary>
    private static Border Kagit(UIElement govde) => new()
    {
        Width = 311.244094488189, Background = Brushes.White, Padding = new Thickness(12, 12, 12, 22),
        HorizontalAlignment = HorizontalAlignment.Center,
        BorderBrush = new SolidColorBrush(Color.FromRgb(0xD1, 0xD5, 0xDB)), BorderThickness = new Thickness(1),
        Effect = new System.Windows.Media.Effects.DropShadowEffect
            { BlurRadius = 14, ShadowDepth = 2, Opacity = 0.18 },
        Child = govde
    };

    /// <summary>Fişin tüm metinleri eş aralıklı yazıyla siyah basılır.</summary>
    private static TextBlock Metin(string metin, double boyut = 12.5, bool kalin = false,
        TextAlignment hiza = TextAlignment.Left) => new()
    {
        Text = metin, FontFamily = Yazi, FontSize = boyut, TextWrapping = TextWrapping.Wrap, TextAlignment = hiza,
        Foreground = Brushes.Black, FontWeight = kalin ? FontWeights.Bold : FontWeights.Normal
    };

    /// <summary>
    /// Left text takes the star column and wraps. The right value takes an Auto column with
    /// wrapping off, so amounts stay on one line at the right edge.
    /// </summary>
    private static Grid Satir(string sol, string sag = "", bool kalin = false, double boyut = 12.5)
    {
        var satir = new Grid();
        satir.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var solda = Metin(sol, boyut, kalin);
        solda.Margin = new Thickness(0, 0, 6, 0);
        satir.Children.Add(solda);
        var sa = Metin(sag, boyut, kalin, TextAlignment.Right);
        sa.TextWrapping = TextWrapping.NoWrap;
        Grid.SetColumn(sa, 1);
        satir.Children.Add(sa);
        return satir;
    }

    private static Border Cizgi() => new()
    {
        BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 1, 0, 0), SnapsToDevicePixels = true,
        Height = 1, Margin = new Thickness(0, 5, 0, 5)
    };

    /// <summary>Kuryeye/mutfağa bırakılan not hemen göze çarpsın diye çerçeveli.</summary>
    private static Border NotKutusu(string metin) => new()
    {
        BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), Padding = new Thickness(4, 2, 4, 2),
        Margin = new Thickness(0, 2, 0, 0),
        Child = Metin(metin, 14, true)
    };

    /// <summary>
    /// The kitchen variant returns early. The bill and delivery variants share everything after
    /// that point, and the delivery variant only adds a customer block and its own wording.
    /// </summary>
    private static UIElement Govde(Uygulama app, Kayit a, string tur, string istasyon)
    {
        var yapı = new StackPanel();
        var kalemler = app.Kalemler("adisyon", a.Id);
        var kanal = Mp.Kanal(app, a.Tam("kanal_id"));
        var musteri = !a.Bos("musteri_id") ? app.Bul("musteri", a.Tam("musteri_id")) : null;
        // If the firma_adi setting comes back null, the application's own name is printed as the
        // company.
        var firma = app.Ayar("firma_adi", app.Tanim.Ad) ?? app.Tanim.Ad;
        var etiket = Mp.Etiket(app, a);

        // ---- Mutfak fişi: fiyat yok; hazır ya da servis edilmiş kalemler basılmaz, iptal edilen kalem
        // üstü çizili basılır.
        if (tur == "mutfak")
        {
            yapı.Children.Add(Metin(etiket, 24, true, TextAlignment.Center));
            yapı.Children.Add(Metin((kanal?.Metin("ad") ?? string.Empty) + " · "
                                    + a.Metin("no"), 15, hiza: TextAlignment.Center));
            yapı.Children.Add(Metin(Saat.Simdi.ToString("dd.MM.yyyy HH:mm", Inv) +
                           (a.Bos("garson_id") ? string.Empty : " · " + app.GorunumAdi("personel", a.Tam("garson_id"))), 12.5));
            yapı.Children.Add(Cizgi());
            // Counts the kitchen lines actually printed, so the "no pending items" message appears
            // only when every item was filtered out.
            var sayi = 0;
            foreach (var k in kalemler)
            {
                // Items with no kitchen status, or already ready or served, are skipped. When a
                // station is given, items from other stations are also dropped.
                if (k.Bos("mutfak_durumu") || k.Metin("mutfak_durumu") is "hazir" or "servis_edildi") continue;
                if (istasyon.Length > 0 && k.Metin("istasyon") != istasyon) continue;
                sayi++;
                // On the kitchen slip, cancelled items are still printed, struck through and
                // marked, so the kitchen can see what to stop.
                var iptal = !k.Bos("iptal");
                var kutu = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
                var baslik = Metin(Tr.SayiKisa(k["miktar"], 2) + " × " + app.GorunumAdi("urun", k.Tam("urun_id")) +
                                   (iptal ? " — İPTAL" : string.Empty), 17, true);
                if (iptal) baslik.TextDecorations = TextDecorations.Strikethrough;
                kutu.Children.Add(baslik);
                if (!k.Bos("secenek_metni")) kutu.Children.Add(NotKutusu(k.Metin("secenek_metni")));
                kutu.Children.Add(Metin(Mp.Etiketi(Mp.Istasyonlar, k.MetinVeyaNull("istasyon"), string.Empty), 11));
                yapı.Children.Add(kutu);
            }
            if (sayi == 0) yapı.Children.Add(Metin("Mutfakta bekleyen kalem yok.", 12.5));
            if (!a.Bos("musteri_notu"))
            {
                yapı.Children.Add(Cizgi());
                yapı.Children.Add(NotKutusu(a.Metin("musteri_notu")));
            }
            return yapı;
        }

        var paket = tur == "paket";
        yapı.Children.Add(Metin(firma, 15, true, TextAlignment.Center));
        var adres = app.Ayar("firma_adres", null);
        if (!string.IsNullOrWhiteSpace(adres)) yapı.Children.Add(Metin(adres!, 11, hiza: TextAlignment.Center));
        var tel = app.Ayar("firma_telefon", null);
        if (!string.IsNullOrWhiteSpace(tel)) yapı.Children.Add(Metin("Tel: " + Tr.TelefonBicim(tel!), 11, hiza: TextAlignment.Center));
        yapı.Children.Add(Cizgi());
        yapı.Children.Add(Satir(paket ? "PAKET " + etiket : etiket, a.Metin("no"), true));
        yapı.Children.Add(Satir(Tr.TarihSaatBicim(a["siparis_zamani"]), kanal?.Metin("ad") ?? string.Empty));
        if (!a.Bos("platform_siparis_no")) yapı.Children.Add(Satir("Platform no", a.Metin("platform_siparis_no"), true));
        if (paket)
        {
            yapı.Children.Add(Cizgi());
            if (musteri is not null)
            {
                yapı.Children.Add(Metin(musteri.Metin("ad_soyad"), 15, true, TextAlignment.Center));
                yapı.Children.Add(Metin(Tr.TelefonBicim(musteri.Metin("telefon")), 12.5, hiza: TextAlignment.Center));
            }

            // The order's own delivery address wins; otherwise the customer's saved address is
            // used, and with neither an empty line is printed.
            var adresMetin = a.Bos("teslim_adresi") ? musteri?.Metin("adres") ?? string.Empty
                : a.Metin("teslim_adresi");
            yapı.Children.Add(Metin(adresMetin, 12.5));
            if (musteri is not null && !musteri.Bos("adres_tarifi"))
                yapı.Children.Add(NotKutusu("Tarif: " + musteri.Metin("adres_tarifi")));
            if (!a.Bos("bolge_id")) yapı.Children.Add(Metin("Bölge: " + app.GorunumAdi("bolge", a.Tam("bolge_id")), 12.5));
            if (!a.Bos("kurye_id")) yapı.Children.Add(Metin("Kurye: " + app.GorunumAdi("personel", a.Tam("kurye_id")), 12.5));
        }

        // ---- Kalemler ----
        yapı.Children.Add(Cizgi());
        foreach (var k in kalemler)
        {
            // On the bill and delivery slips, cancelled items are left out completely, unlike on
            // the kitchen slip.
            if (!k.Bos("iptal")) continue;
            var ikram = !k.Bos("ikram");
            // The unit price includes the option surcharge. For example, a unit price of 50 plus a
            // 10 option gives "60 / adet" on the extra line below the item.
            var birimTutar = k.Ondalik("birim_fiyat") + k.Ondalik("secenek_tutari");
            yapı.Children.Add(Satir(Tr.SayiKisa(k["miktar"], 2) + " x " + app.GorunumAdi("urun", k.Tam("urun_id")),
                ikram ? "İKRAM" : Tr.ParaBicim(k["tutar"], string.Empty).Trim()));
            if (!k.Bos("secenek_metni")) yapı.Children.Add(Metin("  " + k.Metin("secenek_metni"), 11));
            // The per-unit line is printed only when the quantity is not exactly 1 and the item is
            // not complimentary, since a complimentary line shows İKRAM instead of an amount.
            if (k.Ondalik("miktar") != decimal.One && !ikram)
                yapı.Children.Add(Metin("  " + Tr.ParaBicim(birimTutar, string.Empty).Trim() + " / adet", 11));
        }

        yapı.Children.Add(Cizgi());
        yapı.Children.Add(Satir("Ara toplam", Tr.ParaBicim(a["ara_toplam"], "₺")));
        // Discount and delivery fee lines appear only when they are positive, so zero amounts add
        // no lines.
        if (a.Ondalik("indirim_tutari") > 0m) yapı.Children.Add(Satir("İndirim", "-" + Tr.ParaBicim(a["indirim_tutari"], "₺")));
        if (a.Ondalik("teslimat_ucreti") > 0m) yapı.Children.Add(Satir("Teslimat ücreti", Tr.ParaBicim(a["teslimat_ucreti"], "₺")));
        yapı.Children.Add(Satir("TOPLAM", Tr.ParaBicim(a["toplam"], "₺"), true, 15));
        yapı.Children.Add(Satir("İçindeki KDV", Tr.ParaBicim(a["kdv_tutari"], "₺"), boyut: 11));
        // Payments already made are listed oldest first, each under its method label; the raw
        // method text is used when no label is defined for it.
        foreach (var o in app.Listele("odeme", new Kosul { ["adisyon_id"] = a.Id }, "tarih ASC"))
            yapı.Children.Add(Satir(Mp.Etiketi(Mp.Yontemler, o.MetinVeyaNull("yontem"), o.Metin("yontem")),
                Tr.ParaBicim(o["tutar"], "₺"), boyut: 11));
        // Remainders of 0.009 or less count as settled. For example, 0.005 prints no amount-due
        // line, while 0.01 does.
        if (a.Ondalik("kalan") > 0.009m)
        {
            // Delivery orders show the remainder as collect-at-door, followed by the payment
            // method chosen for the delivery when one is set.
            yapı.Children.Add(Satir(paket ? "KAPIDA TAHSİL" : "ÖDENECEK", Tr.ParaBicim(a["kalan"], "₺"), true, 15));
            if (paket && !a.Bos("paket_odeme_sekli"))
                yapı.Children.Add(Metin(Mp.Etiketi(Mp.PaketOdeme, a.MetinVeyaNull("paket_odeme_sekli"), string.Empty),
                    12.5, hiza: TextAlignment.Center));
        }

        // ---- Alt bilgi ----
        yapı.Children.Add(Cizgi());
        yapı.Children.Add(Metin("BİLGİ FİŞİDİR — MALİ DEĞERİ YOKTUR", 11, true, TextAlignment.Center));
        yapı.Children.Add(Metin("Fiyatlarımıza KDV dahildir. Servis ücreti alınmaz; bahşiş isteğe bağlıdır.",
            11, hiza: TextAlignment.Center));
        // The WhatsApp reorder line is printed only on delivery slips, for a known customer whose
        // blacklist field is empty.
        if (paket && musteri is not null && musteri.Bos("kara_liste"))
            yapı.Children.Add(Metin("Bir sonraki siparişinizi WhatsApp'tan komisyonsuz verebilirsiniz: " +
                                     Tr.TelefonBicim(app.Ayar("firma_telefon", string.Empty) ?? string.Empty), 11, hiza: TextAlignment.Center));
        yapı.Children.Add(Metin("Afiyet olsun!", 11, hiza: TextAlignment.Center));
        return yapı;
    }
}
