/*
 * Builds the phone-order and pickup screen as WPF elements, or a courier's own order list when the
 * current role is "kurye". Ciz loads the channel and payment-method lists once and defines two
 * local callbacks, Islem and Yonlendir, which every button in the courier view, the order board
 * and the customer card uses. Each action is a Kayit whose "komut" value is a "verb:id" string or
 * a plain verb, run inside a database transaction. After an action the page either opens the page
 * the result names or redraws itself through the SayfaBaglami parameters. Both views also redraw
 * on a 30-second timer.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

using static MasaPaket.MpArayuz;

namespace MasaPaket;

/// <summary>Paketli sipariş ve gel-al ekranı: telefon ile müşteri karşılama, yeni sipariş, panodaki paketler (kanal / bölge / kurye / zaman).</summary>
public static class PaketSayfasi
{
    /// <summary>
    /// Formats record ids as strings for selector values, so the digits do not depend on the
    /// current culture.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Chooses between the courier view and the central view, and builds the shared callbacks that
    /// both views pass down to their buttons.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        bool kuryeModu = Mp.Rol(app) == "kurye";

        // A phone number in the "tel" parameter comes first. Only when it is missing and "v" is
        // "musteri" is the number taken from the customer record whose id is given.
        string tel = (b.Al("tel") ?? string.Empty).Trim();
        if (tel.Length == 0 && b.Al("v") is "musteri")
        {
            tel = app.Bul("musteri", Tam(b, "id"))?.Metin("telefon") ?? string.Empty;
        }

        // Channel records keyed by id, loaded once per render and shared by every card for its
        // badge and by the delivery-path checks.
        Dictionary<long, Kayit> kanallar = app.Listele("kanal", new Kosul(), "id ASC").ToDictionary(k => k.Id);
        // Payment choices offered at delivery leave out "veresiye_tahsilat".
        List<KeyValuePair<string, string>> yontemSec = Mp.Yontemler.Where(kv => kv.Key != "veresiye_tahsilat").ToList();

        // Redraws in place unless a different page is named. A null target or "paket" rewrites
        // this page's parameters and calls Yenile.
        void Yonlendir(string? sayfa, Dictionary<string, string>? parametre)
        {
            if (sayfa is not null && sayfa != "paket")
            {
                Gezgin.Sayfa(sayfa, parametre);
            }
            else
            {
                // Old parameters are cleared first so that values from an earlier search do not
                // carry over into the redraw.
                b.Parametreler.Clear();
                // With no parameters given, only the current phone number is kept. Empty values
                // are skipped, so an empty search leaves no "tel" parameter and no customer card
                // is shown.
                foreach ((string a, string d) in parametre ?? new Dictionary<string, string>(StringComparer.Ordinal) { ["tel"] = tel })
                {
                    if (!string.IsNullOrEmpty(d))
                    {
                        b.Parametreler[a] = d;
                    }
                }

                b.Yenile();
            }
        }

        // Runs one command from a button. Mp.PaketIslem is wrapped in app.Db.Islem, and
        // MpArayuz.Dene reports whether it succeeded.
        void Islem(Kayit p)
        {
            PaketSonucu? sonuc = null;
            // sonuc is set inside the lambda, so it stays null when Dene returns false or the
            // transaction yields nothing. In both cases no success message is shown.
            if (MpArayuz.Dene(app, () => sonuc = app.Db.Islem(() => Mp.PaketIslem(app, p, kuryeModu))) && sonuc is not null)
            {
                app.Bildir("basari", sonuc.Mesaj);
                KayitIslemleri.Duyur("adisyon");
                // The result can send the user to another page. If that page is "paket", Yonlendir
                // treats it as an in-place redraw that uses GitParametre.
                if (sonuc.GitSayfa is not null)
                {
                    Yonlendir(sonuc.GitSayfa, sonuc.GitParametre);
                    return;
                }
            }

            // Reached on failure, or on success with no target page. The page redraws and keeps
            // the current phone number.
            Yonlendir(null, null);
        }

        return kuryeModu ? KuryeGorunumu(app, b, kanallar, yontemSec, Islem) : Merkez(app, b, tel, kanallar, yontemSec, Islem, Yonlendir);
    }

    /// <summary>Paket kartı: saat, müşteri/platform numarası, kanal rozeti, adres, tutarlar.</summary>
    static Border SiparisKarti(Uygulama app, Kayit a, Dictionary<long, Kayit> kanallar, UIElement? aksiyon)
    {
        // An order whose kanal_id is not in the dictionary gets a null channel, and the badge is
        // built from that null.
        Kayit? kanal = kanallar.TryGetValue(a.Tam("kanal_id"), out Kayit? c) ? c : null;
        Kayit? musteri = a.Bos("musteri_id") ? null : app.Bul("musteri", a.Tam("musteri_id"));
        Kayit? bolge = a.Bos("bolge_id") ? null : app.Bul("bolge", a.Tam("bolge_id"));
        long? gecenDk = Mp.DkFarki(a["siparis_zamani"]);
        const long varsayilanSure = 45;
        // The lateness threshold is the region's tahmini_sure_dk, or 45 minutes when the order has
        // no region or that value is 0.
        long hedefDk = bolge?.Tam("tahmini_sure_dk") is long o and not 0 ? o : varsayilanSure;
        // This is a lifted comparison, so a null elapsed time is never late. With a 30-minute
        // region, an order is late at 31 minutes and shows a red, bold time and a thicker red
        // border.
        bool gecikti = gecenDk > hedefDk;
        string odemeEtiketi = Mp.Etiketi(Mp.PaketOdeme, a.MetinVeyaNull("paket_odeme_sekli"));
        // The id is copied into a local so that the click handler captures a number and not the
        // record.
        long aid = a.Id;

        Grid ust = new();
        ust.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ust.ColumnDefinitions.Add(new ColumnDefinition());
        ust.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Button baslik = Ui.Baglanti(Mp.Etiket(app, a), () => Gezgin.Sayfa("pos", new { adisyon = aid }));
        baslik.FontWeight = FontWeights.Bold;
        baslik.FontSize = 14;
        ust.Children.Add(baslik);
        UIElement kanalRozeti = KanalRozeti(kanal);
        // A margin can only be set on a FrameworkElement, so other badge element types are added
        // without one.
        if (kanalRozeti is FrameworkElement fk)
        {
            fk.Margin = new Thickness(8, 0, 0, 0);
        }

        Grid.SetColumn(kanalRozeti, 1);
        ust.Children.Add(kanalRozeti);
        TextBlock saat = RenkliMetin(Mp.DkBicim(gecenDk), gecikti ? "kirmizi" : null, kalin: gecikti);
        saat.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(saat, 2);
        ust.Children.Add(saat);

        Yigin govde = Ui.Dikey(4, ust);
        // A linked customer takes precedence. The platform order number is shown only for orders
        // with no customer.
        if (musteri is not null)
        {
            govde.Children.Add(Zengin(K(musteri.Metin("ad_soyad") + " "), S(Tr.TelefonBicim(musteri.Metin("telefon")))));
        }
        else if (!a.Bos("platform_siparis_no"))
        {
            govde.Children.Add(Zengin(S("Platform no: "), K(a.Metin("platform_siparis_no"))));
        }

        if (bolge is not null || !a.Bos("teslim_adresi"))
        {
            WrapPanel adres = Dugmeler();
            if (bolge is not null)
            {
                Ekle(adres, Ui.Rozet(bolge.Metin("ad"), "gri", true));
            }

            if (!a.Bos("teslim_adresi"))
            {
                Ekle(adres, Ui.Yazi(Tr.Kisalt(a.Metin("teslim_adresi"), 80), boyut: 12, kaydir: true));
            }

            govde.Children.Add(adres);
        }

        if (!a.Bos("musteri_notu"))
        {
            Border not = new() { CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 2, 6, 2) };
            not.Child = Ui.Yazi(Tr.Kisalt(a.Metin("musteri_notu"), 90), boyut: 12, kaydir: true);
            not.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar("sari", "Zemin"));
            govde.Children.Add(not);
        }

        TextBlock tutar = Zengin(K(Tr.ParaBicim(a["toplam"])));
        if (odemeEtiketi.Length > 0)
        {
            tutar.Inlines.Add(D(" · " + odemeEtiketi));
        }

        // The remaining amount is shown only for a partly paid order. For example, with total 100,
        // paid 40 and remaining 60 the suffix appears. When nothing is paid the total already says
        // it all, and leftovers of 0.009 or less are ignored.
        if (a.Ondalik("kalan") > 0.009m && a.Ondalik("odenen") > 0m)
        {
            tutar.Inlines.Add(D(" · kalan " + Tr.ParaBicim(a["kalan"])));
        }

        if (!a.Bos("kurye_id"))
        {
            tutar.Inlines.Add(S(" · " + app.GorunumAdi("personel", a.Tam("kurye_id"))));
        }

        tutar.FontSize = 12.5;
        govde.Children.Add(tutar);
        if (aksiyon is not null)
        {
            if (aksiyon is FrameworkElement ac)
            {
                ac.Margin = new Thickness(0, 4, 0, 0);
            }

            govde.Children.Add(aksiyon);
        }

        Border kart = new()
        {
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(gecikti ? 1.5 : 1),
            Padding = new Thickness(12, 10, 12, 8),
            Margin = new Thickness(0, 0, 0, 10),
            Child = govde
        };
        kart.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        // Border colours are resource references, so they follow theme changes. Late orders use
        // the red palette key.
        kart.SetResourceReference(Border.BorderBrushProperty, gecikti ? RenkPaleti.Anahtar("kirmizi") : "LineBrush");
        return kart;
    }

    /// <summary>Kurye teslimat adresi haritası: geçerli bir bağlantı verilmişse onu, yoksa adresi arat.</summary>
    static string HaritaAdresi(Uygulama app, Kayit a, Kayit? m)
    {
        string link = m?.Metin("konum_linki") ?? string.Empty;
        // A stored location link is used only if it is an absolute http or https URI. Anything
        // else falls back to a Google Maps search URL.
        if (link.Length > 0 && Uri.TryCreate(link, UriKind.Absolute, out Uri? uri) && uri.Scheme is var sema
            && (sema == Uri.UriSchemeHttps || sema == Uri.UriSchemeHttp))
        {
            return link;
        }

        // The order's own delivery address is preferred over the customer's address. The firm's
        // address setting is appended to narrow the search, and the combined text is trimmed and
        // URI-escaped.
        string adres = (a.Bos("teslim_adresi") ? m?.Metin("adres") : a.Metin("teslim_adresi")) ?? string.Empty;
        return "https://www.google.com/maps/search/?api=1&query="
            + Uri.EscapeDataString((adres + " " + app.Ayar("firma_adres")).Trim());
    }

    /// <summary>
    /// Builds the payment-method picker used next to every delivery button, with a fixed width and
    /// margin so that rows line up.
    /// </summary>
    static SecimAlani YontemSecimi(List<KeyValuePair<string, string>> yontemler, string secili)
    {
        SecimAlani sec = Ui.Secim(null, yontemler, secili);
        sec.Width = 170;
        sec.Margin = new Thickness(0, 0, 8, 6);
        return sec;
    }

    // ------------------------------ Kurye görünümü ------------------------------

    static object KuryeGorunumu(Uygulama app, SayfaBaglami b, Dictionary<long, Kayit> kanallar, List<KeyValuePair<string, string>> yontemSec, Action<Kayit> islem)
    {
        // The courier view needs a personnel record linked to the signed-in user. Without one it
        // shows only a warning card.
        long? personel = Mp.PersonelId(app);
        if (personel is null)
        {
            return Ui.Kart(Ui.Uyari("Kullanıcınız bir kurye personel kaydına bağlı değil. Yönetici, Personel kartındaki «Program kullanıcısı» alanını seçmelidir."));
        }

        // Loads at most 50 orders assigned to this courier, oldest first, in the four statuses
        // this view handles.
        List<Kayit> adisyonlar = app.Listele("adisyon", new Kosul { ["kurye_id"] = personel, ["durum"] = new[] { "mutfakta", "hazir", "yolda", "teslim_edildi" } }, "siparis_zamani ASC", 50);
        List<UIElement> kartlar = [];
        foreach (Kayit a in adisyonlar)
        {
            Kayit? m = a.Bos("musteri_id") ? null : app.Bul("musteri", a.Tam("musteri_id"));
            Yigin icerik = Ui.Dikey(6);
            // The map URL is computed before the handler is created, so a click only opens the
            // precomputed link.
            string harita = HaritaAdresi(app, a, m);
            WrapPanel eylemler = Dugmeler(Kucuk(Ui.Buton("Harita", "hayalet", "harita", () => Ileti.Baglanti(harita))));
            long aid = a.Id;
            // The actions depend on status. "hazir" sends "yoldayim:" and the id. "yolda" and
            // "teslim_edildi" offer a payment picker and "teslim:" and the id. Any other status
            // (here only "mutfakta") shows a hint only.
            if (a.Metin("durum") == "hazir")
            {
                Ekle(eylemler, Ui.Buton("Yola çıktım", "ana", "arac", () => islem(new Kayit { ["komut"] = "yoldayim:" + aid })));
            }
            else if (a.Metin("durum") is "yolda" or "teslim_edildi")
            {
                // The picker starts at the method derived from the order's stored
                // paket_odeme_sekli. The handler reads SeciliDeger at click time, so the courier's
                // change is sent.
                SecimAlani yontem = YontemSecimi(yontemSec, Mp.PaketYontem(a.MetinVeyaNull("paket_odeme_sekli")));
                eylemler.Children.Add(yontem);
                Ekle(eylemler, Ui.Buton("Teslim ettim · " + Tr.ParaBicim(a["kalan"]), "basari", "onay", () => islem(new Kayit { ["komut"] = "teslim:" + aid, ["yontem"] = yontem.SeciliDeger })));
            }
            else
            {
                Ekle(eylemler, Ui.Ipucu("Mutfakta hazırlanıyor"));
            }

            icerik.Children.Add(eylemler);
            if (m is not null && !m.Bos("adres_tarifi"))
            {
                icerik.Children.Add(Ui.Ipucu("Tarif: " + m.Metin("adres_tarifi")));
            }

            kartlar.Add(SiparisKarti(app, a, kanallar, icerik));
        }

        // Counts this courier's closed orders whose teslim_zamani is at or after today's date
        // followed by 00:00:00. The count feeds the subtitle.
        long bugunTeslim = app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE kurye_id = ? AND durum = 'kapandi' AND teslim_zamani >= ?", personel.Value, Tr.Bugun() + " 00:00:00");
        // When nothing is assigned, an empty-state card replaces the grid.
        UIElement govde = kartlar.Count > 0
            ? Ui.Izgara(kartlar, 3, 14, 300)
            : Ui.Kart(Ui.Bos("Size atanmış açık paket yok.", "kamyon"));
        Yigin sayfaKoku = Ui.Dikey(14, govde);
        // Refresh interval 30, the same period the central board's hint states.
        OtomatikYenile(sayfaKoku, 30, b);
        return new SayfaIcerigi(sayfaKoku)
        {
            Baslik = "Paketlerim",
            AltBaslik = "Bugün teslim edilen: " + bugunTeslim,
            Aksiyonlar = { Ui.Buton("Hakedişim", "ikincil", "cuzdan", () => Gezgin.Sayfa("kurye-hakedis")) }
        };
    }

    // ------------------------------ Merkez ------------------------------

    static object Merkez(Uygulama app, SayfaBaglami b, string tel, Dictionary<long, Kayit> kanallar, List<KeyValuePair<string, string>> yontemSec, Action<Kayit> islem, Action<string?, Dictionary<string, string>?> yonlendir)
    {
        // 1) Telefon arama şeridi
        MetinAlani telefon = Ui.Metin(null, tel, "Telefon numarası (ör. 0532…)");
        telefon.Width = 260;
        telefon.Kutu.FontSize = 17;
        // Pressing Enter in the phone box does the same as the search button: it sends the trimmed
        // number through yonlendir, which redraws the page.
        telefon.Kutu.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) { yonlendir(null, new Dictionary<string, string> { ["tel"] = telefon.Deger.Trim() }); } };
        WrapPanel aramaSeridi = Dugmeler(
            telefon,
            Ui.Buton("Müşteriyi bul", "ana", "ara", () => yonlendir(null, new Dictionary<string, string> { ["tel"] = telefon.Deger.Trim() })));
        Yigin sol = Ui.Dikey(12, aramaSeridi);

        // 2) Platform siparişi + gel-al
        List<Kayit> platformlar = kanallar.Values.Where(k => !k.Bos("aktif") && k.Metin("tur") == "platform").ToList();
        if (platformlar.Count > 0)
        {
            SecimAlani platform = Ui.Secim(null, Ogeler(platformlar, k => k.Metin("ad")), platformlar[0].Id.ToString(Inv));
            platform.Width = 180;
            MetinAlani no = Ui.Metin(null, null, "Platform sipariş no");
            no.Width = 190;
            sol.Children.Add(Dugmeler(platform, no, Ui.Buton("Platform siparişini gir", "ikincil", "gelen", () =>
            {
                // An empty platform order number stops with an inline error. Otherwise the POS
                // page opens with the selected channel id and the trimmed number.
                if (no.Deger.Trim().Length == 0)
                {
                    no.HataGoster("Platform sipariş numarasını yazın.");
                    return;
                }

                Gezgin.Sayfa("pos", new { kanal = platform.SeciliDeger, platformNo = no.Deger.Trim() });
            })));
        }

        // The pickup button appears only when Mp.KanalId finds a "gel_al" channel.
        long? gelal = Mp.KanalId(app, "gel_al");
        if (gelal is not null)
        {
            sol.Children.Add(Ui.Buton("Yeni gel-al siparişi", "hayalet", "canta", () => Gezgin.Sayfa("pos", new { kanal = gelal.Value })));
        }

        List<UIElement> bloklar = [Ui.Kart(sol, "Sipariş al")];
        // The customer card is built only when a phone number is present, so the first load shows
        // just the order-entry card.
        if (tel.Length > 0)
        {
            bloklar.Add(MusteriKarti(app, tel, kanallar, islem, yonlendir));
        }

        // 3) Paket panosu
        List<Kayit> paketler = app.Listele("adisyon", new Kosul { ["masa_id"] = null, ["durum"] = Mp.Acik }, "siparis_zamani ASC", 200);
        (string Durum, string Baslik, List<UIElement> Elemanlar)[] kolonlar =
        [
            ("alindi", "Alındı / gönderilmedi", []),
            ("mutfakta", "Mutfakta", []),
            ("hazir", "Hazır", []),
            ("yolda", "Yolda / teslim", [])
        ];
        // Collects the "Kuryeye ver" checkboxes of ready own-delivery orders, so the batch button
        // below the ready column can read which ones are ticked.
        List<(long Id, CheckBox Kutu)> kuryeyeVer = [];
        foreach (Kayit a in paketler)
        {
            // Maps a status to a board column. "acik" and "onay_bekliyor" map to 0, "mutfakta" to
            // 1 and "hazir" to 2. Every other status, for example "yolda", falls into column 3.
            // The indices match the order of kolonlar.
            int kol = a.Metin("durum") switch
            {
                "acik" or "onay_bekliyor" => 0,
                "mutfakta" => 1,
                "hazir" => 2,
                _ => 3
            };
            Kayit? kanal = kanallar.TryGetValue(a.Tam("kanal_id"), out Kayit? c) ? c : null;
            // An order with an unknown channel is treated as "paket_kendi". When ready, it
            // therefore gets the batch checkbox.
            string tur = kanal?.Metin("tur") ?? "paket_kendi";
            long aid = a.Id;
            WrapPanel eylemler = Dugmeler();
            switch (kol)
            {
                case 0:
                    Ekle(eylemler, Kucuk(Ui.Buton("Mutfağa gönder", "ana", "gonder", () => islem(new Kayit { ["komut"] = "gonder:" + aid }))));
                    Ekle(eylemler, Kucuk(Ui.Buton("Düzenle", "hayalet", "duzenle", () => Gezgin.Sayfa("pos", new { adisyon = aid }))));
                    break;
                case 1:
                    Ekle(eylemler, Kucuk(Ui.Buton("Hazır", "ikincil", "tik", () => islem(new Kayit { ["komut"] = "hazir:" + aid }))));
                    break;
                case 2:
                    // Ready orders with no own courier step are handed over directly: pickup
                    // orders, and platform orders whose channel has kurye_platformdan set. All
                    // others go through the checkbox and courier batch.
                    bool kuryeYolu = tur == "gel_al" || (tur == "platform" && kanal is not null && !kanal.Bos("kurye_platformdan"));
                    if (kuryeYolu)
                    {
                        // For a platform handover the picker starts at "platform". Otherwise it
                        // starts at the order's stored payment method.
                        SecimAlani kuryeYontemi = YontemSecimi(yontemSec, tur == "platform" ? "platform" : Mp.PaketYontem(a.MetinVeyaNull("paket_odeme_sekli")));
                        eylemler.Children.Add(kuryeYontemi);
                        Ekle(eylemler, Kucuk(Ui.Buton(tur == "gel_al" ? "Teslim et" : "Kuryeye verildi", "basari", "onay", () => islem(new Kayit { ["komut"] = "teslim:" + aid, ["yontem"] = kuryeYontemi.SeciliDeger }))));
                    }
                    else
                    {
                        CheckBox kutu = new() { Content = "Kuryeye ver", VerticalAlignment = VerticalAlignment.Center };
                        kuryeyeVer.Add((aid, kutu));
                        Ekle(eylemler, kutu);
                    }

                    break;
                default:
                    Kayit? m = a.Bos("musteri_id") ? null : app.Bul("musteri", a.Tam("musteri_id"));
                    // The message link is built only for orders with a customer. The button
                    // appears only when the link is not null.
                    string? wa = m is null ? null : Mp.WaBaglanti(m.Metin("telefon"), "Merhaba, " + app.Ayar("firma_adi") + " siparişiniz yola çıktı. Afiyet olsun!");
                    SecimAlani teslimYontemi = YontemSecimi(yontemSec, Mp.PaketYontem(a.MetinVeyaNull("paket_odeme_sekli")));
                    eylemler.Children.Add(teslimYontemi);
                    Ekle(eylemler, Kucuk(Ui.Buton("Teslim edildi", "basari", "onay", () => islem(new Kayit { ["komut"] = "teslim:" + aid, ["yontem"] = teslimYontemi.SeciliDeger }))));
                    if (wa is not null)
                    {
                        Ekle(eylemler, Kucuk(Ui.Buton("Yola çıktı mesajı", "hayalet", "whatsapp", () => Ileti.Baglanti(wa))));
                    }

                    break;
            }

            kolonlar[kol].Elemanlar.Add(SiparisKarti(app, a, kanallar, eylemler));
        }

        // Kuryeye toplu ver
        List<SecimOgesi> kuryeler = app.Listele("personel", new Kosul { ["gorev"] = "kurye", ["aktif"] = 1 }, "ad_soyad ASC").Select(k =>
        {
            long yolda = app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE kurye_id = ? AND durum = 'yolda'", k.Id);
            return new SecimOgesi(k.Id.ToString(Inv), k.Metin("ad_soyad") + (yolda > 0 ? " (" + yolda + " yolda)" : " (boşta)"));
        }).ToList();

        Grid panolar = new();
        // Columns are separated by a fixed 14-pixel spacer column, so board column i goes to grid
        // column i*2. For the four columns that makes seven definitions, and "Yolda / teslim" sits
        // in grid column 6.
        for (int i = 0; i < kolonlar.Length; i++)
        {
            if (i > 0)
            {
                panolar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
            }

            panolar.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 220 });
            (string durum, string baslik, List<UIElement> elemanlar) = kolonlar[i];
            Yigin icerik = Ui.Dikey(8);
            icerik.Children.Add(Dugmeler(Ui.Baslik(baslik, 3), Ui.Rozet(elemanlar.Count.ToString(Inv), "gri")));
            foreach (UIElement e in elemanlar)
            {
                icerik.Children.Add(e);
            }

            // The courier picker and batch button appear only under the ready column, and only
            // when at least one order there has a checkbox.
            if (durum == "hazir" && kuryeyeVer.Count > 0)
            {
                SecimAlani kurye = Ui.Secim(null, kuryeler, placeholder: "Kurye seçin…");
                // The selected ids are gathered when the button is clicked, from the boxes ticked
                // at that moment. The command carries the courier id and that list.
                icerik.Children.Add(Ui.Dikey(6, kurye, Kucuk(Ui.Buton("Seçilenleri yola çıkar", "ana", "arac", () => islem(new Kayit { ["komut"] = "yola", ["kurye_id"] = kurye.SeciliDeger, ["ids"] = kuryeyeVer.Where(x => x.Kutu.IsChecked == true).Select(x => x.Id).ToList() })))));
            }

            // An empty column shows a dash, so it does not look like a rendering gap.
            if (elemanlar.Count == 0)
            {
                icerik.Children.Add(Ui.Ipucu("—"));
            }

            Border kolon = new() { CornerRadius = new CornerRadius(10), Padding = new Thickness(10), Child = icerik };
            kolon.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
            Grid.SetColumn(kolon, i * 2);
            panolar.Children.Add(kolon);
        }

        Yigin sayfaKoku = Ui.Dikey(16,
            Ui.Izgara(bloklar, 2, 16, 420),
            Ui.Kart(panolar, "Açık paket ve gel-al siparişleri (" + paketler.Count + ")", Ui.Ipucu("Sayfa 30 sn'de bir yenilenir")));
        OtomatikYenile(sayfaKoku, 30, b);
        return new SayfaIcerigi(sayfaKoku)
        {
            Aksiyonlar =
            {
                Ui.Buton("Masalar", "hayalet", "izgara", () => Gezgin.Sayfa("pos")),
                Ui.Buton("Mutfak ekranı", "hayalet", "alev", () => Gezgin.Sayfa("mutfak"))
            }
        };
    }

    /// <summary>
    /// Looks up the caller by phone. It shows the customer's card on a unique match, a link list on
    /// several partial matches, and a new-customer form when nothing matches.
    /// </summary>
    static UIElement MusteriKarti(Uygulama app, string tel, Dictionary<long, Kayit> kanallar, Action<Kayit> islem, Action<string?, Dictionary<string, string>?> yonlendir)
    {
        // The normalized number is used for exact matching. The digits-only copy, for example
        // "532123" from "532 123", is used for the partial LIKE search.
        string cozulen = Alan.TelefonCoz(tel);
        string rakam = Regex.Replace(tel, @"\D+", string.Empty);
        // Exact match against either phone column. If several rows match, the lowest id wins.
        Kayit? m = app.Db.Satir("SELECT * FROM musteri WHERE telefon = ? OR telefon2 = ? ORDER BY id LIMIT 1", cozulen, cozulen);
        List<Kayit> ayni = [];
        // The partial search runs only when there is no exact match and the number has at least
        // four digits. It returns up to eight rows sorted by name.
        if (m is null && rakam.Length >= 4)
        {
            ayni = app.Db.Satirlar("SELECT id, ad_soyad, telefon FROM musteri WHERE telefon LIKE ? OR telefon2 LIKE ? ORDER BY ad_soyad LIMIT 8", "%" + rakam + "%", "%" + rakam + "%");
            // A single partial match is treated as found, and the full row is loaded because the
            // LIKE query selects only three columns.
            if (ayni.Count == 1)
            {
                m = app.Db.Satir("SELECT * FROM musteri WHERE id = ?", ayni[0].Id);
            }
        }

        if (m is not null)
        {
            // The customer is reloaded through app.Bul so the rest of the card works with the same
            // kind of record that the other lookups return.
            m = app.Bul("musteri", m.Id)!;
            long mid = m.Id;
            Kayit? bolge = m.Bos("bolge_id") ? null : app.Bul("bolge", m.Tam("bolge_id"));
            Yigin icerik = Ui.Dikey(8);
            if (!m.Bos("kara_liste"))
            {
                icerik.Children.Add(Ui.Uyari("Kara listedeki müşteri: siparişi teyit etmeden hazırlamayın.", "hata"));
            }

            icerik.Children.Add(Dugmeler(Ui.Yazi(m.Metin("ad_soyad"), boyut: 17, kalin: true), Ui.Yazi(Tr.TelefonBicim(m.Metin("telefon")), ikincil: true)));
            if (!m.Bos("adres"))
            {
                icerik.Children.Add(Ui.Yazi(m.Metin("adres"), boyut: 13, kaydir: true));
            }

            if (!m.Bos("adres_tarifi"))
            {
                icerik.Children.Add(Ui.Yazi("Tarif: " + m.Metin("adres_tarifi"), ikincil: true, boyut: 13, kaydir: true));
            }

            if (bolge is not null)
            {
                icerik.Children.Add(Dugmeler(Ui.Rozet(bolge.Metin("ad"), "mavi", true), Ui.Yazi("en az sepet " + Tr.ParaBicim(bolge["min_sepet"]) + " · teslimat " + Tr.ParaBicim(bolge["teslimat_ucreti"]) + " · ~" + bolge.Tam("tahmini_sure_dk") + " dk", boyut: 12.5)));
            }
            else
            {
                icerik.Children.Add(RenkliMetin("Teslimat bölgesi seçilmemiş.", "turuncu"));
            }

            // Days since the last order are computed from the first 10 characters of son_siparis,
            // its date part, compared with Tr.Bugun.
            int? son = m.Bos("son_siparis") ? null : Tr.GunFarki(Tr.AltMetin(m.Metin("son_siparis"), 0, 10), Tr.Bugun());
            icerik.Children.Add(Ui.Ipucu(m.Tam("siparis_sayisi") + " sipariş · " + Tr.ParaBicim(m["toplam_harcama"]) + (son is null ? string.Empty : " · son sipariş " + son + " gün önce") + (m.Ondalik("veresiye_bakiye") > 0 ? " · veresiye " + Tr.ParaBicim(m["veresiye_bakiye"]) : string.Empty)));

            WrapPanel islemler = Dugmeler();
            // Offers one order button per active "paket_kendi" or "gel_al" channel. "paket_kendi"
            // channels get the primary style and truck icon.
            foreach (Kayit k in kanallar.Values.Where(k => !k.Bos("aktif") && k.Metin("tur") is "paket_kendi" or "gel_al"))
            {
                long kid = k.Id;
                bool ana = k.Metin("tur") == "paket_kendi";
                Ekle(islemler, Ui.Buton(k.Metin("ad") + " siparişi", ana ? "ana" : "ikincil", ana ? "kamyon" : "canta", () => Gezgin.Sayfa("pos", new { kanal = kid, musteri = mid })));
            }

            Ekle(islemler, Ui.Buton("Müşteri kartı", "hayalet", "kullanici", () => Gezgin.Ac("musteri", mid)));
            icerik.Children.Add(islemler);

            // The five most recent closed orders, newest first, each with a repeat button that
            // sends "tekrarla:" and the order id.
            List<Kayit> gecmis = app.Listele("adisyon", new Kosul { ["musteri_id"] = mid, ["durum"] = "kapandi" }, "siparis_zamani DESC", 5);
            if (gecmis.Count > 0)
            {
                icerik.Children.Add(Ui.Tablo([new("Tarih / kanal", false, "Auto", 0, false), new("Sipariş", false, "3*", 0, true), "Tutar:sag", new(string.Empty, false, "Auto", 0, false)], gecmis.Select(a =>
                {
                    // The item summary skips lines marked iptal and lists each as quantity ×
                    // product name. The summary is then shortened to 70 characters.
                    string kalemOzeti = string.Join(", ", app.Kalemler("adisyon", a.Id).Where(s => s.Bos("iptal")).Select(s => Tr.SayiKisa(s["miktar"], 4) + "× " + app.GorunumAdi("urun", s.Tam("urun_id"))));
                    long aid = a.Id;
                    return new object[] { IkiSatir(Tr.TarihBicim(a["siparis_zamani"]), app.GorunumAdi("kanal", a.Tam("kanal_id"))), Tr.Kisalt(kalemOzeti, 70), Tr.ParaBicim(a["toplam"]), Kucuk(Ui.Buton("Aynısını tekrarla", "ikincil", "yenile", () => islem(new Kayit { ["komut"] = "tekrarla:" + aid }))) };
                }).ToList()));
            }
            else
            {
                icerik.Children.Add(Ui.Ipucu("Önceki sipariş yok."));
            }

            return Ui.Kart(icerik, "Müşteri");
        }

        // Several partial matches give a list. Clicking one reloads the page with that customer's
        // full number, which then matches exactly.
        if (ayni.Count > 0)
        {
            Yigin liste = Ui.Dikey(4);
            foreach (Kayit k in ayni)
            {
                string numara = k.Metin("telefon");
                liste.Children.Add(Ui.Baglanti(k.Metin("ad_soyad") + " · " + Tr.TelefonBicim(numara), () => yonlendir(null, new Dictionary<string, string> { ["tel"] = numara })));
            }

            return Ui.Kart(liste, "Benzer numaralar");
        }

        // Yeni müşteri kaydı
        List<SecimOgesi> bolgeler = Ogeler(app.Listele("bolge", new Kosul { ["aktif"] = 1 }, "ad ASC"), x => x.Metin("ad"));
        MetinAlani ad = Ui.Metin("Ad soyad", null, null, true);
        // The phone field is pre-filled with the normalized number that found no match.
        MetinAlani telAlani = Ui.Metin("Telefon", cozulen, null, true);
        SecimAlani bolgeSec = Ui.Secim("Teslimat bölgesi", bolgeler, placeholder: "Seçiniz…");
        MetinAlani adres = Ui.UzunMetin("Adres");
        MetinAlani tarif = Ui.Metin("Adres tarifi", placeholder: "ör. Market yanı, 3. kat, zil bozuk");
        OnayAlani kvkk = Ui.Anahtar("KVKK aydınlatma metni bildirildi");
        OnayAlani izin = Ui.Anahtar("Kampanya mesajı (ticari ileti) izni verdi");
        UIElement form = Ui.Form(
            (ad, AlanGenisligi.Yarim), (telAlani, AlanGenisligi.Yarim), (bolgeSec, AlanGenisligi.Yarim), (adres, AlanGenisligi.Yarim), (tarif, AlanGenisligi.Tam), (kvkk, AlanGenisligi.Yarim), (izin, AlanGenisligi.Yarim));
        Button kaydet = Ui.Buton("Müşteriyi kaydet", "ana", "kaydet", () =>
        {
            // Both field errors are set, or cleared with null, before the check, so every missing
            // field is flagged on the same click.
            ad.HataGoster(ad.Deger.Trim().Length == 0 ? "Ad soyad yazın." : null);
            telAlani.HataGoster(telAlani.Deger.Trim().Length == 0 ? "Telefon yazın." : null);
            if (ad.Deger.Trim().Length == 0 || telAlani.Deger.Trim().Length == 0)
            {
                return;
            }

            // The switches are sent as 1 or 0. The other values go as typed, and bolge_id is
            // whatever the picker holds.
            islem(new Kayit
            {
                ["komut"] = "musteri_ekle",
                ["ad_soyad"] = ad.Deger,
                ["telefon"] = telAlani.Deger,
                ["bolge_id"] = bolgeSec.SeciliDeger,
                ["adres"] = adres.Deger,
                ["adres_tarifi"] = tarif.Deger,
                ["kvkk"] = kvkk.Deger ? 1 : 0,
                ["izin"] = izin.Deger ? 1 : 0
            });
        });
        return Ui.Kart(Ui.Dikey(12, form, kaydet), "Yeni müşteri: " + Tr.TelefonBicim(cozulen));
    }
}
