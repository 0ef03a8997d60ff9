// Üreticinin CY çatısının yerine geçen kod: sayfaların istediği WPF öğelerini kuran fabrika (Ui).
namespace CY.Arayuz;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;

/// <summary>Sayfaların kullandığı öğeler: yığınlar, yazılar, kartlar, tablolar, düğmeler, form alanları.</summary>
public static class Ui
{
    static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly string[] ButonStilleri = ["ana", "ikincil", "hayalet", "basari", "tehlike", "baglanti"];

    public static Yigin Dikey(double aralik, params UIElement[] ogeler) => UiYardim.YiginKur(Orientation.Vertical, aralik, ogeler);

    public static Yigin Yatay(double aralik, params UIElement[] ogeler) => UiYardim.YiginKur(Orientation.Horizontal, aralik, ogeler);

    /// <summary>Öğeleri en çok <paramref name="kolon"/> eşit sütuna dizer; sütun <paramref name="minGenislik"/>'ten daralmaz.</summary>
    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int kolon = 3, double aralik = 12, double minGenislik = 0)
    {
        var p = new IzgaraPaneli { Kolon = kolon, Aralik = aralik, MinGenislik = minGenislik };
        foreach (UIElement o in ogeler)
            if (o is not null) p.Children.Add(o);
        return p;
    }

    /// <summary>Sayı kutucuğu: renkli simge, başlık, büyük değer ve alt not.</summary>
    public static UIElement Istatistik(string baslik, string deger, string ikon, string? renk = null, string? alt = null)
    {
        string r = string.IsNullOrEmpty(renk) ? "ana" : renk;
        var rozet = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(19),
            VerticalAlignment = VerticalAlignment.Top,
            Child = UiYardim.SimgeKur(ikon, 17, RenkPaleti.Anahtar(r)),
        };
        rozet.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(r, "Zemin"));

        var degerYazisi = Yazi(deger, boyut: 20, kalin: true);
        degerYazisi.TextTrimming = TextTrimming.CharacterEllipsis;
        var yazilar = Dikey(2, Yazi(baslik, true, 12, false, true), degerYazisi);
        if (!string.IsNullOrEmpty(alt)) yazilar.Children.Add(Yazi(alt, true, 11.5, false, true));

        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.Children.Add(rozet);
        Grid.SetColumn(yazilar, 2);
        g.Children.Add(yazilar);

        var kart = new Border { Child = g };
        kart.SetResourceReference(FrameworkElement.StyleProperty, "Card");
        kart.Padding = new Thickness(14);
        return kart;
    }

    /// <summary>Solunda renk şeridi, ortada başlık ve alt satır, sağda bir öğe olan liste satırı.</summary>
    public static UIElement ListeOgesi(string baslik, string alt, string renk, UIElement sag)
    {
        var serit = new Border { Width = 4, CornerRadius = new CornerRadius(2), Margin = new Thickness(0, 2, 10, 2) };
        serit.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk));
        var orta = Dikey(2, Yazi(baslik, kalin: true, kaydir: true));
        if (!string.IsNullOrEmpty(alt)) orta.Children.Add(Yazi(alt, true, 12, false, true));

        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.Children.Add(serit);
        Grid.SetColumn(orta, 1);
        g.Children.Add(orta);
        if (sag is not null)
        {
            if (sag is FrameworkElement f)
            {
                f.VerticalAlignment = VerticalAlignment.Center;
                f.Margin = new Thickness(10, 0, 0, 0);
            }
            Grid.SetColumn(sag, 2);
            g.Children.Add(sag);
        }

        var satir = new Border { Child = g, Padding = new Thickness(0, 8, 0, 8), BorderThickness = new Thickness(0, 0, 0, 1) };
        satir.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return satir;
    }

    /// <summary>Düz yazı: ikincil = soluk renk, kaydir = satır kaydırma.</summary>
    public static TextBlock Yazi(string metin, bool ikincil = false, double boyut = 13, bool kalin = false, bool kaydir = false)
    {
        var t = new TextBlock
        {
            Text = metin ?? "",
            FontSize = boyut,
            FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = kaydir ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = kaydir ? TextTrimming.None : TextTrimming.CharacterEllipsis,
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, ikincil ? "MutedBrush" : "TextBrush");
        return t;
    }

    /// <summary>Bölüm içi küçük, büyük harfli, soluk ara başlık.</summary>
    public static UIElement UstBaslik(string metin)
    {
        var t = new TextBlock
        {
            Text = (metin ?? "").ToUpper(TrKultur),
            FontSize = 11.5,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 0),
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        return t;
    }

    /// <summary>Başlıklı bölüm.</summary>
    public static UIElement Bolum(string baslik, UIElement icerik) => Dikey(10, Baslik(baslik, 3), icerik);

    /// <summary>
    /// Tablo: sütun genişlikleri "*", "2*", "Auto" ya da piksel; hücreler yazı ya da öğe; isteğe bağlı toplam satırı,
    /// satıra tıklayınca <paramref name="secim"/>(sıra), satır yoksa <paramref name="bosMesaj"/>.
    /// </summary>
    public static TabloGorunumu Tablo(IReadOnlyList<TabloSutunu> sutunlar, IEnumerable<object?[]> satirlar, object?[]? toplam = null, Action<int>? secim = null, string? bosMesaj = null, bool baslikGoster = true)
        => UiYardim.TabloKur(sutunlar, satirlar.ToList(), toplam, secim, bosMesaj, baslikGoster, null, false);

    /// <summary>Düğme; stil ana, ikincil, hayalet, basari, tehlike ya da baglanti; isteğe bağlı simge ve ipucu.</summary>
    public static Button Buton(string metin, string stil, string? ikon, Action tikla, string? ipucu = null)
    {
        object icerik = metin;
        if (!string.IsNullOrEmpty(ikon))
        {
            var s = UiYardim.SimgeKur(ikon, 14, null);
            s.VerticalAlignment = VerticalAlignment.Center;
            var yan = new StackPanel { Orientation = Orientation.Horizontal };
            yan.Children.Add(s);
            if (!string.IsNullOrEmpty(metin))
            {
                s.Margin = new Thickness(0, 0, 7, 0);
                yan.Children.Add(new TextBlock { Text = metin, VerticalAlignment = VerticalAlignment.Center });
            }
            icerik = yan;
        }
        var b = new Button { Content = icerik };
        if (!string.IsNullOrEmpty(ipucu)) b.ToolTip = ipucu;
        b.SetResourceReference(FrameworkElement.StyleProperty, "Buton." + (Array.IndexOf(ButonStilleri, stil) >= 0 ? stil : "ikincil"));
        b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>Türüne (hata, uyari, bilgi, basari) göre renklenen uyarı kutusu.</summary>
    public static Border Uyari(string metin, string tur = "uyari")
    {
        string r = RenkPaleti.TurRengi(tur);
        var simge = UiYardim.SimgeKur(tur switch { "basari" => "onay", "bilgi" => "bilgi", _ => "uyari" }, 15, RenkPaleti.Anahtar(r));
        simge.VerticalAlignment = VerticalAlignment.Top;
        simge.Margin = new Thickness(0, 1, 10, 0);
        var yazi = new TextBlock { Text = metin ?? "", TextWrapping = TextWrapping.Wrap, FontSize = 13 };
        yazi.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(r, "Metin"));

        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.Children.Add(simge);
        Grid.SetColumn(yazi, 1);
        g.Children.Add(yazi);

        var b = new Border { CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Padding = new Thickness(12, 10, 12, 10), Child = g };
        b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(r, "Zemin"));
        b.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(r));
        return b;
    }

    /// <summary>Küçük, soluk, kayan açıklama yazısı.</summary>
    public static TextBlock Ipucu(string metin)
    {
        var t = new TextBlock { Text = metin ?? "", FontSize = 12, TextWrapping = TextWrapping.Wrap };
        t.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        return t;
    }

    /// <summary>Renkli hap; notr = yalnız kenarı renkli.</summary>
    public static UIElement Rozet(string metin, string renk, bool notr = false)
    {
        var t = new TextBlock { Text = metin ?? "", FontSize = 11.5, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var b = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2, 8, 2),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Child = t,
        };
        if (notr)
        {
            b.Background = Brushes.Transparent;
            b.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        }
        else
        {
            b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
            b.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        }
        return b;
    }

    /// <summary>Etiketli tarih seçici.</summary>
    public static TarihAlani Tarih(string? etiket, DateTime? deger)
    {
        var a = new TarihAlani();
        a.Secici.SelectedDate = deger?.Date;
        AlanKurucu.Kur(a, etiket, false, a.Secici, null);
        return a;
    }

    /// <summary>Kart: "Card" stilli kutu; isteğe bağlı başlık ve sağ üstte bir öğe.</summary>
    public static UIElement Kart(UIElement icerik, string? baslik = null, UIElement? sagUst = null)
    {
        var kart = new Border();
        kart.SetResourceReference(FrameworkElement.StyleProperty, "Card");
        if (string.IsNullOrEmpty(baslik) && sagUst is null)
        {
            kart.Child = icerik;
            return kart;
        }
        var ust = new Grid();
        ust.ColumnDefinitions.Add(new ColumnDefinition());
        ust.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        if (!string.IsNullOrEmpty(baslik)) ust.Children.Add(Baslik(baslik, 3));
        if (sagUst is not null)
        {
            if (sagUst is FrameworkElement f)
            {
                f.VerticalAlignment = VerticalAlignment.Center;
                f.Margin = new Thickness(12, 0, 0, 0);
            }
            Grid.SetColumn(sagUst, 1);
            ust.Children.Add(sagUst);
        }
        kart.Child = Dikey(12, ust, icerik);
        return kart;
    }

    /// <summary>Etiketli açılır liste; <paramref name="degisti"/> ve SecimAlani.Degisti seçim değişince çağrılır.</summary>
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> secenekler, string? secili = null, string? placeholder = null, bool bosSecilebilir = false, string? ipucu = null, Action<string?>? degisti = null)
    {
        var a = new SecimAlani();
        if (bosSecilebilir) a.Kutu.Items.Add(new ComboBoxItem { Content = placeholder ?? "—", Tag = null });
        foreach (SecimOgesi o in secenekler)
        {
            var oge = new ComboBoxItem { Content = o.Metin, Tag = o.Deger };
            a.Kutu.Items.Add(oge);
            if (secili is not null && o.Deger == secili) a.Kutu.SelectedItem = oge;
        }
        if (bosSecilebilir && a.Kutu.SelectedIndex < 0) a.Kutu.SelectedIndex = 0;
        if (!string.IsNullOrEmpty(ipucu)) a.Kutu.ToolTip = ipucu;
        a.Kutu.SelectionChanged += (_, _) =>
        {
            degisti?.Invoke(a.SeciliDeger);
            a.Bildir();
        };
        AlanKurucu.Kur(a, etiket, false, AlanKurucu.YerTutucu(a.Kutu, bosSecilebilir ? null : placeholder), a.Hata);
        return a;
    }

    /// <summary>Anahtar → yazı çiftlerinden açılır liste.</summary>
    public static SecimAlani Secim(string? etiket, IReadOnlyList<KeyValuePair<string, string>> secenekler, string? secili = null)
        => Secim(etiket, secenekler.Select(kv => new SecimOgesi(kv.Key, kv.Value)), secili);

    /// <summary>Basit sütun grafiği; bicim "para" ya da "yuzde" değer etiketlerini biçimler.</summary>
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk)
    {
        var liste = veri.ToList();
        if (liste.Count == 0) return Bos("Gösterilecek veri yok.", "grafik");
        double enBuyuk = liste.Max(v => double.IsFinite(v.Deger) ? v.Deger : 0);
        if (enBuyuk <= 0) enBuyuk = 1;
        double alan = Math.Max(20, yukseklik - 44);

        var g = new Grid { Height = Math.Max(64, yukseklik) };
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(alan) });
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            double d = double.IsFinite(deger) ? Math.Max(0, deger) : 0;
            string yazi = UiYardim.SayiBicimle(deger, bicim);
            g.ColumnDefinitions.Add(new ColumnDefinition());

            var ust = Yazi(yazi, true, 11);
            ust.HorizontalAlignment = HorizontalAlignment.Center;
            ust.Margin = new Thickness(0, 0, 0, 3);
            Grid.SetColumn(ust, i);
            g.Children.Add(ust);

            var cubuk = new Border
            {
                Height = alan * d / enBuyuk,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(4, 0, 4, 0),
                CornerRadius = new CornerRadius(4, 4, 0, 0),
                ToolTip = etiket + ": " + yazi,
            };
            cubuk.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk));
            Grid.SetRow(cubuk, 1);
            Grid.SetColumn(cubuk, i);
            g.Children.Add(cubuk);

            var alt = Yazi(etiket, true, 11);
            alt.HorizontalAlignment = HorizontalAlignment.Center;
            alt.Margin = new Thickness(0, 4, 0, 0);
            Grid.SetRow(alt, 2);
            Grid.SetColumn(alt, i);
            g.Children.Add(alt);
        }
        var taban = new Border { Height = 1, VerticalAlignment = VerticalAlignment.Bottom };
        taban.SetResourceReference(Border.BackgroundProperty, "LineBrush");
        Grid.SetRow(taban, 1);
        Grid.SetColumnSpan(taban, liste.Count);
        g.Children.Add(taban);
        return g;
    }

    /// <summary>Boş durum: büyük soluk simge, mesaj ve isteğe bağlı bir eylem.</summary>
    public static UIElement Bos(string mesaj, string ikon, UIElement? eylem = null)
    {
        var simge = UiYardim.SimgeKur(ikon, 34, "MutedBrush");
        simge.HorizontalAlignment = HorizontalAlignment.Center;
        var yazi = new TextBlock { Text = mesaj ?? "", TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, MaxWidth = 460, FontSize = 13.5 };
        yazi.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        var y = Dikey(12, simge, yazi);
        y.HorizontalAlignment = HorizontalAlignment.Center;
        if (eylem is not null)
        {
            if (eylem is FrameworkElement f) f.HorizontalAlignment = HorizontalAlignment.Center;
            y.Children.Add(eylem);
        }
        return new Border { Padding = new Thickness(24), Child = y };
    }

    /// <summary>Etiketli metin kutusu.</summary>
    public static MetinAlani Metin(string? etiket = null, string? deger = null, string? placeholder = null, bool zorunlu = false)
    {
        var a = new MetinAlani();
        a.Kutu.Text = deger ?? "";
        AlanKurucu.Kur(a, etiket, zorunlu, AlanKurucu.YerTutucu(a.Kutu, placeholder), a.Hata);
        return a;
    }

    /// <summary>Çok satırlı, etiketli metin kutusu.</summary>
    public static MetinAlani UzunMetin(string etiket)
    {
        var a = new MetinAlani();
        a.Kutu.AcceptsReturn = true;
        a.Kutu.TextWrapping = TextWrapping.Wrap;
        a.Kutu.MinHeight = 72;
        a.Kutu.VerticalContentAlignment = VerticalAlignment.Top;
        a.Kutu.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        AlanKurucu.Kur(a, etiket, false, a.Kutu, a.Hata);
        return a;
    }

    /// <summary>Etiketli para kutusu; yazılan Türkçe tutar Deger'de decimal olarak okunur.</summary>
    public static ParaAlani Para(string etiket, decimal? deger, bool zorunlu)
    {
        var a = new ParaAlani();
        a.Kutu.Text = deger?.ToString("0.##", TrKultur) ?? "";
        AlanKurucu.Kur(a, etiket, zorunlu, a.Kutu, a.Hata);
        return a;
    }

    /// <summary>Etiketli açık / kapalı kutusu.</summary>
    public static OnayAlani Anahtar(string etiket)
    {
        var a = new OnayAlani();
        a.Kutu.Content = etiket;
        a.Margin = new Thickness(0, 6, 0, 0);
        a.Children.Add(a.Kutu);
        return a;
    }

    /// <summary>İki sütunlu form: Yarim alanlar yan yana, Tam alanlar tek başına bir satır.</summary>
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1;
        bool sagBos = false;
        foreach (var (alan, genislik) in alanlar)
        {
            if (alan is null) continue;
            var kap = new Border { Child = alan, Margin = new Thickness(0, 0, 0, 12) };
            if (genislik == AlanGenisligi.Yarim && sagBos)
            {
                Grid.SetColumn(kap, 2);
                sagBos = false;
            }
            else
            {
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                satir++;
                if (genislik == AlanGenisligi.Tam)
                {
                    Grid.SetColumnSpan(kap, 3);
                    sagBos = false;
                }
                else sagBos = true;
            }
            Grid.SetRow(kap, satir);
            g.Children.Add(kap);
        }
        return g;
    }

    /// <summary>Yalnız simgeli küçük düğme (ipucu ile).</summary>
    public static Button SimgeButon(string ikon, string ipucu, Action tikla)
    {
        var b = new Button { Content = UiYardim.SimgeKur(ikon, 15, null), ToolTip = ipucu };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Buton.simge");
        b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>Verilen oranlarda yan yana sütunlar.</summary>
    public static UIElement Kolonlar(double aralik, params (UIElement Oge, double Oran)[] kolonlar)
    {
        var g = new Grid();
        for (int i = 0; i < kolonlar.Length; i++)
        {
            if (i > 0) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(aralik) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(kolonlar[i].Oran > 0 ? kolonlar[i].Oran : 1, GridUnitType.Star) });
            if (kolonlar[i].Oge is null) continue;
            Grid.SetColumn(kolonlar[i].Oge, g.ColumnDefinitions.Count - 1);
            g.Children.Add(kolonlar[i].Oge);
        }
        return g;
    }

    /// <summary>Bağlantı görünümlü düğme.</summary>
    public static Button Baglanti(string metin, Action tikla)
    {
        var b = new Button { Content = metin };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Buton.baglanti");
        b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>Başlık; seviye 1 en büyük.</summary>
    public static UIElement Baslik(string metin, int seviye)
    {
        var t = new TextBlock
        {
            Text = metin ?? "",
            FontSize = seviye switch { <= 1 => 24, 2 => 19, 3 => 15.5, _ => 14 },
            FontWeight = seviye <= 1 ? FontWeights.Bold : FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        return t;
    }
}
