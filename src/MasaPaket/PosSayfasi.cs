/*
 * Builds the point-of-sale screen as one page that switches between a table plan and a ticket view
 * based on its navigation parameters. Ciz reads the table, channel, customer, platform number and
 * ticket id from the page context. It uses the explicit ticket if given, otherwise the table's
 * open ticket. It defines two closures used by every button: Islem runs a command record through
 * Mp.PosIslem in a transaction and then navigates, and Ayni re-navigates with the current context
 * plus extra keys. Panels never change data directly. A button either hands Islem a Kayit keyed by
 * "komut", or calls Ayni with new parameters so the next draw shows a sub-panel such as options,
 * comp/void confirmation or bill splitting.
 */
namespace MasaPaket;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Arayuz;
using CY.Veri;
using static MasaPaket.MpArayuz;

/// <summary>Masa planı ve adisyon ekranı: masalar, ürünler, kalemler, PIN onaylı ikram / iptal, indirim,
/// ödeme, veresiye, masa taşıma / birleştirme ve hesap bölme. Bütün işlemler <see cref="Mp.PosIslem"/> ile yürür.</summary>
public static class PosSayfasi
{
    /// <summary>
    /// Invariant culture keeps ids and amounts that travel as text independent of the machine's
    /// locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Throughout this page, 0 from Tam means the parameter is absent.
        long masa = Tam(b, "masa");
        // Holds the context for an order not yet saved: the table, the channel for a new order,
        // the customer, and the platform number, which is trimmed and becomes empty text when
        // missing.
        var baglam = new PosBaglami(masa, Tam(b, "kanal"), Tam(b, "musteri"), (b.Al("platformNo") ?? string.Empty).Trim());
        long aid = Tam(b, "adisyon");
        // An explicit ticket id wins. Otherwise the table's open ticket is used. With neither, the
        // view is for a new order that has no record yet.
        Kayit? adisyon = aid != 0 ? app.Bul("adisyon", aid) : masa != 0 ? Mp.MasaAcikAdisyon(app, masa) : null;

        // Adisyon henüz yokken yeni siparişin bağlamı korunur; adisyon açılınca yalnız kimliği taşınır.
        (string, object?)[] Temel() => adisyon is not null
            ? [("adisyon", adisyon.Id)]
            : [("masa", masa), ("kanal", baglam.YeniKanal), ("musteri", baglam.Musteri), ("platformNo", baglam.PlatformNo), ("kisi", b.Al("kisi"))];
        // Navigates back to this page with the Temel context followed by any extra pairs, so
        // sub-panels open without losing the order context.
        void Ayni(params (string, object?)[] ek) => Git(b, [.. Temel(), .. ek]);

        // This is the single path for every command button, so success messages, receipts and
        // navigation behave the same for all of them.
        void Islem(Kayit p)
        {
            PosSonucu? sonuc = null;
            // sonuc is assigned inside the lambda, so the success branch runs only when Dene
            // reports success and a result was actually produced.
            if (Dene(app, () => sonuc = app.Db.Islem(() => Mp.PosIslem(app, p, adisyon, baglam))) && sonuc is not null)
            {
                if (sonuc.Mesaj is not null) app.Bildir("basari", sonuc.Mesaj);
                KayitIslemleri.Duyur("adisyon");
                // A receipt page opens only when the result names both a receipt type and a ticket
                // id.
                if (sonuc.Fis is not null && sonuc.Adisyon is long fisId) Gezgin.Sayfa("fis", new { adisyon = fisId, tur = sonuc.Fis });
                // When Plan is set, Git with no parameters makes Ciz draw the table plan.
                // Otherwise the page reloads on the resulting ticket, keeping the category tab and
                // passing any "tutar" from Ek, which pre-fills the payment panel and opens it.
                if (sonuc.Plan) Git(b);
                else Git(b, ("adisyon", sonuc.Adisyon), ("tutar", sonuc.Ek.GetValueOrDefault("tutar")), ("kategori", Tam(b, "kategori")));
                return;
            }

            // On failure the page is redrawn in place without navigating away.
            b.Yenile();
        }

        // The plan appears only when there is no ticket, no table and no channel for a new order.
        // Any one of these leads to the ticket view.
        return adisyon is null && masa == 0 && baglam.YeniKanal == 0
            ? Plan(app, b, Cevir.Bool(b.Al("sade")), Islem)
            : Adisyon(app, b, adisyon, masa, baglam, Islem, Ayni);
    }

    // ============================ MASA PLANI ============================

    static object Plan(Uygulama app, SayfaBaglami b, bool sade, Action<Kayit> islem)
    {
        // All tables are listed, closed ones too. GroupBy below keeps this sort order both within
        // each section and in the order sections first appear.
        var masalar = app.Listele("masa", new Kosul(), "sira ASC, ad ASC");
        // Quick products use the same filter as the ticket view: active, flagged hizli_dugme, and
        // not sold out.
        var hizlilar = app.Listele("urun", new Kosul { ["aktif"] = 1, ["hizli_dugme"] = 1, ["tukendi"] = 0 }, "ad ASC");
        var govde = Ui.Dikey(16);
        if (!sade)
        {
            // Tables asking for the bill also count as occupied. sade mode skips these stats, the
            // subtitle and the delivery button.
            int dolu = masalar.Count(m => m.Metin("durum") is "dolu" or "hesap_istendi");
            govde.Children.Add(Ui.Izgara(new[]
            {
                Ui.Istatistik("Dolu masa", dolu + " / " + masalar.Count, "izgara", dolu > 0 ? "sari" : "gri"),
                Ui.Istatistik("Hesap isteyen", masalar.Count(m => m.Metin("durum") == "hesap_istendi").ToString(Inv), "fis", "kirmizi"),
                Ui.Istatistik("Açık tutar", Tr.ParaBicim(masalar.Sum(m => m.Ondalik("acik_tutar"))), "para", "mavi"),
            }));
        }

        foreach (var bolum in masalar.GroupBy(m => m.Metin("bolum")))
        {
            var kutular = bolum.Select(m => (UIElement)MasaKutusu(app, b, m, hizlilar, islem)).ToList();
            // An empty section key falls back to the heading "Masalar". sade mode fits six boxes
            // per row instead of five.
            govde.Children.Add(Ui.Bolum(bolum.Key.Length > 0 ? app.Goster("masa", "bolum", bolum.Key) : "Masalar", Ui.Izgara(kutular, sade ? 6 : 5, 12, 150)));
        }

        if (masalar.Count == 0) govde.Children.Add(Ui.Bos("Henüz masa tanımlanmamış.", "izgara", Ui.Buton("Masa ekle", "ana", "ekle", () => Gezgin.YeniKayit("masa"))));
        // Redraws the plan on a timer, passing 30 as the interval, so table states and amounts
        // stay current without navigation.
        OtomatikYenile(govde, 30, b);
        var icerik = new SayfaIcerigi(govde) { Baslik = "Masalar", AltBaslik = sade ? null : "Masaya dokunun: boş masada yeni adisyon açılır, dolu masada adisyon gelir." };
        if (!sade) icerik.Aksiyonlar.Add(Ui.Buton("Paket servis", "ikincil", "kamyon", () => Gezgin.Sayfa("paket")));
        return icerik;
    }

    static Border MasaKutusu(Uygulama app, SayfaBaglami b, Kayit m, List<Kayit> hizlilar, Action<Kayit> islem)
    {
        string durum = m.Metin("durum");
        // Occupied is yellow, bill requested is red, closed is grey, and any other status is
        // green.
        string renk = durum switch { "dolu" => "sari", "hesap_istendi" => "kirmizi", "kapali" => "gri", _ => "yesil" };
        var kap = new Border { CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1, 4, 1, 1), Padding = new Thickness(12, 10, 12, 10), MinHeight = 86 };
        kap.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        kap.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        var ic = Ui.Dikey(2, Ui.Yazi(m.Metin("ad"), boyut: 18, kalin: true), Ui.Yazi(m.Tam("kapasite") + " kişilik", true, 12));
        // The open ticket is looked up only for occupied or bill-requested tables. For any other
        // table a click starts a new order on that table instead.
        Kayit? acik = durum is "dolu" or "hesap_istendi" ? Mp.MasaAcikAdisyon(app, m.Id) : null;
        // The amount and elapsed minutes come from the table row's acik_tutar and acilis_zamani,
        // not from the ticket.
        if (acik is not null)
            ic.Children.Add(Ui.Yazi(Tr.ParaBicim(m["acik_tutar"]) + " · " + Mp.DkBicim(Mp.DkFarki(m["acilis_zamani"])), boyut: 12.5, kalin: true));
        else if (durum == "kapali")
            ic.Children.Add(Ui.Yazi("Kullanıma kapalı", true, 12));
        kap.Child = ic;
        // Closed tables get no click handler and no quick buttons.
        if (durum != "kapali")
        {
            long id = m.Id;
            kap.Cursor = Cursors.Hand;
            // Setting Handled stops the routed click from bubbling further. An open ticket is
            // opened by its id, otherwise the table id starts a new order there.
            kap.MouseLeftButtonUp += (_, e) => { e.Handled = true; if (acik is not null) Git(b, ("adisyon", acik.Id)); else Git(b, ("masa", id)); };
            // Hızlı düğme: adisyonu açmadan masaya ekler ve mutfağa gönderir (ör. bir tur çay).
            if (hizlilar.Count > 0)
                ic.Children.Add(Dugmeler(hizlilar.Select(u => (UIElement)Kucuk(Ui.Buton(u.Metin("ad"), "ikincil", "alev", () => islem(new Kayit { ["komut"] = "hizli", ["urun_id"] = u.Id, ["masa"] = id })))).ToArray()));
        }

        return kap;
    }

    // ============================ ADİSYON ============================

    static object Adisyon(Uygulama app, SayfaBaglami b, Kayit? a, long masa, PosBaglami baglam, Action<Kayit> islem, Action<(string, object?)[]> ayni)
    {
        // An order not yet saved counts as open so products can be added. For a saved ticket
        // Mp.AcikMi decides from its status, and a ticket that is not open becomes read-only.
        bool acik = a is null || Mp.AcikMi(a.Metin("durum"));
        // The ticket's own table takes precedence over the table in the navigation parameters.
        long masaId = a?.Tam("masa_id") ?? masa;
        // Channel order: the ticket's own channel, then the "salon" channel for a new table order
        // (0 if none exists), then the channel chosen for the new order.
        Kayit? kanal = Mp.Kanal(app, a?.Tam("kanal_id") ?? (masa != 0 ? Mp.KanalId(app, "salon") ?? 0 : baglam.YeniKanal));
        // Without a channel record the order is treated as dine-in, so product filtering uses the
        // salon rules.
        string kanalTur = kanal?.Metin("tur") ?? "salon";
        var kalemler = a is null ? new List<Kayit>() : app.Kalemler("adisyon", a.Id);
        long id = a?.Id ?? 0;
        // The guest count field appears only for a table order with no ticket yet. It defaults to
        // the value kept in parameters, or 1.
        MetinAlani? kisi = a is null && masaId != 0 ? Ui.Metin("Kişi", b.Al("kisi") ?? "1") : null;

        // While the guest count field exists, every command built here carries "kisi", so
        // whichever command opens the ticket also receives the typed guest count.
        Kayit Komut(string komut, params (string Ad, object? Deger)[] alanlar)
        {
            var p = new Kayit { ["komut"] = komut };
            if (kisi is not null) p["kisi"] = kisi.Deger;
            foreach (var (ad, d) in alanlar) p[ad] = d;
            return p;
        }

        // --- Başlık ---
        string baslik = a is not null ? Mp.Etiket(app, a) : masaId != 0 ? "Masa " + app.GorunumAdi("masa", masaId) : "Yeni " + (kanal?.Metin("ad") ?? "sipariş");
        var ust = Dugmeler(Ui.Yazi(baslik, boyut: 20, kalin: true), KanalRozeti(kanal));
        if (a is not null)
        {
            string durum = a.Metin("durum");
            Ekle(ust, Ui.Rozet(Mp.Etiketi(Mp.Durumlar, durum, durum), Mp.Etiketi(Mp.DurumRenk, durum, "gri")));
            // Builds "no · N kişi · waiter · customer", leaving out each part whose field is
            // blank.
            Ekle(ust, Ui.Yazi(a.Metin("no") + (a.Bos("kisi_sayisi") ? string.Empty : " · " + a.Tam("kisi_sayisi") + " kişi")
                + (a.Bos("garson_id") ? string.Empty : " · " + app.GorunumAdi("personel", a.Tam("garson_id")))
                + (a.Bos("musteri_id") ? string.Empty : " · " + app.GorunumAdi("musteri", a.Tam("musteri_id"))), true, 13));
            // The delivery address is shown only for tickets without a table.
            if (a.Bos("masa_id") && !a.Bos("teslim_adresi")) Ekle(ust, Ui.Yazi(a.Metin("teslim_adresi"), true, 12.5, false, true));
        }
        else if (kisi is not null)
        {
            kisi.Width = 90;
            kisi.Kutu.TextChanged += (_, _) => b.Parametreler["kisi"] = kisi.Deger; // yeniden çizimde Temel() ile korunur
            Ekle(ust, kisi);
        }

        // --- Sol: kategoriler ve ürünler ---
        var sol = Ui.Dikey(12);
        if (acik)
        {
            var kategoriler = app.Listele("kategori", new Kosul { ["aktif"] = 1 }, "sira ASC, ad ASC");
            // Uses the category from parameters, else the first active category, else 0.
            long katId = Tam(b, "kategori") is var k && k != 0 ? k : kategoriler.FirstOrDefault()?.Id ?? 0;
            sol.Children.Add(Sekmeler(kategoriler.Select(c => (c.Id.ToString(Inv), c.Metin("ad"))), katId.ToString(Inv), s => ayni([("kategori", s)])));
            // Any channel other than salon or gel_al is treated as delivery, and there only
            // products with paket_satisa_acik set are listed.
            bool paketKanal = kanalTur is not ("salon" or "gel_al");
            var urunler = app.Listele("urun", new Kosul { ["aktif"] = 1, ["kategori_id"] = katId }, "ad ASC").Where(u => !paketKanal || !u.Bos("paket_satisa_acik")).ToList();
            void UrunSec(Kayit u)
            {
                // A product with options opens the option panel by re-navigating with "urun". Any
                // other product is added at once with no quantity field.
                if (Mp.UrunSecenekleri(app, u).Count > 0) ayni([("kategori", katId), ("urun", u.Id)]);
                else islem(Komut("ekle", ("urun_id", u.Id)));
            }
            var dugmeler = urunler.Select(u => (UIElement)UrunDugmesi(app, u, kanal, () => UrunSec(u))).ToList();
            sol.Children.Add(dugmeler.Count > 0 ? Ui.Izgara(dugmeler, 4, 8, 120) : Ui.Ipucu("Bu kategoride satışa açık ürün yok."));
            // Quick buttons appear only for table orders. They go through UrunSec, so a quick
            // product with options still opens the option panel.
            var hizlilar = app.Listele("urun", new Kosul { ["aktif"] = 1, ["hizli_dugme"] = 1, ["tukendi"] = 0 }, "ad ASC");
            if (hizlilar.Count > 0 && masaId != 0)
                sol.Children.Add(Ui.Bolum("Hızlı", Dugmeler(hizlilar.Select(u => (UIElement)Kucuk(Ui.Buton(u.Metin("ad"), "ikincil", "alev", () => UrunSec(u)))).ToArray())));
            long urunId = Tam(b, "urun");
            // The add command carries the option ids as comma-separated text, plus the quantity
            // and note exactly as typed.
            if (urunId != 0 && app.Bul("urun", urunId) is { } secili) sol.Children.Add(SecenekPaneli(app, secili, kanal, (sec, miktar, not) => islem(Komut("ekle", ("urun_id", secili.Id), ("secenek", sec), ("miktar", miktar), ("not", not)))));
        }

        // --- Sağ: kalemler, toplamlar, işlemler ---
        var sag = Ui.Dikey(12);
        sag.Children.Add(Kalemler(app, b, kalemler, acik, islem, ayni, Komut));
        if (a is not null)
        {
            sag.Children.Add(Toplamlar(a));
            // The actions panel appears only for a saved ticket that is still open.
            if (acik) sag.Children.Add(Islemler(app, b, a, kalemler, islem, ayni, Komut));
        }

        var fisler = Dugmeler();
        if (a is not null)
        {
            Ekle(fisler, Kucuk(Ui.Buton("Hesap fişi", "hayalet", "yazdir", () => Gezgin.Sayfa("fis", new { adisyon = id, tur = "hesap" }))));
            Ekle(fisler, Kucuk(Ui.Buton("Mutfak fişi", "hayalet", "yazdir", () => Gezgin.Sayfa("fis", new { adisyon = id, tur = "mutfak" }))));
            // The delivery slip is offered only for tickets without a table.
            if (a.Bos("masa_id")) Ekle(fisler, Kucuk(Ui.Buton("Paket fişi", "hayalet", "yazdir", () => Gezgin.Sayfa("fis", new { adisyon = id, tur = "paket" }))));
            sag.Children.Add(fisler);
        }

        // The products column takes 3 parts of the width and the ticket column takes 2.
        var govde = Ui.Dikey(14, ust, Ui.Kolonlar(18, (Ui.Kart(sol, "Ürünler"), 3), (Ui.Kart(sag, "Adisyon"), 2)));
        // Inserted at index 1 so the read-only notice sits between the header and the columns.
        if (!acik) govde.Children.Insert(1, Ui.Uyari("Bu adisyon " + Mp.Etiketi(Mp.Durumlar, a!.Metin("durum")).ToLowerInvariant() + "; değişiklik yapılamaz.", "bilgi"));
        var icerik = new SayfaIcerigi(govde) { Baslik = baslik, AltBaslik = a is null ? "İlk ürün eklenince adisyon açılır." : null };
        icerik.Aksiyonlar.Add(Ui.Buton("Masalar", "ikincil", "izgara", () => Git(b)));
        // Sending to the kitchen needs a saved, open ticket.
        if (acik && a is not null)
            icerik.Aksiyonlar.Add(Ui.Buton("Mutfağa gönder", "ana", "gonder", () => islem(Komut("gonder"))));
        return icerik;
    }

    static Button UrunDugmesi(Uygulama app, Kayit u, Kayit? kanal, Action tikla)
    {
        // Sold-out products stay listed but disabled, and show "Tükendi" instead of the channel
        // price.
        bool tukendi = !u.Bos("tukendi");
        Button d = Ui.Buton(u.Metin("ad") + "\n" + (tukendi ? "Tükendi" : Tr.ParaBicim(Mp.KanalFiyati(u, kanal))), tukendi ? "hayalet" : "ikincil", null, tikla);
        d.IsEnabled = !tukendi;
        d.MinHeight = 58;
        return d;
    }

    static UIElement SecenekPaneli(Uygulama app, Kayit urun, Kayit? kanal, Action<string, string, string> ekle)
    {
        var secimler = new List<(long Id, CheckBox Kutu)>();
        var ic = Ui.Dikey(10);
        // Builds one section per option group. A group heading gets an asterisk when any of its
        // options is mandatory.
        foreach (var (grup, liste) in Mp.UrunSecenekleri(app, urun))
        {
            bool zorunlu = liste.Any(s => !s.Bos("zorunlu"));
            var satir = Dugmeler();
            foreach (var s in liste)
            {
                // The price difference is appended as "(+amount)" only when it is non-zero.
                var kutu = new CheckBox { Content = s.Metin("ad") + (s.Ondalik("fiyat_farki") != 0 ? " (+" + Tr.ParaBicim(s["fiyat_farki"]) + ")" : string.Empty) };
                secimler.Add((s.Id, kutu));
                Ekle(satir, kutu);
            }

            ic.Children.Add(Ui.Bolum(app.Goster("secenek", "grup", grup) + (zorunlu ? " *" : string.Empty), satir));
        }

        var miktar = Ui.Metin("Adet", "1");
        var not = Ui.Metin("Not", null, "Örn. az pişmiş");
        ic.Children.Add(Ui.Form((miktar, AlanGenisligi.Yarim), (not, AlanGenisligi.Yarim)));
        // Only checked boxes are joined. For example, checked ids 4 and 9 give "4,9", and no
        // checks give an empty string.
        ic.Children.Add(Dugmeler(Ui.Buton("Ekle", "ana", "ekle", () => ekle(string.Join(",", secimler.Where(x => x.Kutu.IsChecked == true).Select(x => x.Id.ToString(Inv))), miktar.Deger, not.Deger))));
        return Ui.Kart(ic, urun.Metin("ad") + " — " + Tr.ParaBicim(Mp.KanalFiyati(urun, kanal)));
    }

    static UIElement Kalemler(Uygulama app, SayfaBaglami b, List<Kayit> kalemler, bool acik, Action<Kayit> islem, Action<(string, object?)[]> ayni, Func<string, (string, object?)[], Kayit> komut)
    {
        // An empty line list shows a hint instead of the table.
        if (kalemler.Count == 0) return Ui.Bos("Adisyon boş: soldan ürün ekleyin.", "yemek");
        var satirlar = new List<object?[]>();
        foreach (var k in kalemler)
        {
            long kid = k.Id;
            string ad = Tr.SayiKisa(k["miktar"], 2) + " × " + app.GorunumAdi("urun", k.Tam("urun_id"));
            // Status precedence: voided, then comped, then "Gönderilmedi" when the kitchen status
            // is blank, otherwise the label for the kitchen status.
            string durum = !k.Bos("iptal") ? "İptal" : !k.Bos("ikram") ? "İkram" : k.Bos("mutfak_durumu") ? "Gönderilmedi" : app.Goster("adisyon_kalem", "mutfak_durumu", k["mutfak_durumu"]);
            var eylem = Dugmeler();
            // Lines not yet sent to the kitchen can be changed directly. The change is encoded in
            // the command text as "adet:id:1", "adet:id:-1" or "sil:id".
            if (acik && k.Bos("mutfak_durumu"))
            {
                Ekle(eylem, Kucuk(Ui.Buton("+", "hayalet", null, () => islem(komut("adet:" + kid + ":1", [])))));
                Ekle(eylem, Kucuk(Ui.Buton("−", "hayalet", null, () => islem(komut("adet:" + kid + ":-1", [])))));
                Ekle(eylem, Kucuk(Ui.Buton("Sil", "tehlike", "sil", () => islem(komut("sil:" + kid, [])))));
            }
            else if (acik && k.Bos("iptal") && k.Bos("ikram"))
            {
                // A sent line that is neither voided nor comped is changed only through the
                // reason-and-PIN panel, which opens by re-navigating with kalem and islem.
                Ekle(eylem, Kucuk(Ui.Buton("İkram", "hayalet", "kalp", () => ayni([("kalem", kid), ("islem", "ikram")]))));
                Ekle(eylem, Kucuk(Ui.Buton("İptal", "hayalet", "kapat", () => ayni([("kalem", kid), ("islem", "iptal")]))));
            }

            satirlar.Add([IkiSatir(ad, k.MetinVeyaNull("secenek_metni")), durum, Tr.ParaBicim(k["tutar"]), eylem]);
        }

        // The last column sizes to its buttons, and the item column takes the remaining
        // proportional width.
        return Ui.Tablo([new TabloSutunu("Kalem", oran: "3*"), "Durum", "Tutar:sag", new TabloSutunu("", false, "Auto")], satirlar);
    }

    static UIElement Toplamlar(Kayit a)
    {
        var satirlar = new List<(string, object?)> { ("Ara toplam", a["ara_toplam"]) };
        // Discount and delivery rows appear only when non-zero, and the discount is shown as a
        // negative amount.
        if (a.Ondalik("indirim_tutari") != 0) satirlar.Add(("İndirim", -a.Ondalik("indirim_tutari")));
        if (a.Ondalik("teslimat_ucreti") != 0) satirlar.Add(("Teslimat ücreti", a["teslimat_ucreti"]));
        satirlar.Add(("Toplam", a["toplam"]));
        satirlar.Add(("Ödenen", a["odenen"] ?? 0m));
        satirlar.Add(("Kalan", a["kalan"]));
        // Only the Toplam and Kalan rows are bold. A null odenen is shown as 0.
        return Ui.Tablo(["Toplamlar", "Tutar:sag"], satirlar.Select(s => new object?[] { s.Item1, s.Item1 is "Toplam" or "Kalan" ? Kalin(Tr.ParaBicim(s.Item2)) : Tr.ParaBicim(s.Item2) }).ToList());
    }

    // ============================ İŞLEM PANELLERİ ============================

    static UIElement Islemler(Uygulama app, SayfaBaglami b, Kayit a, List<Kayit> kalemler, Action<Kayit> islem, Action<(string, object?)[]> ayni, Func<string, (string, object?)[], Kayit> komut)
    {
        var kutu = Ui.Dikey(8);
        bool masali = !a.Bos("masa_id");
        decimal kalan = a.Ondalik("kalan");
        // Customers with kara_liste = 0 are loaded once and shared by the payment, credit and info
        // panels.
        var musteriler = Ogeler(app.Listele("musteri", new Kosul { ["kara_liste"] = 0 }, "ad_soyad ASC", 500), m => m.Metin("ad_soyad"));

        var tuslar = Dugmeler();
        if (masali) Ekle(tuslar, Kucuk(Ui.Buton("Hesap iste", "ikincil", "fis", () => islem(komut("hesap", [])))));
        // "Kapat" appears once the remainder is at most 0.009, so a remainder under one cent still
        // allows closing.
        if (kalan <= 0.009m) Ekle(tuslar, Kucuk(Ui.Buton("Kapat", "basari", "onay", () => islem(komut("kapat", [])))));
        // Bill splitting opens at 2 people.
        Ekle(tuslar, Kucuk(Ui.Buton("Hesap böl", "hayalet", "hesap", () => ayni([("bol", 2)]))));
        kutu.Children.Add(tuslar);

        // İkram / iptal onayı: mutfağa gitmiş satır için gerekçe ve PIN.
        long kalemId = Tam(b, "kalem");
        // The confirmation panel appears only when the line id from parameters belongs to this
        // ticket.
        if (kalemId != 0 && kalemler.FirstOrDefault(k => k.Id == kalemId) is { } kalem)
        {
            // Any islem value other than "iptal" is handled as a comp.
            string tur = b.Al("islem") == "iptal" ? "iptal" : "ikram";
            var neden = Ui.Secim("Gerekçe", Ogeler(Mp.IptalNedenleri), "diger");
            var pin = Ui.Metin("Onay PIN'i", null, "Kasiyer / yönetici PIN");
            kutu.Children.Add(Ui.Kart(Ui.Dikey(8, Ui.Yazi(app.GorunumAdi("urun", kalem.Tam("urun_id")) + " × " + Tr.SayiKisa(kalem["miktar"], 2), kalin: true),
                Ui.Form((neden, AlanGenisligi.Yarim), (pin, AlanGenisligi.Yarim)),
                Dugmeler(Ui.Buton(tur == "iptal" ? "İptal et" : "İkram et", "tehlike", "onay", () => islem(komut("onay", [("kalem_id", kalem.Id), ("tur", tur), ("neden", neden.SeciliDeger), ("pin", pin.Deger)]))),
                    Ui.Buton("Vazgeç", "hayalet", null, () => ayni([])))), tur == "iptal" ? "Satır iptali" : "İkram onayı"));
        }

        // Hesap bölme: kişi başı pay ve işaretlenen satırların payı.
        long bol = Tam(b, "bol");
        // The split panel is shown while "bol" is positive. The person buttons re-navigate with a
        // new count from 2 to 6.
        if (bol > 0)
        {
            // Only lines that are neither voided nor comped can be marked for a partial share.
            var isaretler = kalemler.Where(k => k.Bos("iptal") && k.Bos("ikram")).Select(k => (k.Id, Kutu: new CheckBox { Content = Tr.SayiKisa(k["miktar"], 2) + " × " + app.GorunumAdi("urun", k.Tam("urun_id")) + " — " + Tr.ParaBicim(k["tutar"]) })).ToList();
            // Each person's share is the remainder divided by the count and rounded. For example,
            // 90 over 3 shows 30.
            var ic = Ui.Dikey(8, Ui.Yazi(bol + " kişiye eşit: kişi başı " + Tr.ParaBicim(Mp.Yuvarla(kalan / bol)), kalin: true),
                Dugmeler(Enumerable.Range(2, 5).Select(n => (UIElement)Kucuk(Ui.Buton(n + " kişi", n == bol ? "ikincil" : "hayalet", null, () => ayni([("bol", n)])))).ToArray()));
            foreach (var (_, k) in isaretler) ic.Children.Add(k);
            // Sends the marked line ids as comma-separated text under "kalem". If the result
            // carries "tutar" in Ek, Islem passes it on and the payment panel opens pre-filled.
            ic.Children.Add(Dugmeler(Ui.Buton("İşaretlilerin payı", "ana", "hesap", () => islem(komut("bol", [("kalem", string.Join(",", isaretler.Where(x => x.Kutu.IsChecked == true).Select(x => x.Id.ToString(Inv))))])))));
            kutu.Children.Add(Ui.Kart(ic, "Hesap bölme"));
        }

        // The amount defaults to the remainder unless a "tutar" parameter came back from a
        // previous command. That parameter also opens this panel expanded.
        string tutarOn = b.Al("tutar") ?? Tr.SayiKisa(kalan, 2);
        kutu.Children.Add(Acilir("Ödeme al", () =>
        {
            var tutar = Ui.Metin("Tutar", tutarOn);
            // The veresiye_tahsilat method is left out here. Putting the balance on credit is the
            // separate panel below.
            var yontem = Ui.Secim("Yöntem", Ogeler(Mp.Yontemler.Where(kv => kv.Key != "veresiye_tahsilat")), "nakit");
            var marka = Ui.Secim("Yemek kartı", Ogeler(Mp.YemekKartlari), null, "Yemek kartıyla ödemede seçin");
            var bahsis = Ui.Metin("Bahşiş", null, "İsteğe bağlı");
            // The customer defaults to the ticket's customer, which is relevant when paying on
            // credit.
            var musteri = Ui.Secim("Müşteri (veresiye)", musteriler, Cevir.Metin(a["musteri_id"]), "Seçin…");
            var pin = Ui.Metin("Yönetici PIN'i", null, "Limit aşımında");
            return Ui.Dikey(8, Ui.Form((tutar, AlanGenisligi.Yarim), (yontem, AlanGenisligi.Yarim), (marka, AlanGenisligi.Yarim), (bahsis, AlanGenisligi.Yarim), (musteri, AlanGenisligi.Yarim), (pin, AlanGenisligi.Yarim)),
                Dugmeler(Ui.Buton("Tahsil et", "basari", "para", () => islem(komut("odeme", [("tutar", tutar.Deger), ("yontem", yontem.SeciliDeger), ("marka", marka.SeciliDeger), ("bahsis", bahsis.Deger), ("musteri_id", musteri.SeciliDeger), ("pin", pin.Deger)])))));
        }, b.Al("tutar") is not null));

        kutu.Children.Add(Acilir("Veresiyeye yaz", () =>
        {
            var musteri = Ui.Secim("Müşteri", musteriler, Cevir.Metin(a["musteri_id"]), "Seçin…");
            var pin = Ui.Metin("Yönetici PIN'i", null, "Limit aşımında");
            // Only the customer and PIN are sent. The button label shows the whole remainder being
            // put on the customer's account.
            return Ui.Dikey(8, Ui.Form((musteri, AlanGenisligi.Yarim), (pin, AlanGenisligi.Yarim)),
                Dugmeler(Ui.Buton("Kalanı (" + Tr.ParaBicim(kalan) + ") hesaba yaz", "ikincil", "cuzdan", () => islem(komut("veresiye", [("musteri_id", musteri.SeciliDeger), ("pin", pin.Deger)])))));
        }));

        kutu.Children.Add(Acilir("İndirim", () =>
        {
            // Both fields start from the stored rate and manual amount, or 0 when null, and are
            // sent as typed text.
            var oran = Ui.Metin("Oran (%)", Tr.SayiKisa(a["indirim_orani"] ?? 0m, 2));
            var tutar = Ui.Metin("Tutar (₺)", Tr.SayiKisa(a["indirim_elle"] ?? 0m, 2));
            var pin = Ui.Metin("Onay PIN'i", null, "Garson sınırı aşarsa");
            return Ui.Dikey(8, Ui.Form((oran, AlanGenisligi.Yarim), (tutar, AlanGenisligi.Yarim), (pin, AlanGenisligi.Yarim)),
                Dugmeler(Ui.Buton("Uygula", "ikincil", "yuzde", () => islem(komut("indirim", [("oran", oran.Deger), ("tutar", tutar.Deger), ("pin", pin.Deger)])))));
        }));

        if (masali)
        {
            kutu.Children.Add(Acilir("Masa taşı / birleştir", () =>
            {
                // The current table and closed tables are excluded. An occupied target is labelled
                // as a merge.
                var hedef = Ui.Secim("Hedef masa", Ogeler(app.Listele("masa", new Kosul(), "sira ASC, ad ASC").Where(m => m.Id != a.Tam("masa_id") && m.Metin("durum") != "kapali"), m => m.Metin("ad") + (m.Metin("durum") == "bos" ? string.Empty : " (dolu: birleştirilir)")), null, "Masa seçin…");
                return Ui.Dikey(8, hedef, Dugmeler(Ui.Buton("Taşı", "ikincil", "ileri", () => islem(komut("tasi", [("hedef_masa", hedef.SeciliDeger)])))));
            }));
        }

        kutu.Children.Add(Acilir("Adisyon bilgileri", () =>
        {
            var kisiSayisi = Ui.Metin("Kişi sayısı", Cevir.Metin(a["kisi_sayisi"]));
            var garson = BagSecimi(app, a, "Garson", "garson_id", "personel", Ogeler(app.Listele("personel", new Kosul { ["aktif"] = 1 }, "ad_soyad ASC"), p => p.Metin("ad_soyad")));
            var musteri = BagSecimi(app, a, "Müşteri", "musteri_id", "musteri", musteriler);
            var not = Ui.Metin("Müşteri notu", a.Metin("musteri_notu"));
            var alanlar = new List<(UIElement, AlanGenisligi)> { (kisiSayisi, AlanGenisligi.Yarim), (garson, AlanGenisligi.Yarim), (musteri, AlanGenisligi.Yarim), (not, AlanGenisligi.Yarim) };
            MetinAlani? adres = null, platformNo = null;
            SecimAlani? bolge = null, odemeSekli = null;
            // Delivery fields exist only for tickets without a table. For table tickets the
            // null-conditional reads send null for them.
            if (!masali)
            {
                adres = Ui.Metin("Teslim adresi", a.Metin("teslim_adresi"));
                bolge = Ui.Secim("Bölge", Ogeler(app.Listele("bolge", new Kosul(), "ad ASC"), z => z.Metin("ad")), Cevir.Metin(a["bolge_id"]), "Seçin…");
                platformNo = Ui.Metin("Platform sipariş no", a.Metin("platform_siparis_no"));
                odemeSekli = Ui.Secim("Ödeme şekli", Ogeler(Mp.PaketOdeme), a.MetinVeyaNull("paket_odeme_sekli"), "Seçin…");
                alanlar.AddRange([(adres, AlanGenisligi.Tam), (bolge, AlanGenisligi.Yarim), (platformNo, AlanGenisligi.Yarim), (odemeSekli, AlanGenisligi.Yarim)]);
            }

            // Save sends every field, changed or not, under the single "bilgi" command.
            return Ui.Dikey(8, Ui.Form([.. alanlar]), Dugmeler(Ui.Buton("Kaydet", "ikincil", "kaydet", () => islem(komut("bilgi",
            [
                ("kisi_sayisi", kisiSayisi.Deger), ("garson_id", garson.SeciliDeger), ("musteri_id", musteri.SeciliDeger), ("musteri_notu", not.Deger),
                ("teslim_adresi", adres?.Deger), ("bolge_id", bolge?.SeciliDeger), ("platform_siparis_no", platformNo?.Deger), ("paket_odeme_sekli", odemeSekli?.SeciliDeger),
            ])))));
        }));

        kutu.Children.Add(Acilir("Adisyonu iptal et", () =>
        {
            var neden = Ui.Metin("Neden", null, "Örn. müşteri gelmedi");
            var pin = Ui.Metin("Onay PIN'i", null, "Kasiyer / yönetici PIN");
            return Ui.Dikey(8, Ui.Form((neden, AlanGenisligi.Yarim), (pin, AlanGenisligi.Yarim)),
                Dugmeler(Ui.Buton("Adisyonu iptal et", "tehlike", "kapat", () => islem(komut("iptal_et", [("neden", neden.Deger), ("pin", pin.Deger)])))));
        }));
        return kutu;
    }

    /// <summary>Adisyonun bağlantı alanı için seçim: adisyondaki değer listede yoksa görünüm adıyla eklenir,
    /// model alanı zorunlu tutmuyorsa boş seçenek de vardır (kayıt formunun bağlantı seçimi gibi).</summary>
    static SecimAlani BagSecimi(Uygulama app, Kayit a, string etiket, string alan, string tablo, List<SecimOgesi> ogeler)
    {
        long secili = a.Tam(alan);
        string deger = secili.ToString(Inv);
        // For example, a waiter whose personel row is no longer active is missing from the aktif =
        // 1 list and gets inserted first.
        if (secili != 0 && ogeler.All(o => o.Deger != deger)) ogeler = [new SecimOgesi(deger, app.GorunumAdi(tablo, secili)), .. ogeler];
        // A field missing from the adisyon model counts as optional, which adds the empty choice
        // and drops the "Seçin…" placeholder.
        bool zorunlu = app.Varlik("adisyon").Alan(alan)?.Zorunlu == true;
        return Ui.Secim(etiket, ogeler, secili != 0 ? deger : null, zorunlu ? "Seçin…" : null, !zorunlu);
    }
}
