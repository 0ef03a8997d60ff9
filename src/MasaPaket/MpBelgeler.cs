/*
 * Renders the restaurant's non-fiscal printouts: the order slip, delivery slip, end-of-shift
 * report, recipe cost card, credit-account statement and courier payout sheet. Each public method
 * takes a record plus the application object. It looks up related rows through `app` and writes
 * sections to a `BelgeYazici` in a fixed order: header tables or boxes, then an item table via
 * `BelgeServisi.TabloYaz`, then totals, then notes and signatures. The first five methods fill a
 * writer they are given. `KuryeDokumu` creates its own writer through `BelgeServisi.Yazici` and
 * returns it. Money goes through `ParaBicim`, and counts use the invariant culture `Inv` so digits
 * do not follow the machine locale.
 */
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static CY.Veri.Tr;
using static MasaPaket.Mp;

namespace MasaPaket;

/// <summary>
/// Adisyon, paket fişi, gün sonu raporu, reçete kartı ve veresiye ekstresi belgeleri (bilgi fişi, mali değeri yoktur).
/// </summary>
public static class MpBelgeler
{
    /// <summary>Bilgi fişi - bu bir mali belge değildir; mali fiş yazar kasadan alınır.</summary>
    public static void HesapFisi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // The customer row is looked up only when `musteri_id` is set; otherwise it stays null,
        // and the `?? "—"` on the right column prints a dash instead.
        var musteri = !kayit.Bos("musteri_id") ? app.Bul("musteri", kayit.Tam("musteri_id")) : null;

        b.IkiSutun(
            sol: s => s.TanimTablosu([("Adisyon no", kayit.Metin("no")), (kayit.Bos("masa_id") ? "Sipariş" : "Masa", Etiket(app, kayit)),
                                       ("Kanal", app.GorunumAdi("kanal", kayit.Tam("kanal_id"))), ("Açılış", kayit["siparis_zamani"].TarihSaatBicim())]),
            sag: s => s.TanimTablosu([("Garson", kayit.Bos("garson_id") ? "—" : app.GorunumAdi("personel", kayit.Tam("garson_id"))),
                                       ("Kişi sayısı", kayit.Bos("kisi_sayisi") ? "—" : kayit.Tam("kisi_sayisi").ToString(Inv)),
                                       ("Müşteri", musteri?.Metin("ad_soyad") ?? "—"),
                                       ("Kapanış", kayit.Bos("kapanis_zamani") ? "Açık" : kayit["kapanis_zamani"].TarihSaatBicim())]));

        // Running line number for printed items. It advances only for rows that are actually
        // added, so skipped items leave no gaps in the numbering.
        var no = 1;
        var satirlar = new List<IReadOnlyList<string>>();
        foreach (var k in app.Kalemler("adisyon", kayit.Id))
        {
            // Only items for which `Bos("iptal")` is true are printed. The others are dropped from
            // the table and from the numbering.
            if (k.Bos("iptal"))
            {
                // The unit price shown includes the option surcharge: a base price of 80 with an
                // option amount of 15 prints 95. The Tutar column still comes from the stored
                // `tutar` field, not from this sum.
                var birimFiyat = k.Ondalik("birim_fiyat") + k.Ondalik("secenek_tutari");
                // Option text goes on a second line under the product name. When `Bos("ikram")` is
                // false, the amount cell shows the word İkram instead of a price.
                satirlar.Add([(no++).ToString(Inv), app.GorunumAdi("urun", k.Tam("urun_id")) + (k.Bos("secenek_metni") ? "" : "\n" + k.Metin("secenek_metni")),
                              k["miktar"].SayiKisa(2), birimFiyat.ParaBicim(), $"%{k["kdv_orani"].SayiKisa(4)}", k.Bos("ikram") ? k["tutar"].ParaBicim() : "İkram"]);
            }
        }
        // `enSaglar` lists column indexes 0, 2, 3, 4 and 5, which is every column except the
        // product name at index 1.
        BelgeServisi.TabloYaz(b, ["#", "Ürün", "Adet", "Birim fiyat", "KDV", "Tutar"], satirlar, enSaglar: [0, 2, 3, 4, 5]);

        // Summary lines are built in print order: subtotal, optional discount and delivery fee,
        // included VAT, one line per payment, optional remainder, and the grand total last.
        var ekler = new List<(string, string)>
        {
            ("Ara toplam", kayit["ara_toplam"].ParaBicim()),
        };
        // The discount and delivery fee lines appear only when the stored amount is positive, so
        // zero-value lines are left out.
        if (kayit.Ondalik("indirim_tutari") > 0)
        {
            ekler.Add(("İndirim", "− " + kayit["indirim_tutari"].ParaBicim()));
        }
        if (kayit.Ondalik("teslimat_ucreti") > 0)
        {
            ekler.Add(("Teslimat ücreti", kayit["teslimat_ucreti"].ParaBicim()));
        }
        ekler.Add(("İçindeki KDV", kayit["kdv_tutari"].ParaBicim()));
        // Payments for this order are printed in ascending date order. The method label falls back
        // to the raw `yontem` text when `Yontemler` has no label for it.
        foreach (var odeme in app.Listele("odeme", new Kosul { ["adisyon_id"] = kayit.Id }, orderBy: "tarih ASC"))
        {
            ekler.Add((odeme["tarih"].TarihSaatBicim() + " · " + Etiketi(Yontemler, odeme.MetinVeyaNull("yontem"), odeme.Metin("yontem")), odeme["tutar"].ParaBicim()));
        }
        // The 0.009 threshold hides rounding dust: a remainder of 0.005 is not printed, while 0.01
        // is.
        if (kayit.Ondalik("kalan") > 0.009m)
        {
            ekler.Add(("Kalan", kayit["kalan"].ParaBicim()));
        }
        ekler.Add(("Genel toplam (KDV dahil)", kayit["toplam"].ParaBicim()));
        b.Toplamlar(ekler);

        // The fiscal receipt number is added in parentheses only when `okc_fis_no` is filled.
        b.Not("**Bu belge bilgi fişidir, mali değeri yoktur.** Mali fiş yazar kasadan (ÖKC) ya da e-Arşiv fatura olarak ayrıca düzenlenir"
              + (kayit.Bos("okc_fis_no") ? "" : " (belge no: " + kayit.Metin("okc_fis_no") + ")")
              + ". Fiyatlarımıza KDV dahildir; servis ücreti, kuver ya da masa ücreti alınmaz. Bahşiş isteğe bağlıdır ve tutara dahil değildir.");
    }

    /// <summary>Paket fişi - teslimat bilgileri ve kapıda tahsil edilecek tutar.</summary>
    public static void PaketFisi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // Customer and delivery zone are each optional, and every later use guards against null.
        var musteri = !kayit.Bos("musteri_id") ? app.Bul("musteri", kayit.Tam("musteri_id")) : null;
        var bolge = !kayit.Bos("bolge_id") ? app.Bul("bolge", kayit.Tam("bolge_id")) : null;

        // The delivery box lines are built first and filtered afterwards. `teslim_adresi` on the
        // order takes precedence over the customer's saved address. The address is split into one
        // line per row after removing carriage returns, so "A\r\nB" becomes "A" and "B".
        string[] teslimat =
        [
            "**" + (musteri?.Metin("ad_soyad") ?? "Müşteri") + "**",
            (musteri?.Metin("telefon") ?? "").TelefonBicim(),
            .. (kayit.Bos("teslim_adresi") ? (musteri?.Metin("adres") ?? "") : kayit.Metin("teslim_adresi"))
                .Replace("\r", "").Split('\n'),
            musteri != null && !musteri.Bos("adres_tarifi") ? "**Tarif:** " + musteri.Metin("adres_tarifi") : "",
            bolge != null ? "Bölge: " + bolge.Metin("ad") + " (~" + bolge.Tam("tahmini_sure_dk") + " dk)" : "",
        ];
        // Entries that are blank after trimming, such as a missing phone, directions or zone, are
        // removed before the box is drawn.
        b.Kutular(
            new KutuIcerigi("Teslimat", teslimat.Where(s => s.Trim().Length > 0).ToArray()),
            new KutuIcerigi("Sipariş",
            [
                "**" + Etiket(app, kayit) + "** · " + kayit.Metin("no"),
                app.GorunumAdi("kanal", kayit.Tam("kanal_id")) + (kayit.Bos("platform_siparis_no") ? "" : " · No: " + kayit.Metin("platform_siparis_no")),
                "Sipariş: " + kayit["siparis_zamani"].TarihSaatBicim(),
                "Kurye: " + (kayit.Bos("kurye_id") ? "—" : app.GorunumAdi("personel", kayit.Tam("kurye_id"))),
            ]));

        var satirlar = new List<IReadOnlyList<string>>();
        foreach (var k in app.Kalemler("adisyon", kayit.Id))
        {
            // As on the order slip, only rows where `Bos("iptal")` is true are listed.
            if (k.Bos("iptal"))
            {
                satirlar.Add([k["miktar"].SayiKisa(2),
                              "**" + app.GorunumAdi("urun", k.Tam("urun_id")) + "**" + (k.Bos("secenek_metni") ? "" : "\n" + k.Metin("secenek_metni")),
                              k.Bos("ikram") ? k["tutar"].ParaBicim() : "İkram"]);
            }
        }
        // The quantity and amount columns, indexes 0 and 2, are passed in `enSaglar`.
        BelgeServisi.TabloYaz(b, ["Adet", "Ürün", "Tutar"], satirlar, enSaglar: [0, 2]);
        // The amount to collect is floored at zero, so an overpaid order with a remainder of −5
        // prints 0.
        b.Toplamlar([
            ("Toplam", kayit["toplam"].ParaBicim()),
            ("Ödeme şekli", Etiketi(PaketOdeme, kayit.MetinVeyaNull("paket_odeme_sekli"), "—")),
            ("Kapıda tahsil edilecek", Math.Max(0, kayit.Ondalik("kalan")).ParaBicim()),
        ]);
        // The customer's note is printed only when present. The fixed disclaimer note and the
        // courier/recipient signatures always follow.
        if (!kayit.Bos("musteri_notu"))
        {
            b.Not("**Not:** " + kayit.Metin("musteri_notu"));
        }
        b.Not("Bilgi fişidir, mali değeri yoktur. Fiyatlara KDV dahildir.");
        b.Imzalar("Teslim eden kurye", "Teslim alan");
    }

    /// <summary>Gün sonu raporu - vardiya özeti, nakit sayımı ve yazar kasa Z raporu farkı.</summary>
    public static void GunSonuRaporu(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // Every per-shift figure below, including counts, revenue, payment splits, tips, treats
        // and cancellations, is read by column name from the row returned by `VardiyaToplamlar`.
        var toplamlar = VardiyaToplamlar(app, kayit.Id);

        b.IkiSutun(
            sol: s => s.TanimTablosu([("Vardiya", kayit.Metin("no")), ("Kasiyer", app.KullaniciAdi(kayit.TamVeyaNull("kasiyer_id"))),
                                       ("Açılış", kayit["acilis"].TarihSaatBicim()),
                                       ("Kapanış", kayit.Bos("kapanis") ? "Açık" : kayit["kapanis"].TarihSaatBicim()),
                                       ("Kapanan adisyon", toplamlar.Tam("adisyon_sayisi").ToString(Inv) + " · ciro " + ParaYaz(toplamlar["ciro"]))]),
            sag: s => s.TanimTablosu([
                ("Nakit tahsilat", ParaYaz(toplamlar["nakit_tahsilat"])),
                ("Kart", ParaYaz(toplamlar["kart_tahsilat"])),
                ("Yemek kartı", ParaYaz(toplamlar["yemek_karti_tahsilat"])),
                ("Online / platform / havale", ParaYaz(toplamlar["diger_tahsilat"])),
                ("Veresiye satış / tahsilat", ParaYaz(toplamlar["veresiye_satis"]) + " / " + ParaYaz(toplamlar["veresiye_tahsilat"])),
                ("Bahşiş (ciro dışı)", ParaYaz(toplamlar["bahsis_toplam"])),
            ]));

        // Expected cash = opening cash + cash takings + credit-account collections − expenses paid
        // from the till. Example: 500 + 1200 + 300 − 150 = 1850.
        var beklenen = kayit.Ondalik("acilis_nakit") + toplamlar.Ondalik("nakit_tahsilat") + toplamlar.Ondalik("veresiye_tahsilat") - toplamlar.Ondalik("kasadan_gider");
        // Counted cash, the count difference and the Z report fields are read from the shift
        // record as stored. Each prints a dash when it is null.
        b.Kutu("Nakit sayımı", k => k.TanimTablosu(
        [
            ("Açılış nakdi", ParaYaz(kayit["acilis_nakit"])),
            ("+ Nakit ve veresiye tahsilatı", ParaYaz(toplamlar.Ondalik("nakit_tahsilat") + toplamlar.Ondalik("veresiye_tahsilat"))),
            ("− Kasadan gider", ParaYaz(toplamlar["kasadan_gider"])),
            ("= Beklenen nakit", "**" + ParaYaz(beklenen) + "**"),
            ("Sayılan nakit", kayit["sayilan_nakit"] == null ? "—" : ParaYaz(kayit["sayilan_nakit"])),
            ("Sayım farkı", "**" + (kayit["fark"] == null ? "—" : ParaYaz(kayit["fark"])) + "**"),
            ("Yazar kasa Z raporu", (kayit.Bos("okc_z_no") ? "—" : kayit.Metin("okc_z_no")) + " · " + (kayit["okc_z_toplam"] == null ? "—" : ParaYaz(kayit["okc_z_toplam"]))),
            ("Z raporu farkı (Z − nakit − kart − yemek kartı)", "**" + (kayit["okc_fark"] == null ? "—" : ParaYaz(kayit["okc_fark"])) + "**"),
        ]));

        // Closed orders of this shift are grouped per channel, with revenue and commission sums.
        // COALESCE turns empty sums into 0, and the channel with the highest revenue comes first.
        var kanallar = app.Db.Satirlar("SELECT kanal_id, COUNT(*) AS n, COALESCE(SUM(toplam),0) AS t, COALESCE(SUM(platform_komisyon),0) AS k FROM adisyon WHERE vardiya_id = ? AND durum = 'kapandi' GROUP BY kanal_id ORDER BY t DESC", kayit.Id);
        // The channel table is skipped entirely when the shift has no closed orders.
        if (kanallar.Count > 0)
        {
            BelgeServisi.TabloYaz(b, ["Kanal", "Adisyon", "Ciro", "Komisyon"],
                kanallar.Select(r => (IReadOnlyList<string>)[app.GorunumAdi("kanal", r.Tam("kanal_id")), r.Tam("n").ToString(Inv), ParaYaz(r["t"]), ParaYaz(r["k"])]), enSaglar: [1, 2, 3]);
        }

        // Only expenses of this shift with payment method `nakit_kasadan` are listed, in date
        // order. The table is omitted when there are none.
        var gider = app.Listele("gider", new Kosul { ["vardiya_id"] = kayit.Id, ["odeme_yontemi"] = "nakit_kasadan" }, orderBy: "tarih ASC");
        if (gider.Count > 0)
        {
            BelgeServisi.TabloYaz(b, ["Kasadan gider", "Açıklama", "Tutar"],
                gider.Select(g => (IReadOnlyList<string>)[app.Goster("gider", "kategori", g["kategori"]), g.Metin("aciklama"), ParaYaz(g["tutar"])]), enSaglar: [2]);
        }

        // The shift's own note is appended after the treat and cancellation totals only when
        // `aciklama` is filled.
        b.Not("İkram toplamı " + ParaYaz(toplamlar["ikram_toplam"]) + " · iptal toplamı " + ParaYaz(toplamlar["iptal_toplam"]) + ". " + (kayit.Bos("aciklama") ? "" : "Not: " + kayit.Metin("aciklama")));
        b.Imzalar("Kasiyer", "Kontrol eden");
    }

    /// <summary>Reçete kartı (porsiyon maliyet kartı).</summary>
    public static void ReceteKarti(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // Cost ratio and target ratio are printed with one decimal, taken as stored on the
        // product. No cost is recomputed here.
        b.IkiSutun(
            sol: s => s.TanimTablosu([("Ürün", "**" + kayit.Metin("ad") + "** · " + kayit.Metin("urun_kodu")), ("Kategori", app.GorunumAdi("kategori", kayit.Tam("kategori_id"))),
                                       ("Reçete verimi", kayit["verim_porsiyon"].SayiKisa(2) + " porsiyon"), ("Hazırlama süresi", kayit.Tam("hazirlama_dk").ToString(Inv) + " dk")]),
            sag: s => s.TanimTablosu([("Masa / paket fiyatı", kayit["satis_fiyati"].ParaBicim() + " / " + kayit["paket_fiyati"].ParaBicim()),
                                       ("Porsiyon maliyeti", "**" + kayit["recete_maliyet"].ParaBicim() + "**"),
                                       ("Maliyet oranı / hedef", "%" + kayit["maliyet_orani"].SayiKisa(1) + " / %" + kayit["hedef_maliyet_orani"].SayiKisa(1)),
                                       ("Önerilen fiyat", kayit["onerilen_fiyat"].ParaBicim())]));

        var satirlar = new List<IReadOnlyList<string>>();
        // Each recipe row may reference a raw material. When `hammadde_id` is empty, the name
        // prints as a dash and the unit is left blank.
        foreach (var r in app.Kalemler("urun", kayit.Id))
        {
            var hm = !r.Bos("hammadde_id") ? app.Bul("hammadde", r.Tam("hammadde_id")) : null;
            satirlar.Add([hm?.Metin("ad") ?? "—", r["miktar"].SayiKisa(3) + " " + (hm?.Metin("birim") ?? ""), $"%{r["fire_orani"].SayiKisa(1)}",
                          r["birim_maliyet"].ParaBicim(), r["maliyet"].ParaBicim()]);
        }
        // A placeholder row with five cells, matching the five headers, keeps the table printable
        // when the recipe has no rows.
        if (satirlar.Count == 0)
        {
            satirlar.Add(["Reçete satırı yok.", "", "", "", ""]);
        }
        BelgeServisi.TabloYaz(b, ["Hammadde", "Miktar (porsiyon)", "Fire", "Birim maliyet", "Maliyet"], satirlar, enSaglar: [1, 2, 3, 4]);
        b.Toplamlar([("Reçete toplamı", kayit["recete_toplam"].ParaBicim()), ("Porsiyon maliyeti", kayit["recete_maliyet"].ParaBicim())]);

        // The comma-separated allergen codes are trimmed and empty entries are dropped, so "a ,
        // ,b" yields "a" and "b". Each code is then mapped through `Alerjenler`, falling back to
        // the code itself.
        var alerjenler = kayit.Metin("alerjenler").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                              .Select(a => Etiketi(Alerjenler, a, a)).ToList();
        if (alerjenler.Count > 0)
        {
            b.Not("**Alerjenler:** " + string.Join(", ", alerjenler));
        }
        var secenekler = new List<string>();
        // Option groups are flattened into one list and the group key is ignored. A price
        // difference is shown in parentheses only when it is non-zero.
        foreach (var (_, grup) in UrunSecenekleri(app, kayit))
        {
            foreach (var s in grup)
            {
                secenekler.Add(s.Metin("ad") + (s.Ondalik("fiyat_farki") != 0 ? " (" + s["fiyat_farki"].ParaBicim() + ")" : ""));
            }
        }
        if (secenekler.Count > 0)
        {
            b.Not("**Seçenekler:** " + string.Join(" · ", secenekler));
        }
        if (!kayit.Bos("aciklama"))
        {
            b.UzunMetin("Açıklama / hazırlama notu", kayit.Metin("aciklama"));
        }
        // The date printed is the day the card is produced, from `Bugun()`, not a date stored with
        // the costs.
        b.Not("Maliyetler hammaddelerin ağırlıklı ortalama alış maliyetiyle hesaplanmıştır (" + Bugun().TarihBicim() + ").");
    }

    /// <summary>Veresiye ekstresi - müşterinin veresiye borç ve tahsilat hareketleri.</summary>
    public static void VeresiyeEkstresi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // A running balance is accumulated in query order, so the order of rows determines each
        // printed Bakiye value.
        var bakiye = 0m;
        var satirlar = new List<IReadOnlyList<string>>();
        // Sorting by `tarih` and then by `id` fixes the order of entries that share a timestamp,
        // keeping the running balance reproducible.
        foreach (var o in app.Db.Satirlar("SELECT * FROM odeme WHERE musteri_id = ? AND yontem IN ('veresiye','veresiye_tahsilat') ORDER BY tarih ASC, id ASC", kayit.Id))
        {
            // Each row is either a debt (`veresiye`) or a collection (`veresiye_tahsilat`), and
            // the other column is 0. Example: a debt of 200 followed by a collection of 50 leaves
            // a balance of 150.
            decimal borc = o.Metin("yontem") == "veresiye" ? o.Ondalik("tutar") : 0, odeme = o.Metin("yontem") == "veresiye_tahsilat" ? o.Ondalik("tutar") : 0;
            bakiye += borc - odeme;
            var adisyon = !o.Bos("adisyon_id") ? app.GorunumAdi("adisyon", o.Tam("adisyon_id")) : "";
            // For debts linked to an order, the non-cancelled items are listed as "quantity×
            // product".
            var urunler = o.Bos("adisyon_id") ? "" : string.Join(", ", app.Kalemler("adisyon", o.Tam("adisyon_id")).Where(k => k.Bos("iptal")).Select(k => k["miktar"].SayiKisa(4) + "× " + app.GorunumAdi("urun", k.Tam("urun_id"))));
            // The item list, cut to 90 characters by `Kisalt`, takes precedence over the payment's
            // own `aciklama`, which is shown only when there is no item list.
            var aciklama = (o.Metin("yontem") == "veresiye" ? "Veresiye " + adisyon : "Tahsilat") + (urunler.Length > 0 ? "\n" + urunler.Kisalt(90) : o.Bos("aciklama") ? "" : "\n" + o.Metin("aciklama"));
            // Zero amounts leave the debt or payment cell blank instead of printing 0.
            satirlar.Add([o["tarih"].TarihSaatBicim(), aciklama, borc == 0 ? "" : borc.ParaBicim(), odeme == 0 ? "" : odeme.ParaBicim(), "**" + bakiye.ParaBicim() + "**"]);
        }

        // The firm title and the credit limit are appended only when present, and the limit only
        // when it is positive.
        var telefon = kayit.Metin("telefon").TelefonBicim() + (kayit.Bos("firma_unvan") ? "" : " · " + kayit.Metin("firma_unvan")) + (kayit.Ondalik("veresiye_limiti") > 0 ? " · Limit " + kayit["veresiye_limiti"].ParaBicim() : "");
        b.Kutu(kayit.Metin("ad_soyad"), [telefon]);
        if (satirlar.Count == 0)
        {
            satirlar.Add(["Veresiye hareketi yok.", "", "", "", ""]);
        }
        BelgeServisi.TabloYaz(b, ["Tarih", "Açıklama", "Borç", "Ödeme", "Bakiye"], satirlar, enSaglar: [2, 3, 4]);
        b.Toplamlar([("Güncel bakiye", bakiye.ParaBicim())]);
        // A credit balance, which is negative, is shown in words as zero.
        b.Not("Yalnız " + Math.Max(0m, bakiye).Yaziyla() + " borcunuz bulunmaktadır. Ödemenizi kasaya yapabilirsiniz.");
        // A blank or whitespace-only business name falls back to the generic İşletme signature
        // label.
        var isletme = app.Ayar<string>("firma_adi", "") ?? "";
        b.Imzalar(new Imza("Müşteri", kayit.Metin("ad_soyad")), new Imza(isletme.Trim().Length > 0 ? isletme : "İşletme"));
    }

    /// <summary>Kurye hakediş dökümü.</summary>
    public static BelgeYazici KuryeDokumu(Uygulama app, Kayit kurye, string bas, string bit, KuryeHakedisSayfasi.Dokum d)
    {
        // Unlike the other documents, this method creates and returns its own writer, titled with
        // the courier's name and dated today.
        var y = BelgeServisi.Yazici(app, "Kurye hakediş dökümü", kurye.Metin("ad_soyad"), null, Saat.Bugun);
        y.Kutular(
            new KutuIcerigi("Kurye", ["**" + kurye.Metin("ad_soyad") + "**", kurye.Metin("telefon").TelefonBicim() + (kurye.Bos("plaka") ? "" : " · " + kurye.Metin("plaka")),
                                      "Paket başı " + kurye["paket_basi_ucret"].ParaBicim() + " · km " + kurye["km_ucreti"].ParaBicim()]),
            new KutuIcerigi("Dönem", [bas.TarihBicim() + " – " + bit.TarihBicim(), d.Paketler.Count + " paket · " + d.Km.SayiKisa(1) + " km", "Kapıda tahsil edilen: **" + d.Kapida.ParaBicim() + "**"]));

        // One row per delivered package from the precomputed `d`. A missing zone shows a dash and
        // 0 km. Payment status is Bekliyor while `hakedis_gider_id` is empty and Ödendi once it is
        // set.
        var satirlar = d.Paketler.Select(p => (IReadOnlyList<string>)[p.Adisyon["teslim_zamani"].TarihSaatBicim(), p.Adisyon.Metin("no"), p.Bolge?.Metin("ad") ?? "—",
                                                                      (p.Bolge?.Ondalik("mesafe_km") ?? 0).SayiKisa(1), Mp.DkBicim(p.Sure) + (p.Adisyon.Bos("gecikti") ? "" : " gecikti"),
                                                                      p.Tahsil.ParaBicim(), p.Adisyon["kurye_ucreti"].ParaBicim(), p.Adisyon.Bos("hakedis_gider_id") ? "Bekliyor" : "Ödendi"]).ToList();
        // A totals row is built only when there are packages, with its cells aligned to the eight
        // headers. Otherwise null is passed, and the delay cell is left empty when the delay count
        // is zero.
        var ozet = satirlar.Count > 0 ? new[] { d.Paketler.Count + " paket", "", "", d.Km.SayiKisa(1), d.Gecikme > 0 ? d.Gecikme + " gecikme" : "", d.Kapida.ParaBicim(), d.Toplam.ParaBicim(), "" } : null;
        BelgeServisi.TabloYaz(y, ["Teslim", "Sipariş", "Bölge", "Km", "Süre", "Kapıda tahsil", "Ücret", "Durum"], satirlar, enSaglar: [3, 5, 6], toplamSatiri: ozet);
        y.Toplamlar([("Hakediş toplamı", d.Toplam.ParaBicim())]);
        // The payout total is written out in words, followed by the amount collected at the door.
        y.Not("Yalnız " + d.Toplam.Yaziyla() + ". Kapıda tahsil edilen " + d.Kapida.ParaBicim() + " kasaya teslim edilmiştir.");
        y.Imzalar(new Imza("Teslim eden (kurye)", kurye.Metin("ad_soyad")), new Imza("Teslim alan (işletme)"));
        return y;
    }

    /// <summary>
    /// Used for counts so they print with invariant digits regardless of the machine culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Accepts `object`, so the shift report can pass both raw record values and computed decimals
    /// such as `beklenen` through one formatter.
    /// </summary>
    internal static string ParaYaz(object x) => x.ParaBicim();
}
