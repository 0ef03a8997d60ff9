/*
 * Builds the shift and day-end page as one vertical stack and returns it. If the page context
 * carries a "kapandi" shift id, it first shows a closed-shift banner with a print button. With an
 * open shift, it shows that shift's payment totals and expected cash, a closing form, a
 * cash-expense form and recent payments; without one, it shows an opening form. It always ends
 * with a table of recent shifts. Every write goes through the local Islem helper, which reloads
 * the page with the id the action returns, so only a close leaves the banner behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Veri;
using CY.Belge;

namespace MasaPaket;

/// <summary>Vardiya + günsonu: Z raporu karşılaştırması, kapanışta fark, kasadan gider.</summary>
public static class GunSonuSayfasi
{
    /// <summary>
    /// Renders the page for the given app and page context and returns the root panel.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Vardiya write permission decides which forms are drawn; Islem checks permission again
        // when a button is clicked.
        var yazabilir = app.Kimlik.Izin("vardiya", "yaz");
        var sut = Ui.Dikey(16);
        // Id of a shift closed by the previous action, read from the context key that Islem sets
        // when it navigates.
        var kapanan = MpArayuz.Tam(b, "kapandi");

        // Runs a write only if the user may write to the given entity. fn runs inside
        // app.Db.Islem, and both "vardiya" and "gider" are announced only when MpArayuz.Dene
        // returns true.
        void Islem(Func<long?> fn, string varlik = "vardiya")
        {
            if (!app.Kimlik.Izin(varlik, "yaz"))
            {
                app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.");
                return;
            }
            long? sonuc = null;
            if (MpArayuz.Dene(app, () => sonuc = app.Db.Islem<long?>(fn)))
            {
                KayitIslemleri.Duyur("vardiya", 0);
                KayitIslemleri.Duyur("gider", 0);
            }
            // Navigation happens whether or not the write succeeded. If the transaction never
            // assigns sonuc, "kapandi" is passed as null.
            MpArayuz.Git(b, ("kapandi", sonuc));
        }

        if (kapanan != 0)
        {
            // If the closed shift can no longer be found, no banner is shown.
            var k = app.Bul("vardiya", kapanan);
            if (k != null)
            {
                var yaz = Ui.Buton("Gün sonu raporunu yazdır", "ikincil", "yazdir", () => Gezgin.Yazdir("vardiya", kapanan, "gun-sonu-raporu"));
                yaz.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                sut.Children.Add(Ui.Dikey(8,
                    Ui.Uyari(k.Metin("no") + " vardiyası kapandı.", "basari"),
                    yaz));
            }
        }
        var acik = Mp.AcikVardiya(app);
        if (acik != null)
        {
            var ozet = Mp.VardiyaToplamlar(app, acik.Id);
            // Only cash that passes through the drawer counts; card, meal-card and other methods
            // are left out. Example: opening 500 + cash 1200 + credit collections 300 − cash
            // expenses 150 = 1850 expected.
            var beklenenNakit = acik.Ondalik("acilis_nakit") + ozet.Ondalik("nakit_tahsilat")
                                + ozet.Ondalik("veresiye_tahsilat") - ozet.Ondalik("kasadan_gider");
            // Ordinal comparison of the first 10 characters of the opening value with Tr.Bugun().
            // The warning shows when that prefix sorts before today's.
            if (string.CompareOrdinal(Tr.AltMetin(acik.Metin("acilis"), 0, 10), Tr.Bugun()) < 0)
                sut.Children.Add(Ui.Uyari("Bu vardiya " + Tr.TarihBicim(acik["acilis"]) + " tarihinde açıldı ve gün dönümünde kapatılmadı. Sayım yapıp kapatın.", "uyari"));
            // Counts every open ticket in the adisyon table, not just those of this shift.
            var acikAd = app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE durum IN " + Mp.AcikSql);
            sut.Children.Add(Ui.Izgara(new[]
            {
                Ui.Istatistik("Nakit", Tr.ParaBicim(ozet["nakit_tahsilat"]), "para", "yesil"),
                Ui.Istatistik("Kart", Tr.ParaBicim(ozet["kart_tahsilat"]), "kart", "mavi"),
                Ui.Istatistik("Yemek kartı", Tr.ParaBicim(ozet["yemek_karti_tahsilat"]), "kart", "turuncu"),
                Ui.Istatistik("Online / platform / havale", Tr.ParaBicim(ozet["diger_tahsilat"]), "dunya", "mor"),
                Ui.Istatistik("Veresiye satış", Tr.ParaBicim(ozet["veresiye_satis"]), "kitap", "sari",
                    "Tahsilat: " + Tr.ParaBicim(ozet["veresiye_tahsilat"])),
                Ui.Istatistik("Kasadan gider", Tr.ParaBicim(ozet["kasadan_gider"]), "cuzdan", "kirmizi"),
                Ui.Istatistik("Ciro (kapanan)", Tr.ParaBicim(ozet["ciro"]), "grafik", "turkuaz",
                    ozet.Tam("adisyon_sayisi") + " adisyon · ikram "
                    + Tr.ParaBicim(ozet["ikram_toplam"])),
                Ui.Istatistik("Kasada olması gereken", Tr.ParaBicim(beklenenNakit), "hesap", "ana",
                    "Açılış " + Tr.ParaBicim(acik["acilis_nakit"]))
            }, 4, 16, 200));

            var kapatPanel = Ui.Dikey(12);
            // The open-ticket notice is only a warning; closing is still allowed.
            if (acikAd > 0)
                kapatPanel.Children.Add(Ui.Uyari(acikAd + " açık adisyon var. Kapatmadan önce tahsil edin ya da sonraki vardiyaya bırakın.", "uyari"));
            if (yazabilir)
            {
                var sayilan = Ui.Para("Kasada sayılan nakit", null, true);
                sayilan.Kutu.FontSize = 18;
                var zNo = Ui.Metin("Yazar kasa Z raporu no");
                var zToplam = Ui.Para("Z raporu toplamı", null, false);
                var not = Ui.Metin("Not");
                // The id is captured so the button closure always closes the shift shown now.
                var vid = acik.Id;
                kapatPanel.Children.Add(Ui.Form(
                    (sayilan, AlanGenisligi.Yarim), (zNo, AlanGenisligi.Yarim), (zToplam, AlanGenisligi.Yarim), (not, AlanGenisligi.Yarim)));
                kapatPanel.Children.Add(MpArayuz.Not("Kapanışta sayım farkı (sayılan − beklenen) ve Z raporu farkı (Z toplamı − nakit, kart ve yemek kartı tahsilatı) hesaplanır; fark eşiği aşılırsa yöneticiye bildirilir."));
                kapatPanel.Children.Add(Ui.Buton("Vardiyayı kapat", "tehlike", "kilit", () =>
                {
                    // Counted cash is the only required field; the Z report number, Z total and
                    // note may be left empty.
                    if (sayilan.Deger == null) { sayilan.HataGoster("Kasada sayılan nakit tutarını girin."); return; }
                    if (!Ileti.Sor("Vardiya kapatılacak ve kayıtları kilitlenecek. Emin misiniz?", "Vardiya kapanışı", "Vardiyayı kapat", "Vazgeç")) return;
                    Islem(() =>
                    {
                        // Only the entered values and the "kapandi" status are saved here; fark
                        // and okc_fark are not set in this code.
                        app.Kaydet("vardiya", new Kayit
                        {
                            ["durum"] = "kapandi",
                            ["sayilan_nakit"] = sayilan.Deger,
                            ["okc_z_no"] = string.IsNullOrWhiteSpace(zNo.Deger) ? null : zNo.Deger.Trim(),
                            ["okc_z_toplam"] = zToplam.Deger,
                            ["aciklama"] = string.IsNullOrWhiteSpace(not.Deger) ? null : not.Deger.Trim()
                        }, vid, null, KaydetSecenek.SessizSecenek);
                        // The record is re-read after saving so the notice shows the fark and
                        // okc_fark values as stored.
                        var k = app.Bul("vardiya", vid);
                        // Differences up to 0.009 count as zero. A difference of −0.005 gives a
                        // success notice, while −0.50 gives a warning.
                        app.Bildir(Math.Abs(k.Ondalik("fark")) > 0.009m ? "uyari" : "basari",
                            k.Metin("no") + " kapandı. Sayım farkı: " + Tr.ParaBicim(k["fark"]) + (k["okc_fark"] != null ? " · Z raporu farkı: " + Tr.ParaBicim(k["okc_fark"]) : string.Empty) + ".");
                        // Returning the id makes Islem navigate with it as "kapandi", which brings
                        // up the closed banner and print button.
                        return vid;
                    });
                }));
            }
            else if (acikAd == 0)
                kapatPanel.Children.Add(Ui.Yazi("Kapanış yetkiniz yok.", true, 13, false, true));
            var giderPaneli = Ui.Dikey(12);
            if (app.Kimlik.Izin("gider", "yaz"))
            {
                // Falls back to an empty option set when the kategori field defines none.
                var secenek = app.Varlik("gider").Alanlar["kategori"].Secenekler ?? new System.Collections.Generic.OrderedDictionary<string, string>();
                var kat = Ui.Secim("Gider türü", secenek, "mutfak_alisveris");
                var gTutar = Ui.Para("Tutar", null, true);
                var aciklama = Ui.Metin("Açıklama", null, "ör. Pazardan maydanoz, ekmek");
                giderPaneli.Children.Add(Ui.Form((kat, AlanGenisligi.Yarim), (gTutar, AlanGenisligi.Yarim), (aciklama, AlanGenisligi.Tam)));
                giderPaneli.Children.Add(Ui.Buton("Kasadan öde", "ikincil", "cuzdan", () =>
                {
                    // Null, zero and negative amounts are rejected before anything is saved.
                    if (gTutar.Deger == null || gTutar.Deger <= 0) { gTutar.HataGoster("Tutarı girin."); return; }
                    // Passed "gider" so that expense permission, not vardiya permission, is
                    // checked.
                    Islem(() =>
                    {
                        app.Kaydet("gider", new Kayit
                        {
                            ["tarih"] = Tr.Bugun(),
                            ["kategori"] = kat.SeciliDeger ?? "mutfak_alisveris",
                            ["tutar"] = gTutar.Deger,
                            ["odeme_yontemi"] = "nakit_kasadan",
                            ["aciklama"] = string.IsNullOrWhiteSpace(aciklama.Deger) ? null : aciklama.Deger.Trim()
                        }, null, null, KaydetSecenek.SessizSecenek);
                        app.Bildir("basari", "Kasadan gider kaydedildi.");
                        return null;
                    }, "gider");
                }));
            }
            // The last 15 payments of this shift, newest first; the row click handler below
            // indexes the same list.
            var son = app.Listele("odeme", new Kosul { ["vardiya_id"] = acik.Id }, "tarih DESC", 15);
            giderPaneli.Children.Add(Ui.Tablo(
                new TabloSutunu[]
                {
                    new TabloSutunu("Saat", false, "Auto", 0, false),
                    new TabloSutunu("Adisyon / müşteri", false, "2*", 0, false),
                    new TabloSutunu("Yöntem", false, "Auto", 0, false),
                    "Tutar:sag"
                },
                son.Select(o => new object[]
                {
                    Tr.AltMetin(o.Metin("tarih"), 11, 5),
                    !o.Bos("adisyon_id") ? app.GorunumAdi("adisyon", o.Tam("adisyon_id"))
                        : !o.Bos("musteri_id") ? app.GorunumAdi("musteri", o.Tam("musteri_id")) : "—",
                    MpArayuz.SecimRozeti(app, "odeme", "yontem", o["yontem"]),
                    Tr.ParaBicim(o["tutar"])
                }).ToList(),
                null,
                i =>
                {
                    // A payment linked to a ticket opens the ticket; any other payment opens the
                    // payment record itself.
                    if (!son[i].Bos("adisyon_id")) Gezgin.Ac("adisyon", son[i].Tam("adisyon_id"));
                    else Gezgin.Ac("odeme", son[i].Id);
                },
                "Bu vardiyada tahsilat yok."));
            sut.Children.Add(Ui.Izgara(new[]
            {
                Ui.Kart(kapatPanel, "Kapanış — " + acik.Metin("no") + " · " + app.KullaniciAdi(acik.TamVeyaNull("kasiyer_id"))),
                Ui.Kart(giderPaneli, "Kasadan gider ve son tahsilatlar")
            }, 2, 16, 420));
        }
        else
        {
            // The most recently closed shift by closing time. Its counted cash pre-fills the
            // opening amount, or 0 when no shift has been closed.
            var son = app.Listele("vardiya", new Kosul { ["durum"] = "kapandi" }, "kapanis DESC", 1).FirstOrDefault();
            sut.Children.Add(Ui.Uyari("Açık kasa vardiyası yok. Tahsilat almak için vardiya açın.", "bilgi"));
            if (yazabilir)
            {
                var acilisNakit = Ui.Para("Kasadaki açılış nakdi", (son?.OndalikVeyaNull("sayilan_nakit")) ?? 0, false);
                acilisNakit.Kutu.FontSize = 18;
                var not = Ui.Metin("Not");
                sut.Children.Add(Ui.Kart(Ui.Dikey(12,
                    Ui.Form((acilisNakit, AlanGenisligi.Yarim), (not, AlanGenisligi.Yarim)),
                    Ui.Buton("Vardiyayı aç", "ana", "kilit", () => Islem(() =>
                    {
                        app.Kaydet("vardiya", new Kayit
                        {
                            ["acilis_nakit"] = Math.Max(0, acilisNakit.Deger ?? 0),
                            ["aciklama"] = string.IsNullOrWhiteSpace(not.Deger) ? null : not.Deger.Trim()
                        }, null, null, KaydetSecenek.SessizSecenek);
                        app.Bildir("basari", "Vardiya açıldı. Tahsilatlar bu vardiyaya yazılacak.");
                        return null;
                    }))), "Yeni vardiya"));
            }
        }

        // Eski vardiyalar ve Z farkı.
        var esik = app.SektorAyarOndalik("kasa_fark_esigi", 100m);
        // The 12 most recent shifts of any status, by opening time. A count difference whose
        // absolute value exceeds the threshold is shown in red: with the default 100, −120 is red
        // and 80 is not.
        var vardiyalar = app.Listele("vardiya", new Kosul(), "acilis DESC", 12);
        var veri = vardiyalar.Select(r =>
        {
            // The id is copied per row so each print button prints its own shift.
            var rid = r.Id;
            return new object[]
            {
                MpArayuz.Kalin(r.Metin("no")),
                Tr.TarihSaatBicim(r["acilis"]),
                app.KullaniciAdi(r.TamVeyaNull("kasiyer_id")),
                MpArayuz.SecimRozeti(app, "vardiya", "durum", r["durum"]),
                Tr.ParaBicim(r["ciro"]),
                Tr.ParaBicim(r["beklenen_nakit"]),
                r["fark"] == null ? (object)"—" : MpArayuz.RenkliMetin(Tr.ParaBicim(r["fark"]), Math.Abs(r.Ondalik("fark")) > esik ? "kirmizi" : null, true),
                r["okc_fark"] != null ? Tr.ParaBicim(r["okc_fark"]) : "—",
                r.Metin("durum") == "kapandi" ? Ui.SimgeButon("yazdir", "Gün sonu raporu", () => Gezgin.Yazdir("vardiya", rid, "gun-sonu-raporu")) : null
            };
        }).ToList();
        // Rows line up with vardiyalar, so a clicked row index opens that shift. "Tümü" opens the
        // full shift list.
        sut.Children.Add(Ui.Kart(Ui.Tablo(
            new TabloSutunu[]
            {
                new TabloSutunu("Vardiya", false, "Auto", 0, false),
                new TabloSutunu("Açılış", false, "Auto", 0, false),
                new TabloSutunu("Kasiyer", false, "*", 0, false),
                new TabloSutunu("Durum", false, "Auto", 0, false),
                "Ciro:sag", "Beklenen nakit:sag", "Sayım farkı:sag", "Z farkı:sag",
                new TabloSutunu(string.Empty, false, "Auto", 0, false)
            },
            veri, null, i => Gezgin.Ac("vardiya", vardiyalar[i].Id), "Vardiya yok."), "Son vardiyalar",
            Ui.Buton("Tümü", "hayalet", null, () => Gezgin.Liste("vardiya"))));
        // The stack holds only the sections chosen above for the current state.
        return sut;
    }
}
