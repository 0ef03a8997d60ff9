// Üreticinin CY çatısının yerine geçen kod: Ui ve kabuğun ortak iç yardımcıları (tablo kurma, değer gösterimi).
namespace CY.Arayuz;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CY.Veri;

internal static class UiYardim
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    internal static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly Thickness HucreDolgusu = new(10, 7, 10, 7);

    internal static Yigin YiginKur(Orientation yon, double aralik, UIElement[] ogeler)
    {
        var y = new Yigin { Orientation = yon, Aralik = aralik };
        foreach (UIElement o in ogeler ?? [])
            if (o is not null) y.Children.Add(o);
        return y;
    }

    /// <summary>Simge; renk anahtarı verilirse o kaynak, verilmezse kalıtılan yazı rengi.</summary>
    internal static Simge SimgeKur(string ad, double boyut, string? renkAnahtari)
    {
        var s = new Simge { Ad = ad, Boyut = boyut };
        if (renkAnahtari is not null) s.SetResourceReference(Simge.RenkProperty, renkAnahtari);
        return s;
    }

    /// <summary>"gun-sonu" → "Gun sonu": kayıtlı adlardan okunur bir etiket.</summary>
    internal static string Etiketle(string ad)
    {
        string s = (ad ?? "").Replace('-', ' ').Replace('_', ' ').Trim();
        return s.Length == 0 ? "" : s[..1].ToUpper(TrKultur) + s[1..];
    }

    /// <summary>Sayfa ya da raporun etiketi: modeldeki "etiketler", yoksa adından.</summary>
    internal static string SayfaEtiketi(Uygulama app, string ad) => app.Tanim.Etiketler.TryGetValue(ad, out string? e) ? e : Etiketle(ad);

    internal static string SayiBicimle(double deger, string bicim)
    {
        decimal d = double.IsFinite(deger) && Math.Abs(deger) < 1e15 ? (decimal)Math.Round(deger, 4) : 0m;
        return bicim switch
        {
            "para" => Tr.ParaBicim(d),
            "yuzde" => "%" + Tr.SayiKisa(d, 1),
            _ => Tr.SayiKisa(d),
        };
    }

    static GridLength Genislik(string? oran)
    {
        string o = (oran ?? "*").Trim();
        if (o.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (o.EndsWith('*'))
        {
            string sayi = o[..^1];
            return new GridLength(sayi.Length == 0 ? 1 : double.TryParse(sayi, NumberStyles.Float, Inv, out double y) && y > 0 ? y : 1, GridUnitType.Star);
        }
        return double.TryParse(o, NumberStyles.Float, Inv, out double p) && p > 0 ? new GridLength(p) : new GridLength(1, GridUnitType.Star);
    }

    /// <summary>Tek bir Grid'de tablo: başlık, satırlar (isteğe bağlı renkli), boş mesajı, toplam satırı, tıklama (vurgula: fare altındaki satır).</summary>
    internal static TabloGorunumu TabloKur(IReadOnlyList<TabloSutunu> sutunlar, IReadOnlyList<object?[]> satirlar, object?[]? toplam,
        Action<int>? secim, string? bosMesaj, bool vurgula, Func<int, string?>? satirRengi, bool ciftTik)
    {
        var g = new Grid();
        int n = Math.Max(1, sutunlar.Count);
        foreach (TabloSutunu s in sutunlar)
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = Genislik(s.Oran), MinWidth = s.MinGenislik });
        if (sutunlar.Count == 0) g.ColumnDefinitions.Add(new ColumnDefinition());

        int satir = 0;
        if (sutunlar.Count > 0)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var zemin = new Border { BorderThickness = new Thickness(0, 0, 0, 1), CornerRadius = new CornerRadius(6, 6, 0, 0) };
            zemin.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
            zemin.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            Grid.SetColumnSpan(zemin, n);
            g.Children.Add(zemin);
            for (int i = 0; i < sutunlar.Count; i++)
            {
                var t = new TextBlock
                {
                    Text = sutunlar[i].Baslik,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Margin = HucreDolgusu,
                    TextAlignment = sutunlar[i].Sag ? TextAlignment.Right : TextAlignment.Left,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                t.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
                Grid.SetColumn(t, i);
                g.Children.Add(t);
            }
            satir++;
        }

        int ilkVeriSatiri = satir;
        var zeminler = new List<(Border Zemin, string? Anahtar)>();
        for (int r = 0; r < satirlar.Count; r++)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var zemin = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Background = Brushes.Transparent };
            zemin.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            string? renk = satirRengi?.Invoke(r);
            string? anahtar = string.IsNullOrEmpty(renk) ? null : RenkPaleti.Anahtar(renk, "Zemin");
            if (anahtar is not null) zemin.SetResourceReference(Border.BackgroundProperty, anahtar);
            Grid.SetRow(zemin, satir);
            Grid.SetColumnSpan(zemin, n);
            g.Children.Add(zemin);
            zeminler.Add((zemin, anahtar));
            HucreleriEkle(g, sutunlar, satirlar[r] ?? [], satir, false);
            satir++;
        }

        if (satirlar.Count == 0)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var bos = new TextBlock { Text = bosMesaj ?? "Kayıt yok.", Margin = new Thickness(10, 14, 10, 14), TextWrapping = TextWrapping.Wrap, FontSize = 13 };
            bos.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            Grid.SetRow(bos, satir);
            Grid.SetColumnSpan(bos, n);
            g.Children.Add(bos);
            satir++;
        }

        if (toplam is not null)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var zemin = new Border { BorderThickness = new Thickness(0, 1, 0, 0) };
            zemin.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
            zemin.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            Grid.SetRow(zemin, satir);
            Grid.SetColumnSpan(zemin, n);
            g.Children.Add(zemin);
            HucreleriEkle(g, sutunlar, toplam, satir, true);
        }

        if (secim is not null && satirlar.Count > 0)
        {
            int Bul(object kaynak, bool denetimdeDur = false)
            {
                int? r = GridSatiri(g, kaynak as DependencyObject, denetimdeDur);
                return r is int s && s >= ilkVeriSatiri && s - ilkVeriSatiri < satirlar.Count ? s - ilkVeriSatiri : -1;
            }
            Border? uzerinde = null;
            void Birak()
            {
                if (uzerinde is null) return;
                var (z, a) = zeminler[(int)uzerinde.Tag];
                if (a is null) z.Background = Brushes.Transparent;
                else z.SetResourceReference(Border.BackgroundProperty, a);
                uzerinde = null;
            }
            for (int i = 0; i < zeminler.Count; i++) zeminler[i].Zemin.Tag = i;
            g.MouseMove += (_, e) =>
            {
                if (!vurgula) return;
                int i = Bul(e.OriginalSource);
                Border? yeni = i >= 0 ? zeminler[i].Zemin : null;
                if (ReferenceEquals(yeni, uzerinde)) return;
                Birak();
                if (yeni is null) return;
                yeni.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
                uzerinde = yeni;
            };
            g.MouseLeave += (_, _) => Birak();
            g.Cursor = Cursors.Hand;
            if (ciftTik)
                g.MouseLeftButtonDown += (_, e) =>
                {
                    if (e.ClickCount != 2) return;
                    int i = Bul(e.OriginalSource, true);
                    if (i < 0) return;
                    e.Handled = true;
                    secim(i);
                };
            else
                g.MouseLeftButtonUp += (_, e) =>
                {
                    int i = Bul(e.OriginalSource, true);
                    if (i < 0) return;
                    e.Handled = true;
                    secim(i);
                };
        }

        return new TabloGorunumu { Child = g };
    }

    static void HucreleriEkle(Grid g, IReadOnlyList<TabloSutunu> sutunlar, object?[] hucreler, int satir, bool kalin)
    {
        for (int c = 0; c < Math.Min(hucreler.Length, Math.Max(1, sutunlar.Count)); c++)
        {
            TabloSutunu? s = c < sutunlar.Count ? sutunlar[c] : null;
            bool sag = s?.Sag == true;
            UIElement? oge = hucreler[c] switch
            {
                null => null,
                UIElement u => new Border
                {
                    Padding = HucreDolgusu,
                    HorizontalAlignment = sag ? HorizontalAlignment.Right : HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = u,
                },
                object d => HucreYazisi(Cevir.Metin(d), sag, s?.Kaydir == true, kalin),
            };
            if (oge is null) continue;
            Grid.SetRow(oge, satir);
            Grid.SetColumn(oge, c);
            g.Children.Add(oge);
        }
    }

    static TextBlock HucreYazisi(string metin, bool sag, bool kaydir, bool kalin)
    {
        var t = new TextBlock
        {
            Text = metin,
            FontSize = 13,
            Margin = HucreDolgusu,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = sag ? TextAlignment.Right : TextAlignment.Left,
            TextWrapping = kaydir ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = kaydir ? TextTrimming.None : TextTrimming.CharacterEllipsis,
            FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        return t;
    }

    /// <summary>Tıklanan öğeden yukarı çıkıp Grid'in doğrudan çocuğunu, onun satırını bulur; denetimdeDur ise hücredeki bir
    /// düğme, kutu, liste ya da bağlantı içinden gelen tıklamada null (satır açılmaz).</summary>
    static int? GridSatiri(Grid g, DependencyObject? d, bool denetimdeDur = false)
    {
        while (d is not null)
        {
            if (denetimdeDur && d is ButtonBase or TextBoxBase or PasswordBox or ComboBox or DatePicker or Hyperlink) return null;
            DependencyObject? ust = d is Visual or Visual3D ? VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            if (ReferenceEquals(ust, g)) return d is UIElement u ? Grid.GetRow(u) : null;
            d = ust;
        }
        return null;
    }

    /// <summary>Bir alan değerinin ekranda gösterimi, alan türüne göre.</summary>
    internal static string Gosterim(Uygulama app, string varlik, AlanTanim a, object? d, Dictionary<(string, long), string>? onbellek = null)
    {
        if (d is null || d is DBNull || (d is string s0 && s0.Length == 0)) return "";
        switch (a.Tur)
        {
            case "para": return Tr.ParaBicim(d);
            case "yuzde": return "%" + Tr.SayiKisa(d, 2);
            case "tam": return Tr.SayiBicim(d);
            case "ondalik": return Tr.SayiKisa(d, 3);
            case "tarih": return Tr.TarihBicim(d);
            case "tarih_saat": return Tr.TarihSaatBicim(d);
            case "evet_hayir": return Cevir.Bool(d) ? "Evet" : "Hayır";
            case "secim":
            case "coklu_secim": return app.Goster(varlik, a.Ad, d);
            case "telefon": return Tr.TelefonBicim(Cevir.Metin(d));
            case "baglanti":
                long id = Cevir.Tam(d);
                if (id == 0 || string.IsNullOrEmpty(a.Tablo)) return "";
                if (onbellek is null) return app.GorunumAdi(a.Tablo, id);
                if (!onbellek.TryGetValue((a.Tablo, id), out string? ad))
                    onbellek[(a.Tablo, id)] = ad = app.GorunumAdi(a.Tablo, id);
                return ad;
            default: return Cevir.Metin(d);
        }
    }

    internal static bool SayisalTur(string tur) => tur is "para" or "yuzde" or "tam" or "ondalik";

    /// <summary>Sayfa parametreleri: anonim nesnenin özellikleri ya da sözlük, değişmez kültürde metin olarak.</summary>
    internal static Dictionary<string, string> Parametreler(object? p)
    {
        var s = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (ad, deger) in Ciftler(p))
        {
            string? m = deger switch
            {
                null => null,
                string x => x,
                bool b => b ? "1" : "0",
                IFormattable f => f.ToString(null, Inv),
                _ => deger.ToString(),
            };
            if (m is not null) s[ad] = m;
        }
        return s;
    }

    /// <summary>Anonim nesne, sözlük ya da Kayit → (ad, değer) çiftleri.</summary>
    internal static IEnumerable<(string Ad, object? Deger)> Ciftler(object? p)
    {
        switch (p)
        {
            case null:
                yield break;
            case IEnumerable<KeyValuePair<string, string?>> metinler:
                foreach (var kv in metinler) yield return (kv.Key, kv.Value);
                yield break;
            case IEnumerable<KeyValuePair<string, object?>> nesneler:
                foreach (var kv in nesneler) yield return (kv.Key, kv.Value);
                yield break;
            case System.Collections.IDictionary sozluk:
                foreach (System.Collections.DictionaryEntry kv in sozluk)
                    if (kv.Key?.ToString() is { } k) yield return (k, kv.Value);
                yield break;
            default:
                foreach (var pr in p.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    if (pr.GetIndexParameters().Length == 0) yield return (pr.Name, pr.GetValue(p));
                yield break;
        }
    }

    /// <summary>Hatanın kullanıcıya gösterilecek metni.</summary>
    internal static string HataMetni(Exception e) => e switch
    {
        DogrulamaHatasi d => string.Join(" ", d.Hatalar.Values),
        Hata h => h.Message,
        System.Reflection.TargetInvocationException { InnerException: { } ic } => HataMetni(ic),
        _ => e.GetType().Name + ": " + e.Message,
    };
}
