// Üreticinin CY çatısının yerine geçen kod: WPF kabuğu — açılış akışı, ana pencere, gezinme, bildirimler, ekran görüntüsü kipi.
// Bu sınıflara yalnız WPF yolundan ulaşılır (Baslat.Calistir'in WPF kolu, Gezgin, Ileti); testler buraya girmez.
namespace CY.Arayuz;

using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CY.Veri;

/// <summary>Açık uygulama, ana pencere ve WPF uygulamasının kurulması.</summary>
internal static class Kabuk
{
    internal const string DemoYonetici = "Yönetici";
    internal const string DemoEposta = "yonetici@demo.local";
    internal const string DemoSifre = "Demo1234";

    static Uygulama? acik;
    static AnaPencere? ana;

    internal static Uygulama App => acik ?? throw new InvalidOperationException("Uygulama henüz açılmadı.");
    internal static AnaPencere Pencere => ana ?? throw new InvalidOperationException("Ana pencere açık değil.");

    /// <summary>Sahip pencere olarak kullanılacak etkin pencere (yoksa ana pencere).</summary>
    internal static Window? EtkinPencere =>
        Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible) ?? (ana is { IsVisible: true } ? ana : null);

    static Application UygulamaKur(ArayuzSektoru sektor)
    {
        var a = Application.Current ?? new Application();
        a.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        Tema.Uygula(a.Resources, sektor.Marka.Renk);
        a.DispatcherUnhandledException += (_, e) =>
        {
            e.Handled = true;
            Bildir("hata", UiYardim.HataMetni(e.Exception));
        };
        return a;
    }

    /// <summary>Uygulamanın bildirimini ana pencerede gösterir; pencere yoksa hatayı kutu ile (sessiz kipte konsola) yazar.</summary>
    internal static void Bildir(string tur, string mesaj)
    {
        Dispatcher? d = Application.Current?.Dispatcher;
        if (d is null) return;
        if (!d.CheckAccess())
        {
            d.BeginInvoke(() => Bildir(tur, mesaj));
            return;
        }
        if (KayitIslemleri.Sessiz) Console.WriteLine("  [" + tur + "] " + mesaj);
        else if (ana is { IsLoaded: true }) ana.Bildir(tur, mesaj);
        else if (tur == "hata") MessageBox.Show(mesaj, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>Normal açılış: veritabanı, ilk kurulum ya da demo, giriş, ana pencere (çıkışta yeniden giriş).</summary>
    internal static int Calistir(ArayuzSektoru sektor)
    {
        UygulamaKur(sektor);
        string klasor = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sektor.Marka.AsciiAd);
        string dosya = Path.Combine(klasor, sektor.Marka.AsciiAd + ".db");
        Uygulama app;
        string? onEposta = null, onSifre = null;
        try
        {
            Directory.CreateDirectory(klasor);
            Uygulama? mevcut = File.Exists(dosya) ? Baslat.Ac(sektor, dosya) : null;
            if (mevcut is null || string.IsNullOrWhiteSpace(mevcut.Ayar("firma_adi")))
            {
                var kurulum = new KurulumPenceresi(sektor, yoneticiSor: mevcut is null);
                if (kurulum.ShowDialog() != true) return 0;
                if (kurulum.Demo)
                {
                    if (mevcut is null)
                    {
                        mevcut = Baslat.Ac(sektor, dosya, DemoYonetici, DemoEposta, DemoSifre);
                        (onEposta, onSifre) = (DemoEposta, DemoSifre);
                    }
                    Mouse.OverrideCursor = Cursors.Wait;
                    try { Baslat.DemoYukle(mevcut); }
                    finally { Mouse.OverrideCursor = null; }
                    if (string.IsNullOrWhiteSpace(mevcut.Ayar("firma_adi"))) mevcut.AyarYaz("firma_adi", sektor.DemoFirmaAdi);
                }
                else
                {
                    if (mevcut is null)
                    {
                        mevcut = Baslat.Ac(sektor, dosya, kurulum.AdSoyad, kurulum.Eposta, kurulum.Sifre);
                        onEposta = kurulum.Eposta;
                    }
                    mevcut.AyarYaz("firma_adi", kurulum.Firma);
                }
            }
            app = mevcut;
        }
        catch (Exception e) when (e is Hata or IOException or UnauthorizedAccessException)
        {
            MessageBox.Show("Veritabanı açılamadı: " + UiYardim.HataMetni(e) + "\n" + dosya, sektor.Marka.Ad, MessageBoxButton.OK, MessageBoxImage.Error);
            return 1;
        }

        acik = app;
        app.Bildirildi += Bildir;
        try
        {
            while (true)
            {
                var giris = new GirisPenceresi(sektor, app, onEposta, onSifre);
                onEposta = onSifre = null;
                if (giris.ShowDialog() != true) break;
                ana = new AnaPencere(sektor, app);
                ana.ShowDialog();
                bool cikis = ana.CikisIstendi;
                ana = null;
                if (!cikis) break;
            }
        }
        finally
        {
            app.Bildirildi -= Bildir;
        }
        return 0;
    }

    /// <summary>--ekran kipi: demo veritabanında her senaryonun sayfasını PNG dosyasına çizer; başarısız senaryo sayısını döndürür.</summary>
    internal static int EkranCek(ArayuzSektoru sektor, string klasor)
    {
        UygulamaKur(sektor);
        KayitIslemleri.Sessiz = true;
        Directory.CreateDirectory(klasor);
        string dosya = Path.Combine(Path.GetTempPath(), sektor.Marka.AsciiAd + "-ekran-" + Guid.NewGuid().ToString("N") + ".db");
        int hata = 0;
        try
        {
            Uygulama app = Baslat.Ac(sektor, dosya, DemoYonetici, DemoEposta, DemoSifre);
            Baslat.DemoYukle(app);
            if (!app.GirisYap(DemoEposta, DemoSifre)) throw new Hata("Demo yöneticisiyle giriş yapılamadı.");
            acik = app;
            app.Bildirildi += Bildir;
            foreach (EkranSenaryosu s in sektor.EkranSenaryolari(app).ToList())
            {
                try
                {
                    UIElement gorunum = SenaryoCiz(app, s);
                    string yol = Path.Combine(klasor, string.Concat(s.Ad.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".png");
                    PngYaz(gorunum, yol, 1280, 800);
                    Console.WriteLine("✓ " + s.Ad + " → " + yol);
                }
                catch (Exception e)
                {
                    hata++;
                    Console.WriteLine("✗ " + s.Ad + ": " + UiYardim.HataMetni(e));
                }
            }
        }
        catch (Exception e)
        {
            hata++;
            Console.WriteLine("✗ demo veritabanı: " + UiYardim.HataMetni(e));
        }
        finally
        {
            try { File.Delete(dosya); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
        Console.WriteLine(hata == 0 ? "Tüm ekranlar yazıldı." : hata + " ekran yazılamadı.");
        return hata;
    }

    /// <summary>Senaryo hedefi "s:sayfa" ya da "r:rapor"; sayfa çerçevesiyle (başlık, eylemler, içerik) çizilir.</summary>
    static UIElement SenaryoCiz(Uygulama app, EkranSenaryosu s)
    {
        int iki = s.Hedef.IndexOf(':');
        string tur = iki > 0 ? s.Hedef[..iki] : "s";
        string ad = iki > 0 ? s.Hedef[(iki + 1)..] : s.Hedef;
        var kayit = tur == "r" ? app.Davranis.Raporlar : app.Davranis.Sayfalar;
        if (tur is not ("s" or "r") || !kayit.TryGetValue(ad, out var fn)) throw new Hata("Bilinmeyen ekran hedefi: " + s.Hedef);
        var b = new SayfaBaglami(app, ad, UiYardim.Parametreler(s.Parametreler));
        SayfaSonucu sonuc = SayfaCercevesi.Coz(fn(app, b), UiYardim.SayfaEtiketi(app, ad));
        var ust = SayfaCercevesi.Ust(sonuc, null);
        var govde = new DockPanel { LastChildFill = true };
        var ustKap = new Border { Padding = new Thickness(28, 20, 28, 12), Child = ust };
        DockPanel.SetDock(ustKap, Dock.Top);
        govde.Children.Add(ustKap);
        govde.Children.Add(new Border { Padding = new Thickness(28, 4, 28, 28), Child = sonuc.Icerik });
        return govde;
    }

    static void PngYaz(UIElement oge, string yol, int en, int boy)
    {
        var kap = new Border { Width = en, Height = boy, Child = oge, ClipToBounds = true };
        kap.SetResourceReference(Border.BackgroundProperty, "ZeminBrush");
        YaziTipi(kap);
        kap.Measure(new Size(en, boy));
        kap.Arrange(new Rect(0, 0, en, boy));
        kap.UpdateLayout();
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));
        kap.UpdateLayout();
        var resim = new RenderTargetBitmap(en, boy, 96, 96, PixelFormats.Pbgra32);
        resim.Render(kap);
        var kodlayici = new PngBitmapEncoder();
        kodlayici.Frames.Add(BitmapFrame.Create(resim));
        using FileStream f = File.Create(yol);
        kodlayici.Save(f);
    }

    /// <summary>Pencere ya da çizim kabının varsayılan yazı tipi ve boyutu (alt öğelere kalıtılır).</summary>
    internal static void YaziTipi(FrameworkElement e)
    {
        System.Windows.Documents.TextElement.SetFontFamily(e, new FontFamily("Segoe UI"));
        System.Windows.Documents.TextElement.SetFontSize(e, 13.0);
    }
}

/// <summary>Sayfa işlevinin sonucu, kabuğun göstereceği biçimde.</summary>
internal sealed record SayfaSonucu(string Baslik, string? AltBaslik, List<UIElement> Aksiyonlar, UIElement Icerik);

/// <summary>Sayfa / rapor sonucunu (SayfaIcerigi ya da öğe) başlık, eylem düğmeleri ve içerik olarak çözer.</summary>
internal static class SayfaCercevesi
{
    internal static SayfaSonucu Coz(object? sonuc, string varsayilanBaslik) => sonuc switch
    {
        SayfaIcerigi s => new SayfaSonucu(string.IsNullOrEmpty(s.Baslik) ? varsayilanBaslik : s.Baslik, s.AltBaslik,
            s.Aksiyonlar.Where(a => a is not null).Select(Oge).ToList(), Oge(s.Icerik)),
        null => new SayfaSonucu(varsayilanBaslik, null, [], Ui.Bos("Bu sayfada gösterilecek bir şey yok.", "bilgi")),
        _ => new SayfaSonucu(varsayilanBaslik, null, [], Oge(sonuc)),
    };

    static UIElement Oge(object? o) => o switch
    {
        UIElement u => u,
        null => new TextBlock(),
        _ => Ui.Yazi(o.ToString() ?? "", kaydir: true),
    };

    /// <summary>Başlık satırı: geri düğmesi, başlık + alt başlık, sağda eylem düğmeleri.</summary>
    internal static UIElement Ust(SayfaSonucu s, UIElement? geri)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        if (geri is not null)
        {
            if (geri is FrameworkElement f)
            {
                f.VerticalAlignment = VerticalAlignment.Center;
                f.Margin = new Thickness(0, 0, 10, 0);
            }
            g.Children.Add(geri);
        }
        var basliklar = Ui.Dikey(2, Ui.Baslik(s.Baslik, 1));
        if (!string.IsNullOrEmpty(s.AltBaslik)) basliklar.Children.Add(Ui.Yazi(s.AltBaslik, true, 13, false, true));
        basliklar.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(basliklar, 1);
        g.Children.Add(basliklar);
        if (s.Aksiyonlar.Count > 0)
        {
            var sag = new WrapPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (UIElement a in s.Aksiyonlar)
            {
                if (a is FrameworkElement f) f.Margin = new Thickness(8, 0, 0, 0);
                sag.Children.Add(a);
            }
            Grid.SetColumn(sag, 2);
            g.Children.Add(sag);
        }
        return g;
    }
}

/// <summary>Ana pencere: solda gezinme, sağda başlık + içerik, sağ altta bildirimler.</summary>
internal sealed class AnaPencere : Window
{
    /// <summary>Gösterilen görünüm: anahtarı (gezinme işareti için), çizicisi (koru = kaydırma yerini koru).</summary>
    sealed record Gorunum(string Anahtar, Action<bool> Ciz, bool DuyurudaYenile, SayfaBaglami? Baglam = null);

    readonly Uygulama app;
    readonly ArayuzSektoru sektor;
    readonly StackPanel navListe = new();
    readonly Border ustKap = new() { Padding = new Thickness(28, 20, 28, 12) };
    readonly ScrollViewer kaydirici = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new Thickness(28, 4, 28, 28) };
    readonly StackPanel bildirimler = new() { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(20), MaxWidth = 440 };
    readonly List<Gorunum> gecmis = [];
    Gorunum? mevcut;
    bool yenilemeBekliyor;

    internal bool CikisIstendi { get; private set; }

    internal AnaPencere(ArayuzSektoru sektor, Uygulama app)
    {
        this.app = app;
        this.sektor = sektor;
        string firma = app.Ayar("firma_adi") ?? "";
        Title = sektor.Marka.Ad + (firma.Length > 0 ? " — " + firma : "");
        Width = 1360;
        Height = 860;
        MinWidth = 960;
        MinHeight = 600;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "ZeminBrush");
        Kabuk.YaziTipi(this);

        var kok = new Grid();
        kok.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
        kok.ColumnDefinitions.Add(new ColumnDefinition());

        kok.Children.Add(NavKur(firma));

        var sag = new DockPanel();
        DockPanel.SetDock(ustKap, Dock.Top);
        sag.Children.Add(ustKap);
        sag.Children.Add(kaydirici);
        Grid.SetColumn(sag, 1);
        kok.Children.Add(sag);

        Grid.SetColumnSpan(bildirimler, 2);
        kok.Children.Add(bildirimler);
        Content = kok;

        KayitIslemleri.Duyuruldu += DuyuruGeldi;
        Closed += (_, _) => KayitIslemleri.Duyuruldu -= DuyuruGeldi;
        PreviewKeyDown += (_, e) =>
        {
            if ((e.Key == Key.System ? e.SystemKey : e.Key) == Key.Left && Keyboard.Modifiers == ModifierKeys.Alt) { Geri(); e.Handled = true; }
        };
        Loaded += (_, _) => PanoAc();
    }

    // ------------------------------------------------------------------ gezinme çubuğu

    UIElement NavKur(string firma)
    {
        var marka = Ui.Dikey(2);
        var ad = Ui.Yatay(8, UiYardim.SimgeKur(sektor.Marka.Ikon, 20, "AccentBrush"), Ui.Yazi(sektor.Marka.Ad, false, 18, true));
        foreach (FrameworkElement f in ad.Children.OfType<FrameworkElement>()) f.VerticalAlignment = VerticalAlignment.Center;
        marka.Children.Add(ad);
        if (firma.Length > 0) marka.Children.Add(Ui.Yazi(firma, true, 12));
        var markaKap = new Border { Padding = new Thickness(18, 18, 18, 14), Child = marka };
        DockPanel.SetDock(markaKap, Dock.Top);

        string kullanici = app.Kimlik.Kullanici?.Metin("ad") ?? "";
        var alt = Ui.Dikey(6);
        if (kullanici.Length > 0) alt.Children.Add(Ui.Yazi(kullanici + " · " + app.Goster("sistem_kullanici", "rol", app.Kimlik.Rol), true, 12));
        alt.Children.Add(Ui.Buton("Çıkış yap", "hayalet", "cikis", () =>
        {
            CikisIstendi = true;
            app.CikisYap();
            Close();
        }));
        var altKap = new Border { Padding = new Thickness(14, 10, 14, 14), BorderThickness = new Thickness(0, 1, 0, 0), Child = alt };
        altKap.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        DockPanel.SetDock(altKap, Dock.Bottom);

        navListe.Margin = new Thickness(8, 0, 8, 12);
        NavOge("p:", "Pano", "ev", PanoAc);
        var d = app.Davranis;
        if (d.Sayfalar.Count > 0)
        {
            NavBaslik("Ekranlar");
            foreach (string s in d.Sayfalar.Keys) NavOge("s:" + s, UiYardim.SayfaEtiketi(app, s), "ileri", () => SayfaAc(s, []));
        }
        if (d.Raporlar.Count > 0)
        {
            NavBaslik("Raporlar");
            foreach (string r in d.Raporlar.Keys) NavOge("r:" + r, UiYardim.SayfaEtiketi(app, r), "grafik", () => RaporAc(r, []));
        }
        var tablolar = AnaTablolar();
        if (tablolar.Count > 0)
        {
            NavBaslik("Kayıtlar");
            foreach (VarlikTanim v in tablolar) NavOge("l:" + v.Ad, Cogul(v), "kitap", () => ListeAc(v.Ad));
        }
        if (app.Kimlik.Yonetici)
        {
            NavBaslik("Yönetim");
            NavOge("l:" + app.Tanim.Kullanicilar.Ad, app.Tanim.Kullanicilar.Cogul, "kullanici", () => ListeAc(app.Tanim.Kullanicilar.Ad));
            NavOge("a:", "Ayarlar", "duzenle", () => Git(new Gorunum("a:", AyarlarCiz, false)));
        }

        var dp = new DockPanel();
        dp.Children.Add(markaKap);
        dp.Children.Add(altKap);
        dp.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = navListe });
        var kap = new Border { BorderThickness = new Thickness(0, 0, 1, 0), Child = dp };
        kap.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        kap.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return kap;
    }

    void NavBaslik(string metin)
    {
        var t = Ui.UstBaslik(metin);
        if (t is FrameworkElement f) f.Margin = new Thickness(12, 14, 12, 4);
        navListe.Children.Add(t);
    }

    void NavOge(string anahtar, string metin, string ikon, Action ac)
    {
        var b = Ui.Buton(metin, "ikincil", ikon, ac);
        b.SetResourceReference(StyleProperty, "Buton.nav");
        b.Tag = anahtar;
        navListe.Children.Add(b);
    }

    void NavIsaretle(string anahtar)
    {
        foreach (Button b in navListe.Children.OfType<Button>())
        {
            if (b.Tag as string == anahtar)
            {
                b.SetResourceReference(BackgroundProperty, "HeaderBrush");
                b.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                b.ClearValue(BackgroundProperty);
                b.ClearValue(FontWeightProperty);
            }
        }
    }

    /// <summary>Alt tablo (kalem) olmayan tablolar, model sırasıyla.</summary>
    List<VarlikTanim> AnaTablolar()
    {
        var kalemler = app.Tanim.Varliklar.Values.Select(v => v.KalemTablosu).Where(k => !string.IsNullOrEmpty(k)).ToHashSet(StringComparer.Ordinal);
        return app.Tanim.Varliklar.Values.Where(v => !kalemler.Contains(v.Ad)).ToList();
    }

    static string Cogul(VarlikTanim v) => !string.IsNullOrEmpty(v.Cogul) ? v.Cogul : !string.IsNullOrEmpty(v.Etiket) ? v.Etiket : UiYardim.Etiketle(v.Ad);

    // ------------------------------------------------------------------ görünüm değiştirme

    void Git(Gorunum g)
    {
        if (mevcut is not null)
        {
            gecmis.Add(mevcut);
            if (gecmis.Count > 30) gecmis.RemoveAt(0);
        }
        mevcut = g;
        g.Ciz(false);
    }

    void Geri()
    {
        if (gecmis.Count == 0) return;
        mevcut = gecmis[^1];
        gecmis.RemoveAt(gecmis.Count - 1);
        mevcut.Ciz(false);
    }

    void Goster(SayfaSonucu s, bool koru, string navAnahtari)
    {
        UIElement? geri = gecmis.Count > 0 ? Ui.SimgeButon("geri", "Geri (Alt+Sol)", Geri) : null;
        ustKap.Child = SayfaCercevesi.Ust(s, geri);
        double eski = kaydirici.VerticalOffset;
        kaydirici.Content = s.Icerik;
        if (koru) Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => kaydirici.ScrollToVerticalOffset(eski));
        else kaydirici.ScrollToTop();
        NavIsaretle(navAnahtari);
    }

    void HataGoster(string baslik, Exception e, bool koru, string navAnahtari)
        => Goster(new SayfaSonucu(baslik, null, [], Ui.Uyari(UiYardim.HataMetni(e), "hata")), koru, navAnahtari);

    /// <summary>Kayıt değişikliği duyurusu: pano ve kayıt listeleri bir kez, boşta yenilenir.</summary>
    void DuyuruGeldi(string varlik, long id)
    {
        if (KayitIslemleri.Sessiz || yenilemeBekliyor || mevcut is not { DuyurudaYenile: true }) return;
        yenilemeBekliyor = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            yenilemeBekliyor = false;
            if (mevcut is { DuyurudaYenile: true } g && IsLoaded) g.Ciz(true);
        });
    }

    // ------------------------------------------------------------------ pano

    void PanoAc() => Git(new Gorunum("p:", PanoCiz, true));

    void PanoCiz(bool koru)
    {
        var govde = Ui.Dikey(16);
        var kartlar = new List<UIElement>();
        foreach (var (_, ciz) in app.Davranis.PanoKartlari.OrderBy(p => p.Sira))
        {
            object? o;
            try { o = ciz(app); }
            catch (Exception e) { o = Ui.Uyari(UiYardim.HataMetni(e), "hata"); }
            if (o is null) continue;
            kartlar.Add(Ui.Kart(o as UIElement ?? Ui.Yazi(o.ToString() ?? "", kaydir: true)));
        }
        if (kartlar.Count > 0) govde.Children.Add(Ui.Izgara(kartlar, 2, 16, 460));

        var sayilar = new List<UIElement>();
        foreach (VarlikTanim v in AnaTablolar())
        {
            long n;
            try { n = app.Say(v.Ad); }
            catch (Hata) { continue; }
            var kutu = Ui.Istatistik(Cogul(v), Tr.SayiBicim(n), "kitap", "ana");
            string ad = v.Ad;
            if (kutu is FrameworkElement f)
            {
                f.Cursor = Cursors.Hand;
                f.MouseLeftButtonUp += (_, e) => { e.Handled = true; ListeAc(ad); };
            }
            sayilar.Add(kutu);
        }
        if (sayilar.Count > 0) govde.Children.Add(Ui.Bolum("Kayıtlar", Ui.Izgara(sayilar, 4, 12, 200)));

        string firma = app.Ayar("firma_adi") ?? "";
        string tarih = Saat.Bugun.ToString("d MMMM yyyy, dddd", UiYardim.TrKultur);
        Goster(new SayfaSonucu("Pano", firma.Length > 0 ? firma + " · " + tarih : tarih, [], govde), koru, "p:");
    }

    // ------------------------------------------------------------------ sayfalar ve raporlar

    internal void SayfaAc(string ad, Dictionary<string, string> parametreler)
    {
        var b = new SayfaBaglami(app, ad, parametreler);
        Git(new Gorunum("s:" + ad, koru => SayfaCiz(b, false, koru), false, b));
    }

    internal void RaporAc(string ad, Dictionary<string, string> parametreler)
    {
        var b = new SayfaBaglami(app, ad, parametreler);
        Git(new Gorunum("r:" + ad, koru => SayfaCiz(b, true, koru), false, b));
    }

    /// <summary>Sayfayı (ya da raporu) çizer; Yenileyici aynı bağlamla yeniden çizer. Rapor anahtarı "k" parametresinden okunur.</summary>
    void SayfaCiz(SayfaBaglami b, bool rapor, bool koru)
    {
        b.Yenileyici = () =>
        {
            if (ReferenceEquals(mevcut?.Baglam, b)) SayfaCiz(b, rapor, true);
        };
        string ad = rapor && b.Parametreler.TryGetValue("k", out string? k) && app.Davranis.Raporlar.ContainsKey(k) ? k : b.Ad;
        var kayit = rapor ? app.Davranis.Raporlar : app.Davranis.Sayfalar;
        string nav = (rapor ? "r:" : "s:") + ad;
        string baslik = UiYardim.SayfaEtiketi(app, ad);
        if (!kayit.TryGetValue(ad, out var fn))
        {
            Goster(new SayfaSonucu(baslik, null, [], Ui.Uyari((rapor ? "Rapor" : "Sayfa") + " bulunamadı: " + ad, "hata")), koru, nav);
            return;
        }
        try
        {
            Goster(SayfaCercevesi.Coz(fn(app, b), baslik), koru, nav);
        }
        catch (Exception e)
        {
            HataGoster(baslik, e, koru, nav);
        }
    }

    // ------------------------------------------------------------------ kayıt listesi

    internal void ListeAc(string varlik) => Git(new Gorunum("l:" + varlik, koru => ListeCiz(varlik, koru), true));

    const int ListeSiniri = 500;

    void ListeCiz(string varlik, bool koru)
    {
        VarlikTanim vt;
        List<Kayit> kayitlar;
        try
        {
            vt = app.Varlik(varlik);
            kayitlar = app.Listele(varlik, null, "id DESC", ListeSiniri);
        }
        catch (Exception e)
        {
            HataGoster(UiYardim.Etiketle(varlik), e, koru, "l:" + varlik);
            return;
        }

        // Sütunlar: modelin liste sütunları (sanal alanlar dahil), yoksa görünüm alanı önde ilk yedi alan.
        var alanlar = vt.Liste.Select(ad => vt.Alan(ad) ?? vt.Sanal.GetValueOrDefault(ad)).OfType<AlanTanim>().ToList();
        if (alanlar.Count == 0)
        {
            alanlar = vt.Alanlar.Values.Where(a => a.Tur != "uzun_metin" && a.Ad != vt.KalemBag && !a.Gizli).ToList();
            if (vt.GorunumAlani is { } g && alanlar.FirstOrDefault(a => a.Ad == g) is { } ga)
            {
                alanlar.Remove(ga);
                alanlar.Insert(0, ga);
            }
            alanlar = alanlar.Take(7).ToList();
        }
        var sutunlar = alanlar.Select((a, i) => new TabloSutunu(a.Etiket, UiYardim.SayisalTur(a.Tur), i == 0 ? "2*" : "*")).ToList();
        if (sutunlar.Count == 0) sutunlar.Add(new TabloSutunu("Kayıt"));

        var onbellek = new Dictionary<(string, long), string>();
        var gosterimler = kayitlar.Select(k => alanlar.Select(a => UiYardim.Gosterim(app, varlik, a, k[a.Ad], onbellek)).ToArray()).ToList();
        if (alanlar.Count == 0) gosterimler = kayitlar.Select(k => new[] { "#" + k.Id.ToString(CultureInfo.InvariantCulture) }).ToList();
        var aramaMetni = gosterimler.Select(s => string.Join(" ", s).ToLower(UiYardim.TrKultur)).ToList();
        var renkler = kayitlar.Select(k =>
        {
            try { return app.Davranis.SatirRengiBul(varlik, k, app); }
            catch (Hata) { return null; }
        }).ToList();

        object? Hucre(int satir, int sutun)
        {
            string metin = gosterimler[satir][sutun];
            if (sutun < alanlar.Count && alanlar[sutun] is { Tur: "secim", Renkler: { } r } a
                && r.TryGetValue(Cevir.Metin(kayitlar[satir][a.Ad]), out string? renk))
                return Ui.Rozet(metin, renk, notr: true);
            return metin;
        }

        var tabloKabi = new Border();
        var arama = Ui.Metin(null, null, "Ara…");
        arama.Width = 300;
        arama.HorizontalAlignment = HorizontalAlignment.Left;
        void Doldur()
        {
            string q = arama.Deger.Trim().ToLower(UiYardim.TrKultur);
            var sira = Enumerable.Range(0, kayitlar.Count).Where(i => q.Length == 0 || aramaMetni[i].Contains(q, StringComparison.Ordinal)).ToList();
            tabloKabi.Child = UiYardim.TabloKur(sutunlar,
                sira.Select(i => Enumerable.Range(0, sutunlar.Count).Select(c => Hucre(i, c)).ToArray()).ToList(),
                null, i => Gezgin.Ac(varlik, kayitlar[sira[i]].Id),
                q.Length > 0 ? "Aramaya uyan kayıt yok." : "Henüz kayıt yok.", true, i => renkler[sira[i]], true);
        }
        arama.Kutu.TextChanged += (_, _) => Doldur();
        Doldur();

        var aks = new List<UIElement>();
        if (app.Kimlik.Izin(varlik, "yaz"))
            aks.Add(Ui.Buton("Yeni " + (vt.Etiket ?? "").ToLower(UiYardim.TrKultur), "ana", "ekle", () => Gezgin.YeniKayit(varlik)));
        string alt = kayitlar.Count + " kayıt" + (kayitlar.Count >= ListeSiniri ? " (son " + ListeSiniri + ")" : "") + " · açmak için çift tıklayın";
        Goster(new SayfaSonucu(Cogul(vt), alt, aks, Ui.Dikey(12, arama, Ui.Kart(tabloKabi))), koru, "l:" + varlik);
    }

    // ------------------------------------------------------------------ kayıt formu

    internal void KayitAc(string varlik, long id) => Git(new Gorunum("k:" + varlik, koru => KayitCiz(varlik, id, koru), true));

    void KayitCiz(string varlik, long id, bool koru)
    {
        string nav = "l:" + varlik;
        VarlikTanim vt;
        Kayit? k;
        try
        {
            vt = app.Varlik(varlik);
            k = app.Bul(varlik, id);
        }
        catch (Exception e)
        {
            HataGoster(UiYardim.Etiketle(varlik), e, koru, nav);
            return;
        }
        if (k is null)
        {
            Goster(new SayfaSonucu(vt.Etiket, null, [], Ui.Uyari(vt.Etiket + " kaydı bulunamadı (#" + id + ").", "hata")), koru, nav);
            return;
        }

        string idMetin = id.ToString(CultureInfo.InvariantCulture);
        bool yazabilir = app.Kimlik.Izin(varlik, "yaz");
        var aks = new List<UIElement>();
        foreach (string belge in vt.Belgeler)
        {
            if (!app.Davranis.Belgeler.ContainsKey(belge) || !app.Davranis.BelgeUygun(belge, k, app)) continue;
            aks.Add(Ui.Buton(BelgeServisi.BelgeAdi(belge), "hayalet", "yazdir", () => Gezgin.Yazdir(varlik, id, belge)));
        }
        for (int i = 0; i < vt.Islemler.Count; i++)
        {
            VarlikIslemi islem = vt.Islemler[i];
            if (!app.Davranis.IslemUygun(varlik, i, k, app)) continue;
            aks.Add(Ui.Buton(islem.Etiket, "ikincil", string.IsNullOrEmpty(islem.Ikon) ? "ileri" : islem.Ikon, () => SayfaAc(islem.Sayfa,
                new Dictionary<string, string>(StringComparer.Ordinal) { ["v"] = varlik, ["id"] = idMetin, [islem.Parametre] = idMetin })));
        }
        if (yazabilir) aks.Add(Ui.Buton("Sil", "tehlike", "sil", () => Sil(varlik, id, vt)));

        var govde = Ui.Dikey(16);
        object? detay;
        try { detay = app.Davranis.Detay(varlik, k, app); }
        catch (Exception e) { detay = Ui.Uyari(UiYardim.HataMetni(e), "hata"); }
        if (detay is UIElement du) govde.Children.Add(Ui.Kart(du));
        else if (detay is not null) govde.Children.Add(Ui.Kart(Ui.Yazi(detay.ToString() ?? "", kaydir: true)));

        KayitFormu form;
        try { form = new KayitFormu(app, varlik, k, null); }
        catch (Exception e)
        {
            HataGoster(vt.Etiket, e, koru, nav);
            return;
        }
        UIElement kaydet = yazabilir
            ? Ui.Buton("Kaydet", "ana", "kaydet", () =>
            {
                if (form.Kaydet(id) is null) return;
                KayitIslemleri.Duyur(varlik, id);
                app.Bildir("basari", vt.Etiket + " kaydedildi.");
                if (mevcut?.Anahtar == "k:" + varlik) KayitCiz(varlik, id, true);
            })
            : Ui.Ipucu("Bu kaydı değiştirme yetkiniz yok.");
        govde.Children.Add(Ui.Kart(Ui.Dikey(14, form.Govde, kaydet), "Bilgiler"));

        if (!string.IsNullOrEmpty(vt.KalemTablosu) && !form.KalemleriDuzenler)
        {
            UIElement kalemler;
            try { kalemler = KalemTablosu(varlik, vt, vt.KalemTablosu, id); }
            catch (Exception e) { kalemler = Ui.Uyari(UiYardim.HataMetni(e), "hata"); }
            govde.Children.Add(Ui.Kart(kalemler, "Kalemler"));
        }

        string alt = "#" + idMetin + (k["olusturma"] is { } o ? " · oluşturma " + Tr.TarihSaatBicim(o) : "")
            + (k["guncelleme"] is { } gu ? " · güncelleme " + Tr.TarihSaatBicim(gu) : "");
        Goster(new SayfaSonucu(vt.Etiket + " · " + app.GorunumAdi(varlik, id), alt, aks, govde), koru, nav);
    }

    /// <summary>Alt tablonun satırları, salt okunur.</summary>
    UIElement KalemTablosu(string varlik, VarlikTanim vt, string kalemTablosu, long id)
    {
        VarlikTanim kt = app.Varlik(kalemTablosu);
        var alanlar = kt.Alanlar.Values.Where(a => a.Ad != vt.KalemBag && a.Ad != kt.KalemBag && a.Tur != "uzun_metin").Take(7).ToList();
        var satirlar = app.Kalemler(varlik, id);
        var onbellek = new Dictionary<(string, long), string>();
        return UiYardim.TabloKur(
            alanlar.Select((a, i) => new TabloSutunu(a.Etiket, UiYardim.SayisalTur(a.Tur), i == 0 ? "2*" : "*")).ToList(),
            satirlar.Select(s => alanlar.Select(a => (object?)UiYardim.Gosterim(app, kalemTablosu, a, s[a.Ad], onbellek)).ToArray()).ToList(),
            null, null, "Kalem yok.", true, r => app.Davranis.SatirRengiBul(kalemTablosu, satirlar[r], app), false);
    }

    void Sil(string varlik, long id, VarlikTanim vt)
    {
        if (!Ileti.Sor(vt.Etiket + " kaydı (" + app.GorunumAdi(varlik, id) + ") silinecek. Emin misiniz?", "Kaydı sil", "Sil", "Vazgeç")) return;
        try
        {
            app.Sil(varlik, id);
        }
        catch (Hata h)
        {
            app.Bildir("hata", UiYardim.HataMetni(h));
            return;
        }
        KayitIslemleri.Duyur(varlik, id);
        if (gecmis.Count > 0) Geri();
        else ListeAc(varlik);
    }

    // ------------------------------------------------------------------ ayarlar

    /// <summary>Modeldeki ayarlar (işletme bilgileri dahil), yönetici için; Kaydet ile AyarYaz'a gider.</summary>
    void AyarlarCiz(bool koru)
    {
        var form = new KayitFormu(app);
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            if (!form.AyarlariKaydet()) return;
            app.Bildir("basari", "Ayarlar kaydedildi.");
            if (mevcut?.Anahtar == "a:") AyarlarCiz(true);
        });
        Goster(new SayfaSonucu("Ayarlar", "İşletme bilgileri ve çalışma kuralları", [], Ui.Kart(Ui.Dikey(14, form.Govde, kaydet))), koru, "a:");
    }

    // ------------------------------------------------------------------ bildirimler

    internal void Bildir(string tur, string mesaj)
    {
        // Bildirim, sayfalardaki uyarı kutusunun (Ui.Uyari) kalın sol çizgili, tıklanınca kapanan hâlidir.
        var tost = Ui.Uyari(mesaj, tur);
        tost.BorderThickness = new Thickness(4, 1, 1, 1);
        tost.Padding = new Thickness(12, 10, 14, 10);
        tost.Margin = new Thickness(0, 8, 0, 0);
        tost.Cursor = Cursors.Hand;
        tost.ToolTip = "Kapatmak için tıklayın";
        bildirimler.Children.Add(tost);
        while (bildirimler.Children.Count > 4) bildirimler.Children.RemoveAt(0);

        var zaman = new DispatcherTimer { Interval = TimeSpan.FromSeconds(tur == "hata" ? 8 : 4.5) };
        void Kapat()
        {
            zaman.Stop();
            bildirimler.Children.Remove(tost);
        }
        zaman.Tick += (_, _) => Kapat();
        tost.MouseLeftButtonUp += (_, e) => { e.Handled = true; Kapat(); };
        zaman.Start();
    }
}
