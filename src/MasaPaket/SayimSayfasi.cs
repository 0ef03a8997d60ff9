/*
 * Builds a stock-count page that lists active raw materials, optionally filtered by a group tab,
 * with one input box per row and a printable count form. Ciz reads the group from the page context
 * and fetches rows with the same query the form uses. The save button collects each row's typed
 * text and passes it to Kaydet. Inside one database transaction, Kaydet records a count-difference
 * movement wherever the count differs from stored stock, stamps the count date and returns a
 * summary. The page then announces the changed tables and redraws.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MasaPaket;

/// <summary>Stok sayımı sayfası: grup sekmeleri, sayım girişi ve yazdırılabilir sayım formu.</summary>
public static class SayimSayfasi
{
    /// <summary>Hammadde grup alanının seçenekleri; Tümü sayfada ayrı sekme olarak eklenir.</summary>
    private static OrderedDictionary<string, string> Gruplar(Uygulama app) =>
        app.Varlik("hammadde").Alan("grup")?.Secenekler ?? new OrderedDictionary<string, string>();

    /// <summary>Liste ve PDF formu aynı sorguyu kullanır.</summary>
    private static List<CY.Veri.Kayit> Hammaddeler(Uygulama app, string grup)
    {
        var kosul = new Kosul { ["aktif"] = 1 };
        // An empty group adds no group condition, so every active item is listed.
        if (grup.Length > 0) kosul["grup"] = grup;
        return app.Listele("hammadde", kosul, "grup ASC, ad ASC");
    }

    /// <summary>Boş satır değişmez; sayılan değer yalnız fark varsa stok hareketi üretir.</summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var gruplar = Gruplar(app);
        var grup = b.Al("grup") ?? string.Empty;
        // An unknown group key falls back to all groups, which keeps the later gruplar[grup]
        // lookup for the PDF title on an existing key.
        if (!gruplar.ContainsKey(grup)) grup = string.Empty;
        var liste = Hammaddeler(app, grup);
        // Each record is kept paired with its box, so the save handler reads values in list order.
        var kutular = new List<(Kayit K, MetinAlani A)>();
        var satirlar = new List<object?[]>();
        foreach (var h in liste)
        {
            // Days since the last count, or null if never counted; for example 10 days shows "10
            // gün önce" in orange, while 7 or fewer shows it uncoloured.
            var gecen = !h.Bos("son_sayim_tarihi") ? (int?)Tr.GunFarki(h.Metin("son_sayim_tarihi"), Tr.Bugun()) : null;
            var alan = Ui.Metin();
            alan.Width = 120;
            alan.Kutu.ToolTip = "Sayılan " + h.Metin("ad");
            kutular.Add((h, alan));
            satirlar.Add(new object?[]
            {
                MpArayuz.IkiSatir(h.Metin("ad"), Mp.Etiketi(gruplar, h.MetinVeyaNull("grup")), true),
                Tr.SayiKisa(h["mevcut_stok"]) + " " + h.Metin("birim"), alan,
                Tr.ParaBicim(h["ortalama_maliyet"]),
                gecen.HasValue ? MpArayuz.RenkliMetin(gecen + " gün önce", gecen > 7 ? "turuncu" : null)
                    : MpArayuz.RenkliMetin("Hiç sayılmadı", "kirmizi")
            });
        }
        var sekmeler = new List<(string Anahtar, string Baslik)> { new(string.Empty, "Tümü") };
        sekmeler.AddRange(gruplar.Select(kv => (kv.Key, kv.Value)));
        // Picking the "Tümü" tab sends null so the group parameter is dropped.
        UIElement icerik = MpArayuz.Sekmeler(sekmeler, grup, k => MpArayuz.Git(b, ("grup", k.Length > 0 ? k : null)));
        var tablo = Ui.Tablo(
            new CY.Arayuz.TabloSutunu[]
            {
                new CY.Arayuz.TabloSutunu("Hammadde", false, "2*"),
                "Program stoğu:sag", new CY.Arayuz.TabloSutunu("Sayılan"), "Ort. maliyet:sag",
                new CY.Arayuz.TabloSutunu("Son sayım")
            },
            satirlar, null, null,
            "Bu grupta aktif hammadde yok.");
        var kart = Ui.Dikey(14, tablo);
        // The save button and note appear only when there is at least one row.
        if (satirlar.Count > 0)
        {
            var kaydet = Ui.Buton("Sayımı kaydet", "ana", "kaydet", () =>
            {
                // Box values are read at click time, not when the page is drawn.
                var girilen = kutular.Select(k => (k.K, k.A.Deger)).ToList();
                var mesaj = Kaydet(app, girilen);
                // mesaj stays null unless the transaction delegate returned, so a failed save
                // shows no success notice and triggers no refresh.
                if (mesaj is null) return;
                app.Bildir("basari", mesaj);
                KayitIslemleri.Duyur("stok_hareket");
                KayitIslemleri.Duyur("hammadde");
                b.Yenile();
            });
            var not = MpArayuz.Not("Boş bırakılan satırlar değişmez. Fark sayım farkı hareketi olarak işlenir.");
            not.VerticalAlignment = VerticalAlignment.Center;
            kart.Children.Add(MpArayuz.Dugmeler(kaydet, not));
        }
        return new SayfaIcerigi(Ui.Dikey(16, icerik, Ui.Kart(kart)))
        {
            Aksiyonlar = { Ui.Buton("Sayım formu yazdır", "hayalet", "yazdir", () =>
                DisaAktar.Pdf(app, Form(app, grup), "Stok sayım formu - " + (grup.Length > 0 ? gruplar[grup] : "Tüm gruplar") + " - " + Tr.Bugun())) }
        };
    }

    /// <summary>Sayım farkı için stok hareketi üretir ve farkın maliyet karşılığını bildirir.</summary>
    public static string? Kaydet(Uygulama app, IEnumerable<(Kayit K, string Deger)> girilen)
    {
        string? mesaj = null;
        MpArayuz.Dene(app, () => mesaj = app.Db.Islem(() =>
        {
            int sayilan = 0; decimal etki = 0;
            foreach (var (h, deger) in girilen)
            {
                var metin = (deger ?? string.Empty).Trim();
                // Blank or whitespace entries are skipped entirely: they get no movement, no date
                // stamp and are not counted.
                if (metin.Length == 0) continue;
                var miktar = Tr.SayiCoz(metin);
                // A negative or unparsable amount throws and stops the loop, so no summary message
                // is produced.
                if (miktar is null || miktar < 0) throw new Hata(h.Metin("ad") + " için geçerli bir miktar girin.");
                // Stock is re-read from the database rather than taken from the listed record, and
                // a null stock counts as zero.
                var simdiki = app.Db.DegerOndalik("SELECT COALESCE(mevcut_stok,0) FROM hammadde WHERE id = ?", h.Id);
                var fark = Mp.Yuvarla(miktar.Value - simdiki, 3);
                // The difference is already rounded to 3 decimals, so this passes any nonzero
                // difference. For example, stored 12.5 and counted 12.25 gives a movement of
                // -0.25, and with an average cost of 40 the cost effect is -10.
                if (Math.Abs(fark) >= 0.0005m)
                {
                    app.Kaydet("stok_hareket", new Kayit
                    {
                        ["hammadde_id"] = h.Id, ["tur"] = "sayim_farki", ["miktar"] = fark,
                        ["tarih"] = Tr.Simdi(),
                        ["aciklama"] = "Sayım (program " + Tr.SayiKisa(simdiki) + ", sayılan " + Tr.SayiKisa(miktar.Value) + ")"
                    }, null, null, KaydetSecenek.SessizSecenek);
                    etki += fark * h.Ondalik("ortalama_maliyet");
                }
                // The count date is stamped even when the count matched, because the item was
                // still counted.
                app.Db.Guncelle("hammadde", new Kayit { ["son_sayim_tarihi"] = Tr.Bugun() }, h.Id);
                sayilan++;
            }
            // If every box was blank, an error is raised instead of a summary.
            if (sayilan == 0) throw new Hata("Sayılan miktar girilmedi.");
            return sayilan + " hammadde sayıldı. Sayım farkının maliyet karşılığı: " + Tr.ParaBicim(etki) + ".";
        }));
        // The cache is cleared whether or not the save succeeded.
        app.Motor.OnbellekTemizle();
        return mesaj;
    }

    /// <summary>Sayılan ve Not sütunları elle doldurulmak üzere boş bırakılan sayım formu.</summary>
    public static BelgeYazici Form(Uygulama app, string grup)
    {
        var gruplar = Gruplar(app);
        var b = BelgeServisi.Yazici(app, "Stok sayım formu",
            grup.Length > 0 && gruplar.TryGetValue(grup, out var grupAdi) ? grupAdi : "Tüm gruplar",
            null, Saat.Bugun);
        // The last two cells stay empty so they can be filled in by hand on paper.
        var satirlar = Hammaddeler(app, grup).Select(h => (IReadOnlyList<string>)new[]
        {
            h.Metin("kod"), h.Metin("ad"), Mp.Etiketi(gruplar, h.MetinVeyaNull("grup")), h.Metin("birim"),
            Tr.SayiKisa(h["mevcut_stok"]), string.Empty, string.Empty
        }).ToList();
        // Seven relative widths, one for each header.
        b.Tablo(new[] { "Kod", "Hammadde", "Grup", "Birim", "Program stoğu", "Sayılan", "Not" }, satirlar,
            new[] { 4 }, null, new[] { 1.1f, 3.4f, 1.6f, .9f, 1.4f, 1.6f, 1.8f });
        b.Imzalar("Sayımı yapan", "Kontrol eden");
        return b;
    }

}
