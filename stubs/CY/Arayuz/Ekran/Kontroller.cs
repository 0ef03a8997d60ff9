// Üreticinin CY çatısının yerine geçen kod: Ui'nin döndürdüğü WPF öğeleri (yığın, alanlar, simge, ızgara).
namespace CY.Arayuz;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CY.Veri;

/// <summary>Öğeleri alt alta ya da yan yana, aralarında sabit boşlukla dizen yığın.</summary>
public class Yigin : StackPanel
{
    double aralik;

    /// <summary>Görünen iki öğe arasındaki boşluk.</summary>
    public double Aralik
    {
        get => aralik;
        set { aralik = Math.Max(0, value); InvalidateMeasure(); }
    }

    protected override Size MeasureOverride(Size sinir)
    {
        bool dikey = Orientation == Orientation.Vertical;
        var cocukSiniri = dikey ? new Size(sinir.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, sinir.Height);
        double boy = 0, en = 0;
        int sayi = 0;
        foreach (UIElement? c in InternalChildren)
        {
            if (c is null) continue;
            c.Measure(cocukSiniri);
            if (c.Visibility == Visibility.Collapsed) continue;
            boy += dikey ? c.DesiredSize.Height : c.DesiredSize.Width;
            en = Math.Max(en, dikey ? c.DesiredSize.Width : c.DesiredSize.Height);
            sayi++;
        }
        boy += Math.Max(0, sayi - 1) * aralik;
        return dikey ? new Size(en, boy) : new Size(boy, en);
    }

    protected override Size ArrangeOverride(Size alan)
    {
        bool dikey = Orientation == Orientation.Vertical;
        double konum = 0;
        bool ilk = true;
        foreach (UIElement? c in InternalChildren)
        {
            if (c is null) continue;
            if (c.Visibility == Visibility.Collapsed) { c.Arrange(new Rect()); continue; }
            if (!ilk) konum += aralik;
            ilk = false;
            if (dikey)
            {
                c.Arrange(new Rect(0, konum, alan.Width, c.DesiredSize.Height));
                konum += c.DesiredSize.Height;
            }
            else
            {
                c.Arrange(new Rect(konum, 0, c.DesiredSize.Width, alan.Height));
                konum += c.DesiredSize.Width;
            }
        }
        return alan;
    }
}

/// <summary>Öğeleri eşit genişlikte sütunlara dizer; dar alanda sütun sayısı en küçük genişliğe göre azalır.</summary>
internal sealed class IzgaraPaneli : Panel
{
    public int Kolon { get; init; } = 3;
    public double Aralik { get; init; } = 12;
    public double MinGenislik { get; init; }

    int SutunSayisi(double genislik)
    {
        int n = Math.Max(1, Kolon);
        if (MinGenislik > 0 && !double.IsInfinity(genislik))
            n = Math.Clamp((int)Math.Floor((genislik + Aralik) / (MinGenislik + Aralik)), 1, n);
        return n;
    }

    List<UIElement> Gorunenler() => InternalChildren.Cast<UIElement>().Where(c => c is not null && c.Visibility != Visibility.Collapsed).ToList();

    protected override Size MeasureOverride(Size sinir)
    {
        var ogeler = Gorunenler();
        foreach (UIElement c in InternalChildren)
            if (c is not null && c.Visibility == Visibility.Collapsed) c.Measure(new Size(0, 0));
        int n = SutunSayisi(sinir.Width);
        double hucre = double.IsInfinity(sinir.Width) ? double.PositiveInfinity : Math.Max(0, (sinir.Width - (n - 1) * Aralik) / n);
        double enGenis = 0, toplam = 0;
        for (int i = 0; i < ogeler.Count; i += n)
        {
            double satir = 0;
            for (int j = i; j < Math.Min(i + n, ogeler.Count); j++)
            {
                ogeler[j].Measure(new Size(hucre, double.PositiveInfinity));
                satir = Math.Max(satir, ogeler[j].DesiredSize.Height);
                enGenis = Math.Max(enGenis, ogeler[j].DesiredSize.Width);
            }
            toplam += satir + (i > 0 ? Aralik : 0);
        }
        double genislik = double.IsInfinity(sinir.Width) ? enGenis * n + (n - 1) * Aralik : sinir.Width;
        return new Size(genislik, toplam);
    }

    protected override Size ArrangeOverride(Size alan)
    {
        var ogeler = Gorunenler();
        foreach (UIElement c in InternalChildren)
            if (c is not null && c.Visibility == Visibility.Collapsed) c.Arrange(new Rect());
        int n = SutunSayisi(alan.Width);
        double hucre = Math.Max(0, (alan.Width - (n - 1) * Aralik) / n);
        double y = 0;
        for (int i = 0; i < ogeler.Count; i += n)
        {
            int son = Math.Min(i + n, ogeler.Count);
            double satir = 0;
            for (int j = i; j < son; j++) satir = Math.Max(satir, ogeler[j].DesiredSize.Height);
            for (int j = i; j < son; j++)
                ogeler[j].Arrange(new Rect((j - i) * (hucre + Aralik), y, hucre, satir));
            y += satir + Aralik;
        }
        return alan;
    }
}

/// <summary>Ui.Tablo'nun döndürdüğü tablo kabı.</summary>
public class TabloGorunumu : Border { }

/// <summary>Etiketli açılır liste.</summary>
public class SecimAlani : StackPanel
{
    public ComboBox Kutu { get; } = new() { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center };
    internal TextBlock Hata { get; } = AlanKurucu.HataYazisi();

    /// <summary>Seçili öğenin değeri; seçim yoksa null.</summary>
    public string? SeciliDeger => (Kutu.SelectedItem as ComboBoxItem)?.Tag as string;
    public event EventHandler? Degisti;
    internal void Bildir() => Degisti?.Invoke(this, EventArgs.Empty);
}

/// <summary>Etiketli metin kutusu; zorunlu işareti, yer tutucu yazı ve hata satırıyla.</summary>
public class MetinAlani : StackPanel
{
    public TextBox Kutu { get; } = new() { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(6, 3, 6, 3) };
    internal TextBlock Hata { get; } = AlanKurucu.HataYazisi();
    public string Deger => Kutu.Text;

    /// <summary>Alanın altına hata yazar; null ya da boş mesaj hatayı temizler.</summary>
    public void HataGoster(string? mesaj) => AlanKurucu.HataYaz(Hata, Kutu, mesaj);
}

/// <summary>Türkçe yazılan tutarı (1.234,50) çözen para kutusu.</summary>
public class ParaAlani : StackPanel
{
    public TextBox Kutu { get; } = new() { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right, Padding = new Thickness(6, 3, 6, 3) };
    internal TextBlock Hata { get; } = AlanKurucu.HataYazisi();

    /// <summary>Kutudaki tutar; boş ya da çözülemeyen yazıda null.</summary>
    public decimal? Deger => string.IsNullOrWhiteSpace(Kutu.Text) ? null : Tr.SayiCoz(Kutu.Text.Replace("₺", "").Replace("TL", "").Trim());

    public void HataGoster(string mesaj) => AlanKurucu.HataYaz(Hata, Kutu, mesaj);
}

/// <summary>Etiketli tarih seçici.</summary>
public class TarihAlani : StackPanel
{
    public DatePicker Secici { get; } = new() { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center };
    public DateTime? Deger => Secici.SelectedDate;
}

/// <summary>Açık / kapalı anahtarı.</summary>
public class OnayAlani : StackPanel
{
    public CheckBox Kutu { get; } = new() { VerticalContentAlignment = VerticalAlignment.Center };
    public bool Deger => Kutu.IsChecked == true;
}

/// <summary>Adıyla çizilen simge (Segoe MDL2 Assets / Segoe UI Symbol karakteri).</summary>
public class Simge : FrameworkElement
{
    public static readonly DependencyProperty RenkProperty = DependencyProperty.Register("Renk", typeof(Brush), typeof(Simge),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>Renk verilmezse yazı rengi (kalıtılan Foreground) kullanılır.</summary>
    public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(Simge),
        new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));

    static readonly FontFamily Yazitipi = new("Segoe MDL2 Assets, Segoe UI Symbol, Segoe UI Emoji, Segoe UI");

    string ad = "";
    double boyut = 14;

    public Brush? Renk
    {
        get => (Brush?)GetValue(RenkProperty);
        set => SetValue(RenkProperty, value);
    }

    public string Ad
    {
        get => ad;
        set { ad = value ?? ""; InvalidateVisual(); }
    }

    public double Boyut
    {
        get => boyut;
        set { boyut = Math.Max(1, value); InvalidateMeasure(); InvalidateVisual(); }
    }

    protected override Size MeasureOverride(Size sinir) => new(boyut, boyut);

    protected override void OnRender(DrawingContext dc)
    {
        string karakter = Karakter(ad);
        if (karakter.Length == 0) return;
        Brush firca = Renk ?? (Brush)GetValue(ForegroundProperty) ?? Brushes.Black;
        var yazi = new FormattedText(karakter, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(Yazitipi, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), boyut, firca,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
        dc.DrawText(yazi, new Point((RenderSize.Width - yazi.Width) / 2, (RenderSize.Height - yazi.Height) / 2));
    }

    /// <summary>Simge adının karakteri; bilinmeyen adda adın ilk harfi.</summary>
    internal static string Karakter(string ad) => ad switch
    {
        "alev" => char.ConvertFromUtf32(0x1F525),
        "ara" => "\uE721",
        "arac" => "\uE804",
        "artis" => "\u2197",
        "asagi" => "\uE70D",
        "canta" => "\uE7BF",
        "cuzdan" => char.ConvertFromUtf32(0x1F45B),
        "dunya" => "\uE909",
        "duzenle" => "\uE70F",
        "ekle" => "\uE710",
        "etiket" => "\uE8EC",
        "filtre" => "\uE71C",
        "fis" => "\uE8A5",
        "gelen" => char.ConvertFromUtf32(0x1F4E5),
        "gonder" => "\uE724",
        "grafik" => char.ConvertFromUtf32(0x1F4CA),
        "harita" => "\uE707",
        "hesap" => "\uE8EF",
        "ileri" => "\uE76C",
        "geri" => "\uE72B",
        "indir" => "\uE896",
        "izgara" => "\uE80A",
        "kalp" => "\uEB51",
        "kamyon" => char.ConvertFromUtf32(0x1F69A),
        "kapat" => "\uE711",
        "kart" => "\uE8C7",
        "kaydet" => "\uE74E",
        "kilit" => "\uE72E",
        "kitap" => "\uE736",
        "kullanici" => "\uE77B",
        "onay" => "\uE930",
        "para" => "\u20BA",
        "pdf" => "\uE8A5",
        "saat" => "\uE823",
        "sil" => "\uE74D",
        "tik" => "\uE73E",
        "uyari" => "\uE7BA",
        "bilgi" => "\uE946",
        "whatsapp" => "\uE8BD",
        "yazdir" => "\uE749",
        "yemek" => char.ConvertFromUtf32(0x1F374),
        "yenile" => "\uE72C",
        "yuzde" => "%",
        "ev" => "\uE80F",
        "cikis" => "\uE7E8",
        _ => ad.Length > 0 ? ad[..1].ToUpper(CultureInfo.GetCultureInfo("tr-TR")) : "",
    };
}

/// <summary>Alan öğelerinin ortak parçaları: etiket, zorunlu işareti, yer tutucu ve hata satırı.</summary>
internal static class AlanKurucu
{
    internal static TextBlock HataYazisi()
    {
        var t = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed, Margin = new Thickness(0, 3, 0, 0) };
        t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar("kirmizi"));
        return t;
    }

    internal static void HataYaz(TextBlock hata, Control? kutu, string? mesaj)
    {
        bool var = !string.IsNullOrWhiteSpace(mesaj);
        hata.Text = mesaj ?? "";
        hata.Visibility = var ? Visibility.Visible : Visibility.Collapsed;
        if (kutu is null) return;
        if (var) kutu.SetResourceReference(Control.BorderBrushProperty, RenkPaleti.Anahtar("kirmizi"));
        else kutu.ClearValue(Control.BorderBrushProperty);
    }

    /// <summary>Etiketi (varsa, zorunluysa yıldızlı), denetimi ve hata satırını kaba dizer.</summary>
    internal static void Kur(Panel kap, string? etiket, bool zorunlu, UIElement denetim, TextBlock? hata)
    {
        if (!string.IsNullOrEmpty(etiket))
        {
            var t = new TextBlock { FontSize = 12.5, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4), TextWrapping = TextWrapping.Wrap };
            t.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            t.Inlines.Add(new Run(etiket));
            if (zorunlu)
            {
                var yildiz = new Run(" *");
                yildiz.SetResourceReference(TextElement.ForegroundProperty, RenkPaleti.Anahtar("kirmizi"));
                t.Inlines.Add(yildiz);
            }
            kap.Children.Add(t);
        }
        kap.Children.Add(denetim);
        if (hata is not null) kap.Children.Add(hata);
    }

    /// <summary>Metin kutusu boşken üstünde soluk yer tutucu yazı gösterir.</summary>
    internal static UIElement YerTutucu(TextBox kutu, string? yazi)
    {
        if (string.IsNullOrEmpty(yazi)) return kutu;
        var ipucu = YerTutucuYazisi(yazi, kutu.AcceptsReturn);
        ipucu.Visibility = kutu.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        kutu.TextChanged += (_, _) => ipucu.Visibility = kutu.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        var g = new Grid();
        g.Children.Add(kutu);
        g.Children.Add(ipucu);
        return g;
    }

    /// <summary>Açılır liste boşken (seçim yokken) üstünde soluk yer tutucu yazı gösterir.</summary>
    internal static UIElement YerTutucu(ComboBox kutu, string? yazi)
    {
        if (string.IsNullOrEmpty(yazi)) return kutu;
        var ipucu = YerTutucuYazisi(yazi, false);
        ipucu.Visibility = kutu.SelectedIndex < 0 ? Visibility.Visible : Visibility.Collapsed;
        kutu.SelectionChanged += (_, _) => ipucu.Visibility = kutu.SelectedIndex < 0 ? Visibility.Visible : Visibility.Collapsed;
        var g = new Grid();
        g.Children.Add(kutu);
        g.Children.Add(ipucu);
        return g;
    }

    static TextBlock YerTutucuYazisi(string yazi, bool cokSatir)
    {
        var t = new TextBlock
        {
            Text = yazi,
            IsHitTestVisible = false,
            VerticalAlignment = cokSatir ? VerticalAlignment.Top : VerticalAlignment.Center,
            Margin = new Thickness(9, cokSatir ? 6 : 0, 28, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        return t;
    }
}
