// Üreticinin CY çatısının yerine geçen kod: renk paleti anahtarları ve koddan kurulan WPF teması.
namespace CY.Arayuz;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>Renk adını (kirmizi, mavi, ana…) temadaki kaynak anahtarına çevirir. WPF türü taşımaz.</summary>
public static class RenkPaleti
{
    internal static readonly string[] Adlar = ["kirmizi", "turuncu", "sari", "yesil", "turkuaz", "mavi", "mor", "pembe", "gri", "ana"];

    /// <summary>"Renk.mavi", "Renk.mavi.Zemin", "Renk.mavi.Metin"; bilinmeyen renk gri sayılır.</summary>
    public static string Anahtar(string renk, string? tur = null)
    {
        string ad = (renk ?? "").Trim().ToLowerInvariant();
        if (Array.IndexOf(Adlar, ad) < 0) ad = "gri";
        string? ek = (tur ?? "").Trim().ToLowerInvariant() switch
        {
            "zemin" => "Zemin",
            "metin" => "Metin",
            _ => null,
        };
        return ek is null ? "Renk." + ad : "Renk." + ad + "." + ek;
    }

    /// <summary>Bildirim / uyarı türünün rengi: hata, uyari, bilgi, basari.</summary>
    internal static string TurRengi(string? tur) => tur switch
    {
        "hata" => "kirmizi",
        "uyari" => "turuncu",
        "basari" => "yesil",
        _ => "mavi",
    };
}

/// <summary>Uygulama kaynaklarına konan tema: fırçalar, renk paleti, kart, düğme ve sekme stilleri.</summary>
internal static class Tema
{
    static readonly (string Ad, string Ana, string Zemin, string Metin)[] Renkler =
    [
        ("kirmizi", "#DC2626", "#FEE2E2", "#991B1B"),
        ("turuncu", "#EA580C", "#FFEDD5", "#9A3412"),
        ("sari", "#CA8A04", "#FEF9C3", "#854D0E"),
        ("yesil", "#16A34A", "#DCFCE7", "#166534"),
        ("turkuaz", "#0D9488", "#CCFBF1", "#115E59"),
        ("mavi", "#2563EB", "#DBEAFE", "#1E40AF"),
        ("mor", "#7C3AED", "#EDE9FE", "#5B21B6"),
        ("pembe", "#DB2777", "#FCE7F3", "#9D174D"),
        ("gri", "#6B7280", "#F3F4F6", "#374151"),
    ];

    internal static void Uygula(ResourceDictionary r, string markaRengi)
    {
        Color ana = Coz(markaRengi) ?? Color.FromRgb(0xB4, 0x44, 0x1C);
        var metin = Firca("#1F2328");
        var soluk = Firca("#6B7280");
        var cizgi = Firca("#E5E7EB");
        var baslik = Firca("#F3F4F6");
        var kart = Firca("#FFFFFF");
        var kartAlt = Firca("#F8F9FB");
        var vurgu = Firca(ana);
        r["TextBrush"] = metin;
        r["MutedBrush"] = soluk;
        r["LineBrush"] = cizgi;
        r["HeaderBrush"] = baslik;
        r["CardBrush"] = kart;
        r["CardAltBrush"] = kartAlt;
        r["AccentBrush"] = vurgu;
        r["ZeminBrush"] = Firca("#F4F5F7");

        foreach (var (ad, a, z, m) in Renkler)
        {
            r[RenkPaleti.Anahtar(ad)] = Firca(a);
            r[RenkPaleti.Anahtar(ad, "Zemin")] = Firca(z);
            r[RenkPaleti.Anahtar(ad, "Metin")] = Firca(m);
        }
        r[RenkPaleti.Anahtar("ana")] = vurgu;
        r[RenkPaleti.Anahtar("ana", "Zemin")] = Firca(Karistir(ana, Colors.White, 0.86));
        r[RenkPaleti.Anahtar("ana", "Metin")] = Firca(Karistir(ana, Colors.Black, 0.3));

        var kartStili = new Style(typeof(Border));
        kartStili.Setters.Add(new Setter(Border.BackgroundProperty, kart));
        kartStili.Setters.Add(new Setter(Border.BorderBrushProperty, cizgi));
        kartStili.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        kartStili.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10)));
        kartStili.Setters.Add(new Setter(Border.PaddingProperty, new Thickness(16)));
        r["Card"] = kartStili;

        r["SegmentToggle"] = SekmeStili(metin, soluk, kart, cizgi);

        var beyaz = Firca(Colors.White);
        var seffaf = Brushes.Transparent;
        var normal = new Thickness(14, 7, 14, 7);
        r["Buton.ana"] = ButonStili(vurgu, beyaz, vurgu, Firca(Karistir(ana, Colors.Black, 0.12)), normal);
        r["Buton.ikincil"] = ButonStili(kart, metin, cizgi, baslik, normal);
        r["Buton.hayalet"] = ButonStili(seffaf, vurgu, seffaf, baslik, new Thickness(12, 7, 12, 7));
        r["Buton.basari"] = ButonStili(Firca("#16A34A"), beyaz, Firca("#16A34A"), Firca("#15803D"), normal);
        r["Buton.tehlike"] = ButonStili(Firca("#DC2626"), beyaz, Firca("#DC2626"), Firca("#B91C1C"), normal);
        r["Buton.baglanti"] = ButonStili(seffaf, vurgu, seffaf, seffaf, new Thickness(0), minYukseklik: 0, baglanti: true);
        r["Buton.simge"] = ButonStili(seffaf, soluk, seffaf, baslik, new Thickness(6), minYukseklik: 0);
        r["Buton.nav"] = ButonStili(seffaf, metin, seffaf, baslik, new Thickness(12, 7, 12, 7), nav: true);
    }

    /// <summary>Köşesi yuvarlatılmış düğme şablonu; üzerine gelince zemin değişir, basılınca ve kapalıyken soluklaşır.</summary>
    static Style ButonStili(Brush zemin, Brush yazi, Brush kenar, Brush uzerinde, Thickness dolgu, double minYukseklik = 32, bool baglanti = false, bool nav = false)
    {
        var kutu = new FrameworkElementFactory(typeof(Border), "kutu");
        kutu.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
        kutu.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        kutu.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        kutu.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        kutu.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var icerik = new FrameworkElementFactory(typeof(ContentPresenter), "icerik");
        icerik.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        icerik.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        icerik.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        kutu.AppendChild(icerik);

        var sablon = new ControlTemplate(typeof(Button)) { VisualTree = kutu };
        sablon.Triggers.Add(new Trigger { Property = ButtonBase.IsPressedProperty, Value = true, Setters = { new Setter(UIElement.OpacityProperty, 0.8, "kutu") } });
        sablon.Triggers.Add(new Trigger { Property = UIElement.IsEnabledProperty, Value = false, Setters = { new Setter(UIElement.OpacityProperty, 0.45, "kutu") } });

        var s = new Style(typeof(Button));
        s.Setters.Add(new Setter(Control.TemplateProperty, sablon));
        s.Setters.Add(new Setter(Control.BackgroundProperty, zemin));
        s.Setters.Add(new Setter(Control.ForegroundProperty, yazi));
        s.Setters.Add(new Setter(Control.BorderBrushProperty, kenar));
        s.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(baglanti ? 0 : 1)));
        s.Setters.Add(new Setter(Control.PaddingProperty, dolgu));
        s.Setters.Add(new Setter(Control.FontSizeProperty, 13.0));
        s.Setters.Add(new Setter(Control.FontWeightProperty, baglanti || nav ? FontWeights.Normal : FontWeights.SemiBold));
        s.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, minYukseklik));
        s.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
        s.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, nav ? HorizontalAlignment.Stretch : HorizontalAlignment.Left));
        s.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, nav ? HorizontalAlignment.Left : HorizontalAlignment.Center));
        s.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        s.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
        s.Triggers.Add(new Trigger { Property = UIElement.IsMouseOverProperty, Value = true, Setters = { new Setter(Control.BackgroundProperty, uzerinde) } });
        if (baglanti)
            s.Triggers.Add(new Trigger { Property = UIElement.IsMouseOverProperty, Value = true, Setters = { new Setter(UIElement.OpacityProperty, 0.75) } });
        return s;
    }

    /// <summary>Sekme çubuğundaki seçmeli düğme: seçili olan kart zeminiyle ve kalın yazıyla görünür.</summary>
    static Style SekmeStili(Brush metin, Brush soluk, Brush kart, Brush cizgi)
    {
        var kutu = new FrameworkElementFactory(typeof(Border), "kutu");
        kutu.SetValue(Border.CornerRadiusProperty, new CornerRadius(7));
        kutu.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        kutu.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        kutu.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        kutu.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var icerik = new FrameworkElementFactory(typeof(ContentPresenter));
        icerik.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        icerik.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        kutu.AppendChild(icerik);
        var sablon = new ControlTemplate(typeof(RadioButton)) { VisualTree = kutu };

        var s = new Style(typeof(RadioButton));
        s.Setters.Add(new Setter(Control.TemplateProperty, sablon));
        s.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        s.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
        s.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        s.Setters.Add(new Setter(Control.ForegroundProperty, soluk));
        s.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(12, 5, 12, 5)));
        s.Setters.Add(new Setter(Control.FontSizeProperty, 13.0));
        s.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
        s.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
        s.Triggers.Add(new Trigger { Property = UIElement.IsMouseOverProperty, Value = true, Setters = { new Setter(Control.ForegroundProperty, metin) } });
        s.Triggers.Add(new Trigger
        {
            Property = ToggleButton.IsCheckedProperty,
            Value = true,
            Setters =
            {
                new Setter(Control.BackgroundProperty, kart),
                new Setter(Control.BorderBrushProperty, cizgi),
                new Setter(Control.ForegroundProperty, metin),
                new Setter(Control.FontWeightProperty, FontWeights.SemiBold),
            },
        });
        return s;
    }

    internal static Color? Coz(string? renk)
    {
        if (string.IsNullOrWhiteSpace(renk)) return null;
        string s = renk.Trim().TrimStart('#');
        if (s.Length != 6 || !int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int d)) return null;
        return Color.FromRgb((byte)(d >> 16), (byte)(d >> 8), (byte)d);
    }

    static Color Karistir(Color a, Color b, double oran) => Color.FromRgb(
        (byte)Math.Round(a.R + (b.R - a.R) * oran),
        (byte)Math.Round(a.G + (b.G - a.G) * oran),
        (byte)Math.Round(a.B + (b.B - a.B) * oran));

    static SolidColorBrush Firca(string hex) => Firca(Coz(hex) ?? Colors.Black);

    static SolidColorBrush Firca(Color c)
    {
        var f = new SolidColorBrush(c);
        f.Freeze();
        return f;
    }
}
