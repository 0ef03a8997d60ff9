/*
 * Builds the cost and pricing page and applies bulk price changes to products. Ciz reads active
 * channels, raw materials whose last purchase price rose past a sector threshold, and active
 * products, then stacks cards: an inflation alarm table, a product table with per-channel unit net
 * profit, and a 30-day menu engineering grid. For managers it adds a checkbox per product and the
 * form from TopluForm, whose button collects the checked ids and passes them with the chosen
 * method, amount, target and rounding step to Guncelle. Guncelle writes the prices inside one
 * database transaction and returns a message, after which the page announces the product change
 * and reloads itself through the page context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CY.Arayuz;
using CY.Veri;

namespace MasaPaket;

/// <summary>Fiyat ve maliyet kararı: enflasyon alarmı, platform kâr oranları,
/// ürün kâr/maliyet tablosu ve toplu fiyat güncelleme araçları.</summary>
public static class MaliyetSayfasi
{
    /// <summary>
    /// Channel ids are turned into selection values and the rounding step is parsed with this
    /// culture, so the decimal separator does not follow the user's regional settings.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Null gives a dash; otherwise the amount is shown as currency, coloured red when below zero,
    /// matching the local Hucre helper in Ciz.
    /// </summary>
    internal static object NetKarMetni(decimal? x) => x is null ? "—" : MpArayuz.RenkliMetin(Tr.ParaBicim(x.Value, "₺"), x.Value < 0 ? "kirmizi" : null);

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var yonetici = app.Kimlik.Yonetici;
        var kanallar = app.Listele("kanal", new Kosul { ["aktif"] = 1 }, "id ASC");
        var platformlar = kanallar.Where(k => k.Metin("tur") == "platform").ToList();
        // The own-package channel may be absent, in which case its profit column shows a dash.
        var kendi = app.Db.Satir("SELECT * FROM kanal WHERE tur = 'paket_kendi' AND aktif = 1 ORDER BY id LIMIT 1");
        // When no active salon channel exists, a default record with zero commission, zero payment
        // rate and zero fixed fee is used, so the table-service profit is always computed.
        var masa = app.Db.Satir("SELECT * FROM kanal WHERE tur = 'salon' AND aktif = 1 ORDER BY id LIMIT 1")
                   ?? new Kayit { ["tur"] = "salon", ["fiyat_tipi"] = "masa_fiyati", ["komisyon_orani"] = 0, ["odeme_hizmet_orani"] = 0, ["sabit_islem_ucreti"] = 0 };
        var platformId = b.Tam("kanal");
        // The channel from the page parameter is used only if it is an active platform; otherwise
        // the first platform is used, and null when there are none.
        var platform = platformlar.FirstOrDefault(k => k.Id == platformId) ?? platformlar.FirstOrDefault();
        var yigin = Ui.Dikey(16);

        // Enflasyon alarmı
        var esik = app.SektorAyarOndalik("fiyat_artis_esigi", 5);
        // The threshold defaults to 5 when the sector setting is missing; materials are listed
        // with the largest increase first.
        var artan = app.Db.Satirlar("SELECT * FROM hammadde WHERE aktif = 1 AND fiyat_degisim_yuzde >= ? ORDER BY fiyat_degisim_yuzde DESC", esik);
        if (artan.Count > 0)
        {
            var satirlar = new List<object?[]>();
            foreach (var h in artan)
            {
                // One query per rising material; DISTINCT keeps a product that uses the material
                // on several recipe lines from appearing twice.
                var etkilenen = app.Db.Satirlar("SELECT DISTINCT u.id, u.ad, u.maliyet_orani, u.hedef_maliyet_orani FROM urun u JOIN recete_kalem k ON k.urun_id = u.id WHERE k.hammadde_id = ? AND u.aktif = 1 ORDER BY u.ad", h.Id);
                object? urunler;
                if (etkilenen.Count == 0)
                    urunler = Ui.Yazi("Reçetede yok", true, 12.8);
                else
                {
                    var akis = MpArayuz.Zengin(); akis.FontSize = 12.5;
                    for (var i = 0; i < etkilenen.Count; i++)
                    {
                        if (i > 0) akis.Inlines.Add(MpArayuz.D(", "));
                        var uid = etkilenen[i].Id;
                        akis.Inlines.Add(MpArayuz.Bag(etkilenen[i].Metin("ad"), () => Gezgin.Ac("urun", uid)));
                        // A product is shown in red when its current cost ratio exceeds its target
                        // ratio.
                        var zarar = etkilenen[i].Ondalik("maliyet_orani") > etkilenen[i].Ondalik("hedef_maliyet_orani");
                        var metin = " %" + Tr.SayiKisa(etkilenen[i]["maliyet_orani"], 1);
                        akis.Inlines.Add(zarar ? MpArayuz.R(metin, "kirmizi") : MpArayuz.S(metin));
                    }
                    urunler = akis;
                }
                satirlar.Add(new object?[]
                {
                    MpArayuz.Kalin(h.Metin("ad")),
                    Tr.ParaBicim(h["onceki_alis_fiyati"], "₺") + " → " + Tr.ParaBicim(h["son_alis_fiyati"], "₺") + " / " + h.Metin("birim"),
                    MpArayuz.RenkliMetin("+%" + Tr.SayiKisa(h["fiyat_degisim_yuzde"], 1), "kirmizi", true),
                    urunler,
                });
            }
            // Row clicks index into artan, which works because satirlar was filled in the same
            // order as artan.
            yigin.Children.Add(Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Hammadde", false, "*"), new TabloSutunu("Alış fiyatı"), (TabloSutunu)"Artış:sag", new TabloSutunu("Etkilenen ürünler (yeni maliyet oranı)", false, "2*", 0, true) },
                satirlar, null, i => Gezgin.Ac("hammadde", artan[i].Id), "Kayıt bulunamadı."),
                "Enflasyon alarmı: son alışta fiyatı %" + Tr.SayiKisa(esik, 4) + "'ten fazla artan hammaddeler"));
        }

        // Platform seçimi
        UIElement? platformSecici = null;
        if (platformlar.Count > 0)
        {
            // Each option shows commission plus payment service rate, e.g. 20 and 2.5 are shown as
            // a total of 22.5 percent.
            var sec = Ui.Secim(null, platformlar.Select(k => new SecimOgesi(k.Id.ToString(Inv), k.Metin("ad") + " (%" + Tr.SayiKisa(k.Ondalik("komisyon_orani") + k.Ondalik("odeme_hizmet_orani"), 1) + ")")), platform?.Id.ToString(Inv));
            sec.Width = 230;
            // Navigation happens only when the picked platform differs from the one shown, so
            // re-selecting the current value does not reload the page.
            sec.Degisti += (_, _) => { if (sec.SeciliDeger is { } v && v != platform?.Id.ToString(Inv)) MpArayuz.Git(b, ("kanal", v)); };
            var etiket = Ui.Yazi("Platform:", true);
            etiket.VerticalAlignment = VerticalAlignment.Center;
            platformSecici = Ui.Yatay(8, etiket, sec);
        }

        // Ürün maliyet ve platform karlılığı tablosu
        var tumUrunler = app.Listele("urun", new Kosul { ["aktif"] = 1 }, "ad ASC");
        // Products furthest over their target come first, e.g. ratio 38 with target 30 (gap 8)
        // sorts above 32 with target 30 (gap 2).
        var liste = tumUrunler.OrderByDescending(u => u.Ondalik("maliyet_orani") - u.Ondalik("hedef_maliyet_orani")).ToList();
        var adim = Mp.Adim(app);
        var seciciler = new List<(long id, System.Windows.Controls.CheckBox kutu)>();
        var tabloSatirlari = new List<object?[]>();
        foreach (var u in liste)
        {
            // A product without a recipe cost is never marked as loss-making, so it is not
            // pre-checked for the bulk update.
            var zarar = u.Ondalik("recete_maliyet") > 0 && u.Ondalik("maliyet_orani") > u.Ondalik("hedef_maliyet_orani");
            var masaKar = Mp.KanalNetKar(u, masa);
            var kendiKar = kendi is null ? (decimal?)null : Mp.KanalNetKar(u, kendi);
            var platformKar = platform is null ? (decimal?)null : Mp.KanalNetKar(u, platform);
            // Without a platform the suggestion is 0, which the row shows as a dash.
            var platformOneri = platform is null ? 0m : Mp.PlatformFiyati(platform, Mp.PaketFiyati(u), adim);
            object? secici = null;
            if (yonetici)
            {
                // Loss-making products start checked; the id and checkbox pair is what TopluForm
                // later reads to find the selection.
                var kutu = new System.Windows.Controls.CheckBox { IsChecked = zarar, VerticalAlignment = VerticalAlignment.Center, ToolTip = "Seç" };
                seciciler.Add((u.Id, kutu));
                secici = kutu;
            }
            var ad = MpArayuz.IkiSatir(u.Metin("ad"), u.Ondalik("recete_maliyet") <= 0 ? "(reçete yok)" : null, true);
            // A second line with the package price appears only when that price is set and differs
            // from the table price by more than 0.001.
            var fiyat = u.Ondalik("paket_fiyati") != 0 && Math.Abs(u.Ondalik("paket_fiyati") - u.Ondalik("satis_fiyati")) > 0.001m
                ? MpArayuz.IkiSatir(Tr.ParaBicim(u["satis_fiyati"], "₺"), "paket " + Tr.ParaBicim(u["paket_fiyati"], "₺"), false)
                : (object)Tr.ParaBicim(u["satis_fiyati"], "₺");
            // Only the two-line case is a StackPanel, and it is right-aligned to match the other
            // numeric columns.
            if (fiyat is StackPanel fiyatYigini)
            {
                fiyatYigini.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                foreach (var satir in fiyatYigini.Children.OfType<System.Windows.Controls.TextBlock>()) satir.TextAlignment = System.Windows.TextAlignment.Right;
            }
            var maliyet = MpArayuz.Zengin(
                zarar ? MpArayuz.R("%" + Tr.SayiKisa(u["maliyet_orani"], 1), "kirmizi", true) : MpArayuz.K("%" + Tr.SayiKisa(u["maliyet_orani"], 1)),
                MpArayuz.S(" / %" + Tr.SayiKisa(u["hedef_maliyet_orani"], 0)));
            maliyet.TextWrapping = System.Windows.TextWrapping.NoWrap; maliyet.FontSize = 12.8;
            tabloSatirlari.Add(new object?[]
            {
                secici, ad, Tr.ParaBicim(u["recete_maliyet"], "₺"), fiyat, maliyet,
                MpArayuz.Kalin(Tr.ParaBicim(u["onerilen_fiyat"], "₺")),
                Hucre(masaKar), Hucre(kendiKar), Hucre(platformKar),
                platformOneri > 0 ? Tr.ParaBicim(platformOneri, "₺") : "—",
            });
        }
        // The ten columns must stay in the same order as the ten cells in each row array; the
        // first, unnamed column holds the checkbox, which is null for non-managers.
        var urunTablo = Ui.Tablo(new[] { new TabloSutunu(string.Empty, false, "46"), new TabloSutunu("Ürün", false, "2*", 150), (TabloSutunu)"Porsiyon maliyeti:sag", (TabloSutunu)"Fiyat:sag", (TabloSutunu)"Maliyet / hedef:sag", (TabloSutunu)"Önerilen:sag", (TabloSutunu)"Masa net kâr:sag", (TabloSutunu)"Kendi paket net:sag", new TabloSutunu((platform?.Metin("ad") ?? "Platform") + " net", true), (TabloSutunu)"Platform fiyat önerisi:sag" },
            tabloSatirlari, null, i => Gezgin.Ac("urun", liste[i].Id), "Aktif ürün yok.");
        var tabloyigi = Ui.Dikey(14, urunTablo);
        // Only managers get the bulk update form, matching the checkboxes created above.
        if (yonetici) tabloyigi.Children.Add(TopluForm(app, b, seciciler));
        yigin.Children.Add(Ui.Kart(tabloyigi, "Ürünlerin maliyeti ve kanal bazlı birim net kârı", platformSecici));
        yigin.Children.Add(MpArayuz.Not("Net kâr = KDV hariç fiyat − platform komisyonu − porsiyon maliyeti. Platform fiyat önerisi, kendi paket kanalınızdaki geliri koruyan fiyattır: (paket fiyatı + sabit ücret) ÷ (1 − komisyon − ödeme hizmet oranı). Platformlarda farklı fiyat uygulamadan önce platform sözleşmenizdeki fiyat eşitliği şartını kontrol edin."));

        // Menü mühendisliği
        var analiz = Mp.UrunSatis(app, Mp.GunEkle(-29), Tr.Bugun());
        var siniflar = Mp.Siniflar.Keys.ToDictionary(k => k, _ => new List<string>(), StringComparer.Ordinal);
        // The dictionary indexer throws if an item's class is not one of the keys in Mp.Siniflar.
        foreach (var s in analiz.Liste) siniflar[s.Sinif].Add(s.Ad + " (" + Tr.SayiKisa(s.Adet, 4) + ")");
        // Each quadrant card lists at most ten items.
        var kartlar = Mp.Siniflar.Keys.Select(k => MpRaporlar.Ceyrek(k, null, siniflar[k].Take(10))).ToList();
        yigin.Children.Add(Ui.Kart(Ui.Izgara(kartlar, 2, 14, 300), "Menü mühendisliği (son 30 gün)",
            Ui.Buton("Ayrıntılı rapor", "hayalet", "grafik", () => Gezgin.Rapor("urun-satis"))));

        var icerik = new SayfaIcerigi(yigin) { Aksiyonlar = { Ui.Buton("Fiyat listesi", "hayalet", "etiket", () => Gezgin.Sayfa("fiyat-listesi")) } };
        // The purchase invoice button needs write permission on purchases, and the page reloads
        // only when a record was actually created.
        if (app.Kimlik.Izin("alis", "yaz"))
            icerik.Aksiyonlar.Add(Ui.Buton("Alış faturası gir", "ikincil", "ekle", () => { if (Gezgin.YeniKayit("alis") is not null) b.Yenile(); }));
        return icerik;

        static object Hucre(decimal? x) => x is null ? "—" : MpArayuz.RenkliMetin(Tr.ParaBicim(x.Value, "₺"), x < 0 ? "kirmizi" : null);
    }

    /// <summary>
    /// Builds the bulk update controls; selections and the checked boxes are read when the button
    /// is clicked, not when the form is built.
    /// </summary>
    static UIElement TopluForm(Uygulama app, SayfaBaglami b, List<(long id, System.Windows.Controls.CheckBox kutu)> kutular)
    {
        var yontem = Ui.Secim(null, new[] { new SecimOgesi("oneri", "Önerilen fiyata çek"), new SecimOgesi("yuzde", "Yüzde artır"), new SecimOgesi("tutar", "Tutar ekle") }, "oneri");
        yontem.Width = 190;
        var deger = Ui.Metin(null, null, "% ya da TL");
        deger.Width = 110;
        var hedef = Ui.Secim(null, new[] { new SecimOgesi("ikisi", "Masa ve paket fiyatı"), new SecimOgesi("masa", "Yalnız masa fiyatı"), new SecimOgesi("paket", "Yalnız paket fiyatı") }, "ikisi");
        hedef.Width = 190;
        // Rounding options come from the sector definition when it defines choices, otherwise from
        // a fixed list; the initial choice comes from the sector setting, defaulting to "5".
        var ayar = app.Tanim.Ayarlar.TryGetValue("yuvarlama_adimi", out var alan) && alan.Secenekler is not null
            ? alan.Secenekler.Select(kv => new SecimOgesi(kv.Key, kv.Value)).ToList()
            : new List<SecimOgesi> { new("0.5", "0,50 TL"), new("1", "1 TL"), new("5", "5 TL"), new("10", "10 TL") };
        var adim = Ui.Secim(null, ayar, app.SektorAyarMetin("yuvarlama_adimi", "5"));
        adim.Width = 110;
        var uygula = Ui.Buton("Fiyatları güncelle", "ana", "etiket", () =>
        {
            if (!Ileti.Sor("Seçili ürünlerin fiyatı güncellenecek. Onaylıyor musunuz?", "Toplu fiyat güncelleme", "Güncelle", "Vazgeç")) return;
            var ids = kutular.Where(k => k.kutu.IsChecked == true).Select(k => k.id).ToList();
            // Unselected dropdowns fall back to the suggested-price method, both prices and a step
            // of 1.
            var sonuc = Guncelle(app, ids, yontem.SeciliDeger ?? "oneri", deger.Deger, hedef.SeciliDeger ?? "ikisi", adim.SeciliDeger ?? "1");
            // A null result means the update did not complete, so nothing is announced and the
            // page is not reloaded.
            if (sonuc is not null) { app.Bildir("basari", sonuc); KayitIslemleri.Duyur("urun"); b.Yenile(); }
        });
        var ic = MpArayuz.Dugmeler(Ui.Yazi("Seçili ürünlere:", false, 13, true), yontem, deger, hedef, adim, uygula);
        foreach (var oge in ic.Children.OfType<System.Windows.FrameworkElement>()) oge.VerticalAlignment = VerticalAlignment.Center;
        var kutu = new System.Windows.Controls.Border { CornerRadius = new System.Windows.CornerRadius(9), BorderThickness = new System.Windows.Thickness(1), Padding = new System.Windows.Thickness(14, 10, 6, 2), Child = ic };
        kutu.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "CardAltBrush");
        kutu.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "LineBrush");
        return kutu;
    }

    /// <summary>Seçili ürünlerin masa ve/veya paket fiyatını toplu günceller.
    /// "oneri": fiyat yalnız yükseltilir; "yuzde": mevcut fiyata % ekler;
    /// "tutar": mevcut fiyata sabit tutar ekler. Sonuç fiyat yukarı yuvarlanır.</summary>
    public static string? Guncelle(Uygulama app, IReadOnlyCollection<long> ids, string yontem, string degerMetni, string hedef, string adimMetni)
    {
        // The manager check is repeated here because this method is public and can be called
        // without the form.
        if (!app.Kimlik.Yonetici)
        {
            app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.");
            return null;
        }
        string? mesaj = null;
        // mesaj is assigned only after the transaction body returns; if it throws, for example on
        // an empty selection, mesaj stays null.
        MpArayuz.Dene(app, () => mesaj = app.Db.Islem(() =>
        {
            if (ids.Count == 0) throw new Hata("Fiyatı güncellenecek ürünleri işaretleyin.");
            var deger = Mp.Sayi(degerMetni);
            // Comma or dot is accepted, so "0,5" becomes 0.5; an unparsable or zero step falls
            // back to 1.
            var adim = decimal.TryParse(adimMetni.Replace(',', '.'), System.Globalization.NumberStyles.Float, Inv, out var a) && a != 0 ? a : 1;
            var sayi = 0;
            foreach (var id in ids)
            {
                var u = app.Bul("urun", id);
                // Products that no longer exist are skipped and not counted.
                if (u is null) continue;
                var alanlar = new Kayit();
                if (hedef is "masa" or "ikisi") alanlar["satis_fiyati"] = F(u.Ondalik("satis_fiyati"));
                // The package price starts from Mp.PaketFiyati rather than the raw column value.
                if (hedef is "paket" or "ikisi") alanlar["paket_fiyati"] = F(Mp.PaketFiyati(u));
                // The count grows once per saved product, not once per changed field.
                if (alanlar.Count > 0) { app.Kaydet("urun", alanlar, id, null, KaydetSecenek.SessizSecenek); sayi++; }
                decimal F(decimal fiyat)
                {
                    // "yuzde" on 120 with 10 gives 132, "tutar" with 15 gives 135, and a negative
                    // value lowers the price; the default keeps the larger of current and
                    // suggested price, so 100 with a suggestion of 95 stays 100.
                    var ilk = yontem switch
                    {
                        "yuzde" => fiyat * (1 + deger / 100),
                        "tutar" => fiyat + deger,
                        _ => Math.Max(fiyat, u.Ondalik("onerilen_fiyat")),
                    };
                    // The raw result is passed with the rounding step to Mp.Yukari before being
                    // saved.
                    return Mp.Yukari(ilk, adim);
                }
            }
            return sayi + " ürünün fiyatı güncellendi. Masa üstü fiyat listesini yeniden yazdırmayı unutmayın.";
        }));
        return mesaj;
    }
}
