/*
 * Builds the courier earnings page and records payouts against delivered orders. Hazirla reads a
 * courier's delivered or closed orders in a whole-day date window and totals the fee, region
 * distance, payments collected at the door and late deliveries. Ciz works out which courier to
 * show: a courier user always sees their own record, while other users pick one. It then draws the
 * period bar, summary cards, per-order table and, for authorised users, a pay button. Ode reloads
 * the unpaid orders inside a database transaction, saves one expense for their total and stamps
 * each order with that expense id, which stops them counting as unpaid again.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static CY.Arayuz.Ui;
using static MasaPaket.MpArayuz;

namespace MasaPaket;

/// <summary>
/// Kurye hakedişi — iki görünüm: KURYE kendi hakedişini görür (salt okunur); YÖNETİCİ bir kuryeye ödeme yapar
/// (Gider + kurye ödendi). Kurye olmayan kullanıcıya kurye seçimi gösterilir.
/// </summary>
public static class KuryeHakedisSayfasi
{
    /// <summary>
    /// Used for the default period start, which is formatted as yyyy-MM-dd.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Sure is the minute difference from order time to delivery time and may be null; Tahsil is
    /// what was collected for the order at the door.
    /// </summary>
    public sealed record Paket(CY.Veri.Kayit Adisyon, CY.Veri.Kayit? Bolge, long? Sure, decimal Tahsil);

    /// <summary>
    /// Running totals over Paketler; Gecikme is the sum of the orders' late flags.
    /// </summary>
    public sealed record Dokum(List<Paket> Paketler, decimal Toplam, decimal Km, decimal Kapida, long Gecikme);

    /// <summary>
    /// bas and bit are day strings, widened to 00:00:00 and 23:59:59, so bas equal to bit covers
    /// one full day; tumu also includes orders already paid.
    /// </summary>
    public static Dokum Hazirla(Uygulama app, long kuryeId, string bas, string bit, bool tumu)
    {
        var kosul = new Kosul
        {
            ["kurye_id"] = kuryeId,
            ["durum"] = new[] { "teslim_edildi", "kapandi" },
            ["teslim_zamani >="] = bas + " 00:00:00",
            ["teslim_zamani <="] = bit + " 23:59:59",
        };
        // Without tumu, only orders not yet linked to an expense are listed.
        if (!tumu) kosul["hakedis_gider_id"] = null;

        var liste = new List<Paket>();
        decimal toplam = 0, km = 0, kapida = 0;
        long gec = 0;
        // At most 2000 orders, oldest delivery first; orders with a zero fee are dropped unless
        // tumu is set.
        foreach (var ad in app.Listele("adisyon", kosul, "teslim_zamani ASC", 2000)
            .Where(a => a.Ondalik("kurye_ucreti") > 0 || tumu))
        {
            // Orders without a region get a null Bolge and add 0 km.
            var b = ad.Bos("bolge_id") ? null : app.Bul("bolge", ad.Tam("bolge_id"));
            // Only cash, credit card and meal card payments count as collected at the door;
            // COALESCE turns an order with no such payment into 0. This runs one query per order.
            var tahsil = app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(tutar),0) FROM odeme WHERE adisyon_id = ? AND yontem IN ('nakit','kredi_karti','yemek_karti')",
                ad.Id);
            toplam += ad.Ondalik("kurye_ucreti");
            km += b?.Ondalik("mesafe_km") ?? 0;
            kapida += tahsil;
            // The late flag is added as an integer, so each late order adds 1.
            gec += ad.Tam("gecikti");
            liste.Add(new Paket(ad, b, Mp.DkFarki(ad["siparis_zamani"], ad["teslim_zamani"]), tahsil));
        }
        return new Dokum(liste, toplam, km, kapida, gec);
    }

    public static object? Ciz(Uygulama app, SayfaBaglami b)
    {
        // Kurye yalnız kendi hakedişini görür: kurye kimliği oturumdaki personel kaydından çözülür.
        bool kuryemi = Mp.Rol(app) == "kurye";
        // For other users the courier comes from the kurye parameter, and 0 means none was chosen.
        long kuryeId = kuryemi ? (Mp.PersonelId(app) ?? 0) : b.Tam("kurye");
        if (!kuryemi && kuryeId == 0 && b.Al("v") == "personel")
            kuryeId = b.Tam("id");   // Personel kartından geldiysek o kişinin hakedişi
        // If the request gives no dates, the period starts on Monday of the current week.
        var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"), Mp.HaftaninPazartesi().ToString("yyyy-MM-dd", Inv));
        var tumu = Cevir.Bool(b.Al("tumu"));
        // A courier user not linked to a personnel record gets only this warning and sees no data.
        if (kuryemi && kuryeId == 0)
            return Kart(Uyari("Kullanıcınız bir kurye personel kaydına bağlı değil. Yönetici, Personel kartındaki «Program kullanıcısı» alanını seçmelidir."));
        var kurye = kuryeId != 0 ? app.Bul("personel", kuryeId) : null;

        // Lists every personnel record with the courier duty, including those who have left, which
        // are marked as such.
        var secenek = app.Listele("personel", new Kosul { ["gorev"] = "kurye" }, "ad_soyad ASC")
            .Select(k => new SecimOgesi(k.Id.ToString(CultureInfo.InvariantCulture), k.Metin("ad_soyad") + (k.Bos("aktif") ? " (ayrıldı)" : "")))
            .ToList();
        // Courier users get no selector, so they cannot switch to another courier.
        var kuryeSec = kuryemi ? null : Ui.Secim(null, secenek,
            kuryeId != 0 ? kuryeId.ToString(CultureInfo.InvariantCulture) : null, "Kurye seçin…", false,
            null, null);
        if (kuryeSec != null) kuryeSec.Width = 220;
        var hepsi = new CheckBox { Content = "Ödenenler de", IsChecked = tumu, VerticalAlignment = VerticalAlignment.Center };
        // Changing the period reloads the page with the selected courier (or the fixed id when
        // there is no selector) and the checkbox state as 1 or 0.
        var cubuk = DonemCubugu(bas, bit,
            (bs, bt) => Git(b, ("kurye", kuryeSec != null ? Cevir.Tam(kuryeSec.SeciliDeger) : kuryeId), ("bas", bs), ("bit", bt), ("tumu", hepsi.IsChecked == true ? 1 : 0)),
            new UIElement?[] { kuryeSec, hepsi });

        if (kurye == null)
            return Dikey(16, cubuk, Kart(Bos("Hakediş dökümü için kurye seçin.", "arac")));

        var d = Hazirla(app, kuryeId, bas, bit, tumu);
        var ist = Izgara(new UIElement[]
        {
            Istatistik("Paket", d.Paketler.Count.ToString(CultureInfo.InvariantCulture), "kamyon", "mavi", Tr.SayiKisa(d.Km, 1) + " km"),
            Istatistik("Hakediş", Tr.ParaBicim(d.Toplam, "₺"), "cuzdan", "yesil", tumu ? "Ödenenler dahil" : "Ödenmemiş"),
            Istatistik("Kapıda tahsilat", Tr.ParaBicim(d.Kapida, "₺"), "para", "turuncu"),
            Istatistik("Gecikme", d.Gecikme.ToString(CultureInfo.InvariantCulture), "saat", d.Gecikme > 0 ? "kirmizi" : "gri"),
        }, 4, 16, 200);
        var satirlar = d.Paketler.Select(p => new object?[]
        {
            Tr.TarihSaatBicim(p.Adisyon["teslim_zamani"]),
            Kalin(p.Adisyon.Metin("no")),
            p.Bolge?.Metin("ad") ?? "—",
            Tr.SayiKisa(p.Bolge?.Ondalik("mesafe_km") ?? 0, 1),
            !p.Adisyon.Bos("gecikti") ? Dugmeler(Ui.Yazi(Mp.DkBicim(p.Sure)), Ui.Rozet("gecikti", "kirmizi")) : Mp.DkBicim(p.Sure),
            Tr.ParaBicim(p.Tahsil, "₺"),
            Kalin(Tr.ParaBicim(p.Adisyon["kurye_ucreti"], "₺")),
            !p.Adisyon.Bos("hakedis_gider_id") ? Ui.Rozet("Ödendi", "yesil") : Ui.Rozet("Bekliyor", "sari"),
        }).ToList();
        // The totals row fills only the summed columns and leaves nulls where a sum makes no
        // sense; it is left out when the table is empty.
        object?[]? toplamSat = satirlar.Count > 0
            ? new object?[] { d.Paketler.Count + " paket", null, null, Tr.SayiKisa(d.Km, 1), d.Gecikme > 0 ? d.Gecikme + " gecikme" : null, Tr.ParaBicim(d.Kapida, "₺"), Tr.ParaBicim(d.Toplam, "₺"), null }
            : null;
        // A row click uses the row index into d.Paketler, which is in the same order as satirlar.
        var tablo = Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Teslim"), new TabloSutunu("Sipariş"), new TabloSutunu("Bölge", false, "*"), "Km:sag", new TabloSutunu("Süre"),
            "Kapıda tahsil:sag", "Ücret:sag", new TabloSutunu("Durum"),
        }, satirlar, toplamSat, i => Gezgin.Ac("adisyon", d.Paketler[i].Adisyon.Id),
        "Bu dönemde hakediş bekleyen paket yok.");

        var icerik = Dikey(14, tablo);
        // Paying is offered only in the unpaid view with a positive total, so the amount in the
        // prompt matches the orders Ode will select.
        if (!kuryemi && app.Kimlik.Izin("gider", "yaz") && !tumu && d.Toplam > 0)
        {
            var yontem = Ui.Secim(null, new[]
            {
                new SecimOgesi("banka", "Banka / havale"),
                new SecimOgesi("nakit_kasadan", "Nakit (kasadan)"),
            }, "banka");
            yontem.Width = 190;
            icerik.Children.Add(Dugmeler(yontem,
                Ui.Buton("Hakedişi öde", "basari", "para", () =>
                {
                    if (!Ileti.Sor($"{kurye.Metin("ad_soyad")} için {Tr.ParaBicim(d.Toplam, "₺")} hakediş ödenecek. Onaylıyor musunuz?", "Kurye hakedişi", "Öde", "Vazgeç")) return;
                    // Ode reads the orders again instead of using d, then the page reloads in the
                    // unpaid view.
                    Ode(app, kurye, bas, bit, yontem.SeciliDeger);
                    Git(b, ("kurye", kuryeId), ("bas", bas), ("bit", bit), ("tumu", 0));
                })));
        }
        return new SayfaIcerigi(Dikey(16, cubuk, ist, Kart(icerik, "Teslim edilen paketler")))
        {
            Baslik = "Kurye hakedişi — " + kurye.Metin("ad_soyad"),
            Aksiyonlar = { Ui.Buton("Dökümü yazdır", "hayalet", "yazdir", () =>
                DisaAktar.Pdf(app, MpBelgeler.KuryeDokumu(app, kurye, bas, bit, Hazirla(app, kuryeId, bas, bit, tumu)),
                    $"Kurye hakediş dökümü - {kurye.Metin("ad_soyad")} - {bas} - {bit}")) },
        };
    }

    public static void Ode(Uygulama app, CY.Veri.Kayit kurye, string bas, string bit, string odemeYontemi)
    {
        // Permission is checked here as well, so the method enforces it on its own.
        if (Mp.Rol(app) == "kurye" || !app.Kimlik.Izin("gider", "yaz"))
        { app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün."); return; }
        string? mesaj = null;
        // The success notice and change announcements happen only when Dene reports success and
        // the transaction returned a message.
        if (Dene(app, () => mesaj = app.Db.Islem(() =>
        {
            // Tarihli hakediş: yalnız o dönemde teslim edilmiş ve henüz ödenmemiş paketler.
            var paketler = app.Listele("adisyon", new Kosul
            {
                ["kurye_id"] = kurye.Id, ["durum"] = new[] { "teslim_edildi", "kapandi" }, ["hakedis_gider_id"] = null,
                ["teslim_zamani >="] = bas + " 00:00:00", ["teslim_zamani <="] = bit + " 23:59:59",
            }, "id ASC", 2000).Where(a => a.Ondalik("kurye_ucreti") > 0).ToList();
            // Throwing here ends the transaction without saving an expense.
            if (paketler.Count == 0) throw new CY.Veri.Hata("Ödenmemiş hakediş yok.");
            // Rounded to two decimals: fees of 12.5 and 7.25 give 19.75.
            var toplam = Mp.Yuvarla(paketler.Sum(a => a.Ondalik("kurye_ucreti")), 2);
            // Any method other than the two known ones is saved as banka.
            var yontem = odemeYontemi is "nakit_kasadan" or "banka" ? odemeYontemi : "banka";
            // Gider kaydı
            long giderId = app.Kaydet("gider", new CY.Veri.Kayit
            {
                ["tarih"] = Tr.Bugun(), ["kategori"] = "kurye_hakedis", ["tutar"] = toplam,
                ["odeme_yontemi"] = yontem, ["personel_id"] = kurye.Id,
                ["aciklama"] = $"{kurye.Metin("ad_soyad")} hakedişi: {paketler.Count} paket ({Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)})",
            }, null, null, KaydetSecenek.SessizSecenek);
            // Setting hakedis_gider_id excludes these orders from later unpaid queries and shows
            // them as paid.
            foreach (var ad in paketler)
                app.Db.Guncelle("adisyon", new CY.Veri.Kayit { ["hakedis_gider_id"] = giderId }, ad.Id);
            // The cache is cleared so later reads show the new links.
            app.Motor.OnbellekTemizle();
            return $"{kurye.Metin("ad_soyad")} için {Tr.ParaBicim(toplam, "₺")} hakediş ödendi ({paketler.Count} paket).";
        })) && mesaj != null)
        { app.Bildir("basari", mesaj); KayitIslemleri.Duyur("gider", 0); KayitIslemleri.Duyur("adisyon", 0); }
    }
}
