/*
 * Runs three self-checks on demo data, calling Mp and the generic save the way the pages do.
 * Kaydet registers each check on Davranis under a display name. Each check finds its own demo rows
 * and runs its action inside app.Db.Islem. It then reloads the affected records with app.Bul and
 * compares fields, stopping with Hata at the first condition that fails.
 */
namespace MasaPaket;

using System.Globalization;
using CY.Arayuz;
using CY.Veri;

/// <summary>Sektörün öz denetimleri: çatının test kipinde demo veri üzerinde, sayfaların çağırdığı gibi
/// <see cref="Mp"/> üzerinden çalışır; her biri beklenen sonucu tutmazsa <see cref="Hata"/> atar.</summary>
public static class MpTestler
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Kaydet(Davranis d)
    {
        d.Test("Masa adisyonu açılır, ödenir, kapanır ve masa boşalır", MasaAdisyonu);
        d.Test("Alış faturası stoğu ve ortalama maliyeti artırır", AlisStogu);
        d.Test("Vardiya sayılan nakitle kapanır ve kasa farkı hesaplanır", VardiyaKapanisi);
    }

    static void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new Hata(mesaj);
    }

    static void MasaAdisyonu(Uygulama app)
    {
        long masa = app.Db.DegerTam("SELECT id FROM masa WHERE durum = 'bos' ORDER BY sira, id LIMIT 1");
        // The product must be active, not sold out, and have no active mandatory option, whether
        // linked directly or through its category, so a plain "ekle" command can add it without
        // picking options.
        long urun = app.Db.DegerTam("SELECT u.id FROM urun u WHERE u.aktif = 1 AND u.tukendi = 0 AND NOT EXISTS (SELECT 1 FROM secenek s WHERE s.aktif = 1 AND s.zorunlu = 1"
            + " AND (s.urun_id = u.id OR (s.urun_id IS NULL AND s.kategori_id = u.kategori_id))) ORDER BY u.id LIMIT 1");
        Dogrula(masa != 0 && urun != 0, "Demo veride boş masa ya da seçeneksiz ürün yok.");
        var baglam = new PosBaglami(Masa: masa);
        // Since no ticket is passed and the context names a table, adding 2 of the product should
        // open a new ticket and mark the table as occupied.
        var sonuc = app.Db.Islem(() => Mp.PosIslem(app, new Kayit { ["komut"] = "ekle", ["urun_id"] = urun, ["miktar"] = 2 }, null, baglam));
        var a = app.Bul("adisyon", sonuc.Adisyon ?? 0) ?? throw new Hata("Adisyon açılmadı.");
        Dogrula(a.Ondalik("toplam") > 0 && app.Bul("masa", masa)?.Metin("durum") == "dolu", "Adisyon tutarı ya da masa durumu yanlış.");
        // Pays exactly the remaining balance in cash, as invariant-culture text the way the
        // payment form sends it, and passes the loaded ticket so the command acts on it.
        sonuc = app.Db.Islem(() => Mp.PosIslem(app, new Kayit { ["komut"] = "odeme", ["tutar"] = a.Ondalik("kalan").ToString(Inv), ["yontem"] = "nakit" }, a, baglam));
        a = app.Bul("adisyon", a.Id)!;
        // A fully paid ticket must also set Plan, which makes the page return to the table plan.
        Dogrula(a.Metin("durum") == "kapandi" && a.Ondalik("kalan") == 0 && sonuc.Plan, "Tam ödenen adisyon kapanmadı.");
        Dogrula(app.Bul("masa", masa)?.Metin("durum") == "bos", "Adisyonu kapanan masa boşalmadı.");
    }

    static void AlisStogu(Uygulama app)
    {
        var h = app.Db.Satir("SELECT * FROM hammadde WHERE aktif = 1 AND ortalama_maliyet > 0 ORDER BY id LIMIT 1") ?? throw new Hata("Demo veride hammadde yok.");
        long tedarikci = app.Db.DegerTam("SELECT id FROM tedarikci ORDER BY id LIMIT 1");
        // The purchase price is twice the current average cost. For example, an average of 12.50
        // gives 25.00, so any correct averaging must raise the cost.
        decimal stok = h.Ondalik("mevcut_stok"), fiyat = Mp.Yuvarla(h.Ondalik("ortalama_maliyet") * 2);
        app.Db.Islem(() => app.Kaydet("alis", new Kayit { ["tedarikci_id"] = tedarikci, ["fatura_tarihi"] = Tr.Bugun(), ["belge_no"] = "TEST-1" }, null,
            [new Kayit { ["hammadde_id"] = h.Id, ["miktar"] = 10m, ["birim_fiyat"] = fiyat, ["kdv_orani"] = 1m }], KaydetSecenek.SessizSecenek));
        var sonra = app.Bul("hammadde", h.Id)!;
        // Expected stock is the old stock plus 10, rounded to 3 decimals. For example, 4.5 gives
        // 14.500.
        Dogrula(sonra.Ondalik("mevcut_stok") == Mp.Yuvarla(stok + 10m, 3), "Alış stoğu artırmadı.");
        Dogrula(sonra.Ondalik("ortalama_maliyet") > h.Ondalik("ortalama_maliyet"), "Pahalı alış ortalama maliyeti yükseltmedi.");
    }

    static void VardiyaKapanisi(Uygulama app)
    {
        // Uses the open shift if there is one, otherwise opens a shift with 500 opening cash and
        // reloads it by the id that Kaydet returns.
        var v = Mp.AcikVardiya(app) ?? app.Bul("vardiya", app.Kaydet("vardiya", new Kayit { ["acilis_nakit"] = 500m }, null, null, KaydetSecenek.SessizSecenek))!;
        var ozet = Mp.VardiyaToplamlar(app, v.Id);
        // For example, 500 opening + 1200 cash takings + 100 credit collections − 50 till expenses
        // = 1750.
        decimal beklenenNakit = v.Ondalik("acilis_nakit") + ozet.Ondalik("nakit_tahsilat") + ozet.Ondalik("veresiye_tahsilat") - ozet.Ondalik("kasadan_gider");
        // Only the status and a count 25 below expected are sent, so beklenen_nakit and fark must
        // be filled in by the save itself, and fark should be −25.
        app.Db.Islem(() => app.Kaydet("vardiya", new Kayit { ["durum"] = "kapandi", ["sayilan_nakit"] = beklenenNakit - 25m }, v.Id, null, KaydetSecenek.SessizSecenek));
        var k = app.Bul("vardiya", v.Id)!;
        Dogrula(k.Metin("durum") == "kapandi" && k.Ondalik("beklenen_nakit") == beklenenNakit, "Beklenen nakit yanlış: " + Tr.ParaBicim(k["beklenen_nakit"]) + ", olması gereken " + Tr.ParaBicim(beklenenNakit) + ".");
        Dogrula(k.Ondalik("fark") == -25m, "Kasa farkı yanlış: " + Tr.ParaBicim(k["fark"]) + ".");
    }
}
