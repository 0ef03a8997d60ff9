// Üreticinin CY çatısının yerine geçen kod: kayıt formu, yeni kayıt penceresi, giriş, ilk kurulum ve evet / hayır pencereleri.
namespace CY.Arayuz;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

/// <summary>Modelin alanlarından kurulan düz kayıt formu: türe göre girdi, hesaplanan alanlar salt okunur;
/// yazma izni varsa alt tablonun satırları (kalemler) da düzenlenir ve kayıtla birlikte saklanır.</summary>
internal sealed class KayitFormu
{
    sealed class AlanHatasi(string mesaj) : Exception(mesaj);

    sealed record Girdi(AlanTanim Alan, Func<object?> Oku, TextBlock Hata, Control? Kutu);

    /// <summary>Düzenlenen bir kalem satırı: saklı satırın numarası (yeni satırda 0), girdileri ve ekrandaki öğesi.</summary>
    sealed record KalemSatiri(long Id, List<Girdi> Girdiler, UIElement Oge);

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    readonly Uygulama app;
    readonly string varlik;
    readonly bool yeni;
    readonly Kayit baslangic;
    readonly List<Girdi> girdiler = [];
    readonly Border genelHata = new() { Visibility = Visibility.Collapsed };
    readonly Dictionary<string, List<(long Id, string Ad)>> baglantiListeleri = new(StringComparer.Ordinal);
    readonly string? kalemTablosu;
    readonly List<AlanTanim> kalemAlanlari = [];
    readonly List<KalemSatiri> kalemSatirlari = [];
    readonly Yigin? kalemYigini;

    public UIElement Govde { get; }

    /// <summary>Kalemler formda düzenleniyor mu (yoksa kayıt ekranı onları salt okunur gösterir).</summary>
    public bool KalemleriDuzenler => kalemYigini is not null;

    /// <summary>mevcut null ise yeni kayıt formu; baslangic yeni kaydın önceden verilen değerleri.</summary>
    public KayitFormu(Uygulama app, string varlik, Kayit? mevcut, Kayit? baslangic)
    {
        this.app = app;
        this.varlik = varlik;
        yeni = mevcut is null;
        this.baslangic = baslangic ?? new Kayit();
        VarlikTanim vt = app.Varlik(varlik);

        var ogeler = new List<(UIElement, AlanGenisligi)>();
        foreach (AlanTanim a in vt.Alanlar.Values)
        {
            if (a.Gizli) continue;
            object? deger = mevcut is not null ? mevcut[a.Ad] : this.baslangic.ContainsKey(a.Ad) ? this.baslangic[a.Ad] : a.Varsayilan;
            if (a.Hesaplanan)
            {
                if (mevcut is not null) ogeler.Add((SaltOkunur(a, deger), AlanGenisligi.Yarim));
                continue;
            }
            ogeler.Add(AlanKur(a, deger));
        }
        if (mevcut is not null)
            foreach (AlanTanim a in vt.Sanal.Values) ogeler.Add((SaltOkunur(a, mevcut[a.Ad]), AlanGenisligi.Yarim));
        Yigin govde = Ui.Dikey(12, genelHata, Ui.Form(ogeler.ToArray()));
        Govde = govde;

        if (vt.KalemTablosu is { Length: > 0 } kt && app.Kimlik.Izin(varlik, "yaz") && app.Kimlik.Izin(kt, "yaz"))
        {
            kalemTablosu = kt;
            VarlikTanim kv = app.Varlik(kt);
            kalemAlanlari = kv.Alanlar.Values.Where(a => a.Ad != vt.KalemBag && a.Tur != "uzun_metin").Take(7).ToList();
            kalemYigini = Ui.Dikey(6, KalemIzgarasi(kalemAlanlari.Select(a => (UIElement)Ui.Yazi(string.IsNullOrEmpty(a.Etiket) ? UiYardim.Etiketle(a.Ad) : a.Etiket, true, 12, true)).ToList(), null));
            if (mevcut is not null)
                foreach (Kayit satir in app.Kalemler(varlik, mevcut.Id)) KalemEkle(satir);
            var ekle = Ui.Buton("Satır ekle", "ikincil", "ekle", () => KalemEkle(null));
            govde.Children.Add(Ui.Dikey(8, Ui.Baslik(string.IsNullOrEmpty(kv.Cogul) ? "Kalemler" : kv.Cogul, 3), kalemYigini, ekle));
        }
    }

    /// <summary>Ayarlar formu: modeldeki ayarlar, kayıtlı değerleriyle (yoksa varsayılanla); <see cref="AyarlariKaydet"/> ile saklanır.</summary>
    public KayitFormu(Uygulama app)
    {
        this.app = app;
        varlik = "";
        baslangic = new Kayit();
        Govde = Ui.Dikey(12, genelHata, Ui.Form(app.Tanim.Ayarlar.Values.Select(a => AlanKur(a, app.Ayar(a.Ad) ?? a.Varsayilan)).ToArray()));
    }

    /// <summary>Alanın etiketli girdisi; girdi okunmak üzere listeye eklenir.</summary>
    (UIElement, AlanGenisligi) AlanKur(AlanTanim a, object? deger)
    {
        var (denetim, oku, kutu) = GirdiKur(a, deger);
        var hata = AlanKurucu.HataYazisi();
        var kap = new StackPanel();
        AlanKurucu.Kur(kap, string.IsNullOrEmpty(a.Etiket) ? UiYardim.Etiketle(a.Ad) : a.Etiket, a.Zorunlu, denetim, hata);
        girdiler.Add(new Girdi(a, oku, hata, kutu));
        return (kap, a.Tur is "uzun_metin" or "coklu_secim" ? AlanGenisligi.Tam : AlanGenisligi.Yarim);
    }

    /// <summary>Kalem satırlarının ortak sütun düzeni: her alan eşit pay, sonda silme düğmesi.</summary>
    static Grid KalemIzgarasi(List<UIElement> hucreler, UIElement? sil)
    {
        var g = new Grid();
        for (int i = 0; i < hucreler.Count; i++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 70 });
            var kap = new Border { Child = hucreler[i], Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top };
            Grid.SetColumn(kap, i);
            g.Children.Add(kap);
        }
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
        if (sil is not null)
        {
            Grid.SetColumn(sil, hucreler.Count);
            g.Children.Add(sil);
        }
        return g;
    }

    /// <summary>Saklı bir kalemi ya da (satir null ise) varsayılanlarla yeni bir satırı düzenlenir ekler.</summary>
    void KalemEkle(Kayit? satir)
    {
        var girdiler = new List<Girdi>();
        var hucreler = new List<UIElement>();
        foreach (AlanTanim a in kalemAlanlari)
        {
            object? deger = satir is not null ? satir[a.Ad] : a.Varsayilan;
            if (a.Hesaplanan)
            {
                string metin = satir is null ? "" : UiYardim.Gosterim(app, kalemTablosu!, a, deger);
                var t = Ui.Yazi(metin.Length > 0 ? metin : "—", true, 13);
                t.Margin = new Thickness(0, 7, 0, 0);
                hucreler.Add(t);
                continue;
            }
            var (denetim, oku, kutu) = GirdiKur(a, deger);
            var hata = AlanKurucu.HataYazisi();
            girdiler.Add(new Girdi(a, oku, hata, kutu));
            hucreler.Add(Ui.Dikey(0, denetim, hata));
        }
        KalemSatiri? ks = null;
        var sil = Ui.SimgeButon("sil", "Satırı sil", () =>
        {
            kalemYigini!.Children.Remove(ks!.Oge);
            kalemSatirlari.Remove(ks);
        });
        sil.VerticalAlignment = VerticalAlignment.Top;
        ks = new KalemSatiri(satir?.Id ?? 0, girdiler, KalemIzgarasi(hucreler, sil));
        kalemSatirlari.Add(ks);
        kalemYigini!.Children.Add(ks.Oge);
    }

    UIElement SaltOkunur(AlanTanim a, object? deger)
    {
        var kap = new StackPanel();
        var kutu = new Border { CornerRadius = new CornerRadius(6), Padding = new Thickness(8, 6, 8, 6), MinHeight = 32 };
        kutu.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        string metin = UiYardim.Gosterim(app, varlik, a, deger);
        kutu.Child = Ui.Yazi(metin.Length > 0 ? metin : "—", false, 13, true);
        AlanKurucu.Kur(kap, (string.IsNullOrEmpty(a.Etiket) ? UiYardim.Etiketle(a.Ad) : a.Etiket) + " (hesaplanır)", false, kutu, null);
        return kap;
    }

    (UIElement Denetim, Func<object?> Oku, Control? Kutu) GirdiKur(AlanTanim a, object? deger)
    {
        string metin = deger is null ? "" : Cevir.Metin(deger);
        switch (a.Tur)
        {
            case "secim":
            {
                var c = Acilir();
                if (!a.Zorunlu) c.Items.Add(new ComboBoxItem { Content = "—", Tag = null });
                foreach (var kv in a.Secenekler ?? new OrderedDictionary<string, string>())
                {
                    var o = new ComboBoxItem { Content = kv.Value, Tag = kv.Key };
                    c.Items.Add(o);
                    if (kv.Key == metin) c.SelectedItem = o;
                }
                return (c, () => (c.SelectedItem as ComboBoxItem)?.Tag as string, c);
            }
            case "coklu_secim":
            {
                var secili = metin.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet(StringComparer.Ordinal);
                var w = new WrapPanel();
                var kutular = new List<CheckBox>();
                foreach (var kv in a.Secenekler ?? new OrderedDictionary<string, string>())
                {
                    var cb = new CheckBox { Content = kv.Value, Tag = kv.Key, IsChecked = secili.Contains(kv.Key), Margin = new Thickness(0, 4, 14, 4) };
                    kutular.Add(cb);
                    w.Children.Add(cb);
                }
                return (w, () =>
                {
                    var s = kutular.Where(x => x.IsChecked == true).Select(x => (string)x.Tag).ToList();
                    return s.Count == 0 ? null : string.Join(",", s);
                }, null);
            }
            case "baglanti":
            {
                var c = Acilir();
                c.IsTextSearchEnabled = true;
                if (!a.Zorunlu) c.Items.Add(new ComboBoxItem { Content = "—", Tag = null });
                long secili = deger is null ? 0 : Cevir.Tam(deger);
                if (!string.IsNullOrEmpty(a.Tablo))
                {
                    if (!baglantiListeleri.TryGetValue(a.Tablo, out var tum))
                    {
                        VarlikTanim hedef = app.Varlik(a.Tablo);
                        baglantiListeleri[a.Tablo] = tum = app.Listele(a.Tablo, null, null, 2000)
                            .Select(k => (Id: k.Id, Ad: hedef.GorunumAlani is { } g && k.Metin(g).Length > 0 ? k.Metin(g) : "#" + k.Id.ToString(Inv)))
                            .OrderBy(x => x.Ad, StringComparer.Create(UiYardim.TrKultur, true)).ToList();
                    }
                    var liste = tum.ToList();
                    if (secili != 0 && liste.All(x => x.Id != secili)) liste.Insert(0, (secili, app.GorunumAdi(a.Tablo, secili)));
                    foreach (var (id, ad) in liste)
                    {
                        var o = new ComboBoxItem { Content = ad, Tag = id };
                        c.Items.Add(o);
                        if (id == secili) c.SelectedItem = o;
                    }
                }
                return (c, () => (c.SelectedItem as ComboBoxItem)?.Tag is long id ? id : null, c);
            }
            case "evet_hayir":
            {
                var cb = new CheckBox { Content = "Evet", IsChecked = deger is not null && Cevir.Bool(deger), Margin = new Thickness(0, 6, 0, 0) };
                return (cb, () => cb.IsChecked == true ? 1L : 0L, null);
            }
            case "tarih":
            {
                var dp = new DatePicker { SelectedDate = deger is null ? null : Cevir.Tarih(deger), MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center };
                return (dp, () => dp.SelectedDate?.ToString("yyyy-MM-dd", Inv), dp);
            }
            case "tarih_saat":
            {
                string ilk = Tr.TarihSaatBicim(deger);
                var t = Kutu(ilk);
                return (t, () => t.Text.Trim().Length == 0 ? null : t.Text.Trim() == ilk ? deger
                    : Alan.TarihSaatCoz(t.Text) ?? throw new AlanHatasi("Gün.ay.yıl saat:dakika yazın (örn. 11.12.2026 14:30)."), t);
            }
            case "sifre":
            {
                var p = new PasswordBox { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(6, 3, 6, 3) };
                return (p, () => p.Password.Length == 0 ? null : p.Password, p);
            }
            case "tam":
            {
                var t = Kutu(deger is null ? "" : Cevir.Tam(deger).ToString(Inv));
                return (t, () =>
                {
                    if (t.Text.Trim().Length == 0) return null;
                    decimal d = Tr.SayiCoz(t.Text) ?? throw new AlanHatasi("Geçerli bir tam sayı yazın.");
                    if (d != Math.Truncate(d)) throw new AlanHatasi("Küsuratsız bir sayı yazın.");
                    return (long)d;
                }, t);
            }
            case "ondalik":
            case "para":
            case "yuzde":
            {
                var t = Kutu(deger is null ? "" : Cevir.Ondalik(deger).ToString("0.####", UiYardim.TrKultur));
                t.TextAlignment = TextAlignment.Right;
                return (t, () =>
                {
                    if (t.Text.Trim().Length == 0) return null;
                    return Tr.SayiCoz(t.Text.Replace("%", "").Replace("₺", "").Trim()) ?? throw new AlanHatasi("Geçerli bir sayı yazın (örn. 1.250,50).");
                }, t);
            }
            case "uzun_metin":
            {
                var t = Kutu(metin);
                t.AcceptsReturn = true;
                t.TextWrapping = TextWrapping.Wrap;
                t.MinHeight = 80;
                t.VerticalContentAlignment = VerticalAlignment.Top;
                t.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                return (t, () => t.Text.Trim().Length == 0 ? null : t.Text, t);
            }
            default:
            {
                var t = Kutu(metin);
                return (t, () => t.Text.Trim().Length == 0 ? null : t.Text.Trim(), t);
            }
        }
    }

    static ComboBox Acilir() => new() { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center };

    static TextBox Kutu(string metin) => new() { Text = metin, MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(6, 3, 6, 3) };

    void GenelHata(string? mesaj)
    {
        genelHata.Child = string.IsNullOrEmpty(mesaj) ? null : Ui.Uyari(mesaj, "hata");
        genelHata.Visibility = string.IsNullOrEmpty(mesaj) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Girdilerden kaydı toplar; okunamayan alan varsa altına yazar ve null döner.</summary>
    Kayit? Topla()
    {
        var k = new Kayit();
        var alanAdlari = girdiler.Select(g => g.Alan.Ad).ToHashSet(StringComparer.Ordinal);
        if (yeni)
            foreach (var (ad, d) in baslangic)
                if (!alanAdlari.Contains(ad)) k[ad] = d;
        bool hata = !Oku(girdiler, k, yeni);
        return hata ? null : k;
    }

    /// <summary>Girdileri kayda okur (yeni kayıtta boş alan atlanır ki varsayılan gelsin); okunamayanı işaretleyip false döner.</summary>
    static bool Oku(List<Girdi> girdiler, Kayit k, bool yeni)
    {
        bool tamam = true;
        foreach (Girdi g in girdiler)
        {
            AlanKurucu.HataYaz(g.Hata, g.Kutu, null);
            try
            {
                object? d = g.Oku();
                if (yeni && d is null) continue;
                k[g.Alan.Ad] = d;
            }
            catch (AlanHatasi e)
            {
                AlanKurucu.HataYaz(g.Hata, g.Kutu, e.Message);
                tamam = false;
            }
        }
        return tamam;
    }

    /// <summary>Düzenlenen kalemler (saklı olanlar numaralarıyla); kalemler düzenlenmiyorsa null.</summary>
    List<Kayit>? KalemleriTopla(ref bool hata)
    {
        if (kalemYigini is null) return null;
        var liste = new List<Kayit>();
        foreach (KalemSatiri s in kalemSatirlari)
        {
            var k = new Kayit();
            if (s.Id != 0) k["id"] = s.Id;
            if (!Oku(s.Girdiler, k, s.Id == 0)) hata = true;
            if (k.Count > 0) liste.Add(k);
        }
        return liste;
    }

    /// <summary>Kaydeder (id null ise yeni kayıt); doğrulama ve uygulama hatalarını formda gösterip null döner.</summary>
    public long? Kaydet(long? id)
    {
        GenelHata(null);
        Kayit? k = Topla();
        bool kalemHatasi = false;
        List<Kayit>? kalemler = KalemleriTopla(ref kalemHatasi);
        if (k is null || kalemHatasi)
        {
            GenelHata("İşaretli alanları düzeltin.");
            return null;
        }
        long? sonuc = null;
        return Dene(() => sonuc = app.Kaydet(varlik, k, id, kalemler)) ? sonuc : null;
    }

    /// <summary>Ayarları saklar; okunamayan ya da reddedilen alanları formda gösterip false döner.</summary>
    public bool AyarlariKaydet()
    {
        GenelHata(null);
        Kayit? k = Topla();
        if (k is null) GenelHata("İşaretli alanları düzeltin.");
        return k is not null && Dene(() => app.AyarlariKaydet(k));
    }

    /// <summary>Kaydetme işini yürütür; doğrulama hatalarını alanların altına, diğer hataları formun üstüne yazar.</summary>
    bool Dene(Action yurut)
    {
        try
        {
            yurut();
            return true;
        }
        catch (DogrulamaHatasi h)
        {
            foreach (var (alan, mesaj) in h.Hatalar)
                if (girdiler.FirstOrDefault(g => g.Alan.Ad == alan) is { } g)
                    AlanKurucu.HataYaz(g.Hata, g.Kutu, mesaj);
            GenelHata(UiYardim.HataMetni(h));
        }
        catch (Hata h)
        {
            GenelHata(h.Message);
        }
        return false;
    }
}

/// <summary>Yeni kayıt penceresi (modal).</summary>
internal static class KayitPenceresi
{
    /// <summary>Formu gösterir; kaydedilirse yeni kaydın numarası, vazgeçilirse null.</summary>
    internal static long? Yeni(Uygulama app, string varlik, Kayit baslangic)
    {
        VarlikTanim vt = app.Varlik(varlik);
        var form = new KayitFormu(app, varlik, null, baslangic);
        var w = new Window
        {
            Title = "Yeni " + vt.Etiket,
            Width = 780,
            Height = 680,
            MinWidth = 480,
            MinHeight = 360,
            ShowInTaskbar = false,
            Owner = Kabuk.EtkinPencere,
        };
        w.WindowStartupLocation = w.Owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        w.SetResourceReference(Control.BackgroundProperty, "ZeminBrush");
        Kabuk.YaziTipi(w);

        long? sonuc = null;
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            if (form.Kaydet(null) is not long id) return;
            sonuc = id;
            KayitIslemleri.Duyur(varlik, id);
            w.Close();
        });
        var vazgec = Ui.Buton("Vazgeç", "ikincil", null, w.Close);
        vazgec.Margin = new Thickness(0, 0, 8, 0);
        w.PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) { e.Handled = true; w.Close(); } };

        var alt = new Border { Padding = new Thickness(24, 12, 24, 12), BorderThickness = new Thickness(0, 1, 0, 0) };
        alt.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        alt.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        var dugmeler = Ui.Yatay(0, vazgec, kaydet);
        dugmeler.HorizontalAlignment = HorizontalAlignment.Right;
        alt.Child = dugmeler;
        DockPanel.SetDock(alt, Dock.Bottom);

        var ust = new Border { Padding = new Thickness(24, 18, 24, 4), Child = Ui.Baslik("Yeni " + vt.Etiket, 2) };
        DockPanel.SetDock(ust, Dock.Top);

        var dp = new DockPanel();
        dp.Children.Add(ust);
        dp.Children.Add(alt);
        dp.Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(24, 12, 24, 24),
            Content = Ui.Kart(form.Govde),
        });
        w.Content = dp;
        w.ShowDialog();
        return sonuc;
    }
}

/// <summary>Verilen düğme yazılarıyla evet / hayır soran küçük pencere.</summary>
internal static class SoruPenceresi
{
    internal static bool Sor(string mesaj, string baslik, string evet, string hayir)
    {
        var w = new Window
        {
            Title = baslik,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            MinWidth = 380,
            MaxWidth = 560,
            Owner = Kabuk.EtkinPencere,
        };
        w.WindowStartupLocation = w.Owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        w.SetResourceReference(Control.BackgroundProperty, "CardBrush");
        Kabuk.YaziTipi(w);

        bool sonuc = false;
        var evetB = Ui.Buton(evet, "ana", null, () => { sonuc = true; w.Close(); });
        evetB.IsDefault = true;
        var hayirB = Ui.Buton(hayir, "ikincil", null, w.Close);
        hayirB.Margin = new Thickness(0, 0, 8, 0);
        w.PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) { e.Handled = true; w.Close(); } };
        var dugmeler = Ui.Yatay(0, hayirB, evetB);
        dugmeler.HorizontalAlignment = HorizontalAlignment.Right;
        w.Content = new Border { Padding = new Thickness(24, 20, 24, 18), Child = Ui.Dikey(20, Ui.Yazi(mesaj, false, 14, false, true), dugmeler) };
        w.Loaded += (_, _) => evetB.Focus();
        w.ShowDialog();
        return sonuc;
    }
}

/// <summary>Giriş penceresi: solda marka tanıtımı, sağda e-posta ve şifre.</summary>
internal sealed class GirisPenceresi : Window
{
    public GirisPenceresi(ArayuzSektoru sektor, Uygulama app, string? eposta, string? sifre)
    {
        Marka m = sektor.Marka;
        Title = m.Ad + " — Giriş";
        Width = 980;
        Height = 600;
        MinWidth = 760;
        MinHeight = 520;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "CardBrush");
        Kabuk.YaziTipi(this);

        var beyaz = Brushes.White;
        var soluk = new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF));
        soluk.Freeze();
        TextBlock Beyaz(string metin, double boyut, bool kalin, Brush firca) => new()
        {
            Text = metin,
            FontSize = boyut,
            FontWeight = kalin ? FontWeights.Bold : FontWeights.Normal,
            Foreground = firca,
            TextWrapping = TextWrapping.Wrap,
        };

        var adSatiri = new StackPanel { Orientation = Orientation.Horizontal };
        var simge = new Simge { Ad = m.Ikon, Boyut = 30, Renk = beyaz, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
        adSatiri.Children.Add(simge);
        adSatiri.Children.Add(Beyaz(m.Ad, 30, true, beyaz));
        var ust = Ui.Dikey(6, adSatiri, Beyaz(sektor.SektorSatiri, 14, false, soluk));
        var baslik = Beyaz(sektor.GirisBasligi, 22, true, beyaz);
        baslik.Margin = new Thickness(0, 30, 0, 18);
        var maddeler = Ui.Dikey(12);
        foreach (string madde in m.GirisMaddeleri)
        {
            int ayir = madde.IndexOf('|');
            string ikon = ayir >= 0 ? madde[..ayir] : "tik";
            string metin = ayir >= 0 ? madde[(ayir + 1)..] : madde;
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.Children.Add(new Simge { Ad = ikon, Boyut = 17, Renk = beyaz, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 1, 0, 0) });
            var y = Beyaz(metin, 14, false, beyaz);
            Grid.SetColumn(y, 1);
            g.Children.Add(y);
            maddeler.Children.Add(g);
        }
        var altYazi = Ui.Dikey(2, Beyaz(m.Slogan, 12.5, false, soluk), Beyaz("Sürüm " + m.Surum, 11.5, false, soluk));
        DockPanel.SetDock(altYazi, Dock.Bottom);
        var solIcerik = new DockPanel();
        solIcerik.Children.Add(altYazi);
        solIcerik.Children.Add(Ui.Dikey(0, ust, baslik, maddeler));
        var sol = new Border { Padding = new Thickness(44, 40, 44, 32), Child = solIcerik };
        sol.SetResourceReference(Border.BackgroundProperty, "AccentBrush");

        var epostaAlani = Ui.Metin("E-posta", eposta, "ornek@isletme.com", true);
        var sifreKutusu = new PasswordBox { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(6, 3, 6, 3), Password = sifre ?? "" };
        var sifreAlani = new StackPanel();
        AlanKurucu.Kur(sifreAlani, "Şifre", true, sifreKutusu, null);
        var hata = AlanKurucu.HataYazisi();
        var giris = Ui.Buton("Giriş yap", "ana", "kilit", () =>
        {
            string e = epostaAlani.Deger.Trim();
            if (e.Length == 0 || sifreKutusu.Password.Length == 0)
            {
                AlanKurucu.HataYaz(hata, null, "E-posta ve şifreyi yazın.");
                return;
            }
            try
            {
                if (app.GirisYap(e, sifreKutusu.Password)) DialogResult = true;
                else AlanKurucu.HataYaz(hata, null, "E-posta ya da şifre hatalı.");
            }
            catch (Hata h)
            {
                AlanKurucu.HataYaz(hata, null, h.Message);
            }
        });
        giris.IsDefault = true;
        giris.HorizontalAlignment = HorizontalAlignment.Stretch;
        giris.MinHeight = 38;

        string firma = app.Ayar("firma_adi") ?? "";
        var sag = Ui.Dikey(14, Ui.Baslik("Giriş yap", 1));
        if (firma.Length > 0) sag.Children.Add(Ui.Yazi(firma, true, 13.5, false, true));
        sag.Children.Add(epostaAlani);
        sag.Children.Add(sifreAlani);
        sag.Children.Add(hata);
        sag.Children.Add(giris);
        if (eposta is not null && sifre is not null)
            sag.Children.Add(Ui.Ipucu("Demo hesabı: " + eposta + " · şifre " + sifre));
        sag.VerticalAlignment = VerticalAlignment.Center;
        var sagKap = new Border { Padding = new Thickness(56, 40, 56, 40), Child = sag };

        var kok = new Grid();
        kok.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });
        kok.ColumnDefinitions.Add(new ColumnDefinition());
        kok.Children.Add(sol);
        Grid.SetColumn(sagKap, 1);
        kok.Children.Add(sagKap);
        Content = kok;
        Loaded += (_, _) =>
        {
            if (epostaAlani.Deger.Length == 0) epostaAlani.Kutu.Focus();
            else sifreKutusu.Focus();
        };
    }
}

/// <summary>İlk çalıştırma: işletme adı ve ilk yönetici, ya da demo verilerle deneme.</summary>
internal sealed class KurulumPenceresi : Window
{
    public bool Demo { get; private set; }
    public string Firma { get; private set; } = "";
    public string AdSoyad { get; private set; } = "";
    public string Eposta { get; private set; } = "";
    public string Sifre { get; private set; } = "";

    public KurulumPenceresi(ArayuzSektoru sektor, bool yoneticiSor)
    {
        Title = sektor.Marka.Ad + " — İlk kurulum";
        Width = 760;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.CanMinimize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "ZeminBrush");
        Kabuk.YaziTipi(this);

        var firma = Ui.Metin(sektor.FirmaEtiketi, null, sektor.FirmaOrnegi, true);
        var ad = Ui.Metin("Yönetici adı soyadı", null, "Örn. Ayşe Yılmaz", true);
        var eposta = Ui.Metin("Yönetici e-postası", null, "ornek@isletme.com", true);
        var sifre1 = new PasswordBox { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(6, 3, 6, 3) };
        var sifre2 = new PasswordBox { MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(6, 3, 6, 3) };
        var sifreHata = AlanKurucu.HataYazisi();
        var sifreAlani = new StackPanel();
        AlanKurucu.Kur(sifreAlani, "Şifre (en az 6 karakter)", true, sifre1, sifreHata);
        var sifre2Alani = new StackPanel();
        AlanKurucu.Kur(sifre2Alani, "Şifre (tekrar)", true, sifre2, null);

        var alanlar = new List<(UIElement, AlanGenisligi)> { (firma, AlanGenisligi.Tam) };
        if (yoneticiSor)
        {
            alanlar.Add((ad, AlanGenisligi.Yarim));
            alanlar.Add((eposta, AlanGenisligi.Yarim));
            alanlar.Add((sifreAlani, AlanGenisligi.Yarim));
            alanlar.Add((sifre2Alani, AlanGenisligi.Yarim));
        }

        var basla = Ui.Buton("Başla", "ana", "onay", () =>
        {
            bool tamam = true;
            firma.HataGoster(firma.Deger.Trim().Length == 0 ? sektor.FirmaEtiketi + " adını yazın." : null);
            tamam &= firma.Deger.Trim().Length > 0;
            if (yoneticiSor)
            {
                ad.HataGoster(ad.Deger.Trim().Length == 0 ? "Adı soyadı yazın." : null);
                string e = eposta.Deger.Trim();
                bool epostaGecerli = e.Length > 3 && e.Contains('@') && e.IndexOf('.', e.IndexOf('@')) > 0;
                eposta.HataGoster(epostaGecerli ? null : "Geçerli bir e-posta yazın.");
                string? sh = sifre1.Password.Length < 6 ? "Şifre en az 6 karakter olmalı."
                    : sifre1.Password != sifre2.Password ? "Şifreler aynı değil." : null;
                AlanKurucu.HataYaz(sifreHata, sifre1, sh);
                tamam &= ad.Deger.Trim().Length > 0 && epostaGecerli && sh is null;
            }
            if (!tamam) return;
            Firma = firma.Deger.Trim();
            AdSoyad = ad.Deger.Trim();
            Eposta = eposta.Deger.Trim();
            Sifre = sifre1.Password;
            Demo = false;
            DialogResult = true;
        });
        basla.IsDefault = true;

        var demo = Ui.Buton("Demo verilerle dene", "ikincil", sektor.Marka.Ikon, () =>
        {
            Demo = true;
            DialogResult = true;
        });

        var icerik = Ui.Dikey(16,
            Ui.Dikey(4, Ui.Baslik(sektor.Marka.Ad + " kurulumu", 1), Ui.Yazi(sektor.SektorSatiri, true, 13.5, false, true)),
            Ui.Kart(Ui.Dikey(14,
                Ui.Ipucu(yoneticiSor
                    ? "İşletmenizin adını ve programı yönetecek ilk kullanıcıyı girin. Diğer kullanıcıları sonra ekleyebilirsiniz."
                    : "İşletmenizin adını girin."),
                Ui.Form(alanlar.ToArray()),
                basla), "Kendi işletmem"),
            Ui.Kart(Ui.Dikey(12,
                Ui.Ipucu("Programı örnek bir işletmenin verileriyle tanıyın: " + sektor.DemoFirmaAdi + "."),
                demo), "Demo"));
        Content = new Border { Padding = new Thickness(28, 24, 28, 28), Child = icerik };
        Loaded += (_, _) => firma.Kutu.Focus();
    }
}
