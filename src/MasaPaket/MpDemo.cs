/*
 * Fills an Uygulama with a complete demo dataset for a pide and lahmacun shop through one call to
 * Yukle. Yukle raises the "sessiz" flag and hands off to Doldur, which saves settings, logins,
 * staff, sales channels, suppliers, raw materials with opening stock, the menu with recipes and
 * options, tables, delivery zones and customers. It then replays 40 past days of purchases, shifts
 * and orders, and builds today's open tables and deliveries. The ids returned by app.Kaydet are
 * kept in local dictionaries or in a Baglam so later sections can refer to earlier rows by short
 * keys, which fixes the order of the sections. Gecmis, AcikMasa and AcikPaket turn a channel key
 * and an item list into an adisyon whose lines come from Mp.KalemHazirla, and OdemeYap pays what
 * remains. Most quantities, times and picks come from the Demo random helpers, so the data differs
 * on each run.
 */
namespace MasaPaket;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;

/// <summary>Demo veri yükleyici. Dükkânın ürünü lahmacun ve pidedir: personel, satış kanalları,
/// tedarikçiler, 28 hammadde, 20 ürünlük menü, masalar, 6 mahalle, 22 müşteri ve 40 günlük sipariş,
/// alış ve vardiya geçmişi kurulur.</summary>
public static class MpDemo
{
    /// <summary>
    /// Invariant culture keeps the date strings from Zaman and Tarih, and the zero-padded hours
    /// that Doldur builds for Gun, independent of the machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Sessiz is used for master data such as staff, channels, materials, products and zones.
    /// SessizDenetimsiz also sets Denetim to false and is used for the movement rows: stock,
    /// shifts, orders, payments and expenses.
    /// </summary>
    private static readonly KaydetSecenek Sessiz = KaydetSecenek.SessizSecenek;
    private static readonly KaydetSecenek SessizDenetimsiz = new() { Sessiz = true, Denetim = false };

    /// <summary>
    /// Relative weights for Agirlikli. The 15 food keys sum to 73, so kiymali or lahmacun carries
    /// weight 9 of 73 and sutlac 2 of 73. Every key must also be a Menu key, because KalemUret
    /// looks the chosen key up in c.Urun.
    /// </summary>
    private static readonly OrderedDictionary<string, int> MenuAgirlik = new(StringComparer.Ordinal)
    {
        ["kiymali"] = 9, ["kasarli"] = 6, ["kusbasili"] = 5, ["karisik"] = 6, ["yumurtali"] = 3,
        ["lahmacun"] = 9, ["findik"] = 3,
        ["adana"] = 7, ["urfa"] = 3, ["tavuk"] = 5, ["kusbasi"] = 3,
        ["mercimek"] = 5, ["salata"] = 3, ["kunefe"] = 4, ["sutlac"] = 2,
    };

    /// <summary>
    /// Drink weights summing to 20. For delivery channels KalemUret drops cay and kahve, which
    /// leaves ayran, kola and su with a total of 13.
    /// </summary>
    private static readonly OrderedDictionary<string, int> Icecek = new(StringComparer.Ordinal)
    { ["ayran"] = 6, ["kola"] = 4, ["su"] = 3, ["cay"] = 5, ["kahve"] = 2 };

    /// <summary>
    /// Tables that historical salon orders in Gecmis pick from at random. S1 and S2 are not in the
    /// list.
    /// </summary>
    private static readonly string[] MasaSec = ["S3", "S4", "S5", "S6", "S7", "S8", "B1", "B2", "B3", "B4", "T1", "T2"];

    /// <summary>
    /// Formats a timestamp as yyyy-MM-dd HH:mm:ss. Every date-time column written here goes through
    /// it, and Tarih is the date-only form used for date columns.
    /// </summary>
    private static string Zaman(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    private static string Tarih(DateTime t) => t.ToString("yyyy-MM-dd", Inv);

    /// <summary>Bugüne göre gün farkı ve saatten bir zaman üretir.</summary>
    private static DateTime Gun(int fark, string saat = "12:00")
    {
        // saat is split on ':' and its hours and minutes are added to Saat.Bugun shifted by fark
        // days. For example, Gun(-3, "18:45") is three days before Saat.Bugun plus 18 h 45 min.
        // The text needs a colon and two numeric parts, or the index or int.Parse throws.
        var s = saat.Split(':');
        return Saat.Bugun.AddDays(fark).AddHours(int.Parse(s[0], Inv)).AddMinutes(int.Parse(s[1], Inv));
    }

    /// <summary>
    /// State shared by Doldur and the order helpers: the app, the current time trimmed to whole
    /// seconds, the personel ids of key staff, and key-to-id maps for channels, products and
    /// tables. AktifMusteri, Kayip and Esnaf split the customer ids into the pools that Gecmis
    /// draws from. MusteriBolge maps each customer id to its zone id.
    /// </summary>
    private sealed class Baglam
    {
        public required Uygulama App;
        public DateTime Simdi;
        public long KasiyerPer, YoneticiPer, KuryeMurat, KuryeSerkan;
        public List<long> Garsonlar = [];
        public Dictionary<string, long> Kanal = new(StringComparer.Ordinal);
        public Dictionary<string, long> Urun = new(StringComparer.Ordinal);
        public Dictionary<string, long> Masa = new(StringComparer.Ordinal);
        public List<long> AktifMusteri = [], Kayip = [], Esnaf = [];
        public Dictionary<long, long> MusteriBolge = [];
    }

    /// <summary>
    /// Public entry point. The "sessiz" flag is switched on around Doldur, and the finally block
    /// switches it off again even when a save throws, so a failed load does not leave the flag
    /// raised.
    /// </summary>
    public static void Yukle(Uygulama app)
    {
        Mp.Bayrak("sessiz", true);
        try
        {
            Doldur(app);
        }
        finally
        {
            Mp.Bayrak("sessiz", false);
        }
    }

    /// <summary>
    /// Builds everything in dependency order. Rows saved earlier supply the ids that later rows
    /// reference through hm, tedarikci, kategori, bolgeler and the Baglam maps. Moving a section
    /// above the one that fills its lookup makes the dictionary indexer throw KeyNotFoundException.
    /// The history loop has to finish before today's section, because the last shift's closing
    /// count becomes today's opening cash.
    /// </summary>
    private static void Doldur(Uygulama app)
    {
        // The subtraction of Ticks % TicksPerSecond turns, for example, 14:05:07.834 into
        // 14:05:07. Every later "minutes before now" value is derived from this trimmed value.
        var simdi = Saat.Simdi;
        // Saniyeye yuvarlanır.
        simdi = simdi.AddTicks(-(simdi.Ticks % TimeSpan.TicksPerSecond));
        // Baglam is created once here. Its maps start empty and are filled by the personel, kanal,
        // urun and masa sections before any order helper reads them.
        var c = new Baglam
        {
            App = app,
            Simdi = simdi,
        };

        // Company settings are written through AyarYaz. The tax number comes from Demo.Vkn on each
        // run.
        app.AyarYaz("firma_adi", "Çınaraltı Pide & Kebap Salonu");
        app.AyarYaz("firma_adres", "Ertuğrul Mah. Ertuğrul Cad. No:48 Nilüfer/Bursa");
        app.AyarYaz("firma_telefon", "02244412233");
        app.AyarYaz("firma_vergi_dairesi", "Nilüfer");
        app.AyarYaz("firma_vergi_no", Demo.Vkn());
        app.AyarYaz("belge_alt_notu", "Çınaraltı Pide & Kebap · Paket servis: 0224 441 22 33 · WhatsApp'tan komisyonsuz sipariş");

        // Takes the lowest-id user whose role is yonetici. The personel row links this id only
        // when it is above zero.
        var yoneticiId = app.Db.DegerTam(
            "SELECT id FROM sistem_kullanici WHERE rol = 'yonetici' ORDER BY id LIMIT 1");
        // Creates logins for the kasiyer, garson, mutfak, kurye and muhasebe roles. The first four
        // ids are reused in the personel rows below. The muhasebe login is not linked to any
        // personel row.
        var uKasiyer = app.KullaniciOlustur("Elif Yıldız", "kasiyer@demo.local", "Demo1234", "kasiyer",
            "05321112233");
        var garson1 = app.KullaniciOlustur("Burak Demir", "garson@demo.local", "Demo1234", "garson");
        var mutfak1 = app.KullaniciOlustur("Hüseyin Arslan", "mutfak@demo.local", "Demo1234", "mutfak");
        var kuryem = app.KullaniciOlustur("Murat Kaya", "kurye@demo.local", "Demo1234", "kurye");
        app.KullaniciOlustur("Selin Aydın", "muhasebe@demo.local", "Demo1234", "muhasebe");

        // Local helper that opens a vardiya for the kasiyer login at the given time with the given
        // opening cash and returns its id. It is called once for each past day and once for today.
        // Past shifts are closed later by saving onto the returned id.
        long Sabah(DateTime acilis, decimal acilisNakit) => app.Kaydet("vardiya", new Kayit
        {
            ["kasiyer_id"] = uKasiyer,
            ["acilis"] = Zaman(acilis),
            ["acilis_nakit"] = acilisNakit,
        }, null, null, SessizDenetimsiz);

        // Groups personel ids by gorev in insertion order. As a result, perId["kurye"][0] is the
        // kadrolu courier and [1] the esnaf_kurye courier. Reordering the rows below changes which
        // id each Baglam field receives.
        var perId = new Dictionary<string, List<long>>(StringComparer.Ordinal);
        // Sag and Hij are day offsets from today for the health report end date and the hygiene
        // renewal date. Negative values such as -5 or -10 give dates already in the past.
        // PaketUcret is set only on the two kurye rows, and only the esnaf_kurye row has a km
        // rate. Pin is set only for the yonetici and kasiyer rows.
        foreach (var r in new (string Ad, string Gorev, string Tur, long? Uid, int? Pin, decimal PaketUcret, decimal Km,
                     string? Plaka, int Sag, int Hij)[]
                 {
                     ("Kemal Çınar", "yonetici", "kadrolu", yoneticiId, 9999, 0, 0, null, 220, 150),
                     ("Elif Yıldız", "kasiyer", "kadrolu", uKasiyer, 1111, 0, 0, null, 160, 200),
                     ("Burak Demir", "garson", "kadrolu", garson1, null, 0, 0, null, 95, 120),
                     ("Ayşe Koç", "garson", "part_time", null, null, 0, 0, null, 18, 60),
                     ("Hüseyin Arslan", "mutfak", "kadrolu", mutfak1, null, 0, 0, null, 140, -10),
                     ("Mehmet Öz", "komi", "kadrolu", null, null, 0, 0, null, -5, 80),
                     ("Murat Kaya", "kurye", "kadrolu", kuryem, null, 35m, 0, "16 MKY 416", 190, 210),
                     ("Serkan Tunç", "kurye", "esnaf_kurye", null, null, 30m, 6m, "16 STN 27", 75, 300),
                 })
        {
            // The hire date is Demo.Sayi(120, 1500) days before today. The phone and identity
            // numbers are produced by the Demo helpers.
            var id = app.Kaydet("personel", new Kayit
            {
                ["ad_soyad"] = r.Ad,
                ["gorev"] = r.Gorev,
                ["calisma_turu"] = r.Tur,
                ["telefon"] = Demo.Telefon(),
                ["tckn"] = Demo.Tckn(),
                ["kullanici_id"] = r.Uid is > 0 ? r.Uid : null,
                ["pin_yeni"] = r.Pin,
                ["paket_basi_ucret"] = r.PaketUcret,
                ["km_ucreti"] = r.Km,
                ["plaka"] = r.Plaka,
                ["saglik_raporu_bitis"] = Tarih(Saat.Bugun.AddDays(r.Sag)),
                ["hijyen_egitimi_yenileme"] = Tarih(Saat.Bugun.AddDays(r.Hij)),
                ["ise_giris"] = Tarih(Saat.Bugun.AddDays(-Demo.Sayi(120, 1500))),
                ["aktif"] = 1,
            }, null, null, Sessiz);
            // The list for a gorev is created the first time that gorev appears. l is the same
            // list object stored in the dictionary, so the Add below fills the stored list.
            if (!perId.TryGetValue(r.Gorev, out var l)) perId[r.Gorev] = l = [];
            l.Add(id);
        }

        // These indexes need at least one kasiyer, yonetici and garson row and two kurye rows
        // above. Garsonlar keeps the whole garson list so later code can pick a garson at random.
        c.KasiyerPer = perId["kasiyer"][0];
        c.YoneticiPer = perId["yonetici"][0];
        c.Garsonlar = perId["garson"];
        c.KuryeMurat = perId["kurye"][0];
        c.KuryeSerkan = perId["kurye"][1];

        // Each channel gets a short key that the rest of the file uses: salon, gelal, tel, wa, ys,
        // ty, gt and mg. Kom, Hiz and Sabit fill the commission, payment service and fixed fee
        // columns, and all three are zero for the shop's own channels. Only gt has KuryePlat set,
        // and Gecmis likewise gives gt orders no courier.
        foreach (var r in new (string Key, string Ad, string Tur, string Fiyat, string Renk, decimal Kom, decimal Hiz,
                     decimal Sabit, string Donem, int Vade, int KuryePlat)[]
                 {
                     ("salon", "Salon", "salon", "masa_fiyati", "mavi", 0, 0, 0, "haftalik", 0, 0),
                     ("gelal", "Gel-al", "gel_al", "masa_fiyati", "turkuaz", 0, 0, 0, "haftalik", 0, 0),
                     ("tel", "Telefon paket", "paket_kendi", "paket_fiyati", "yesil", 0, 0, 0, "haftalik", 0, 0),
                     ("wa", "WhatsApp / QR sipariş", "paket_kendi", "paket_fiyati", "pembe", 0, 0, 0, "haftalik", 0, 0),
                     ("ys", "Yemeksepeti", "platform", "paket_fiyati", "kirmizi", 23, 2, 0, "haftalik", 7, 0),
                     ("ty", "Trendyol Yemek", "platform", "paket_fiyati", "turuncu", 20, 2, 2.5m, "haftalik", 7, 0),
                     ("gt", "Getir Yemek", "platform", "paket_fiyati", "mor", 22, 0, 0, "on_bes_gunluk", 10, 1),
                     ("mg", "Migros Yemek", "platform", "paket_fiyati", "sari", 18, 1.5m, 0, "aylik", 15, 0),
                 })
            c.Kanal[r.Key] = app.Kaydet("kanal", new Kayit
            {
                ["ad"] = r.Ad,
                ["tur"] = r.Tur,
                ["fiyat_tipi"] = r.Fiyat,
                ["renk"] = r.Renk,
                ["komisyon_orani"] = r.Kom,
                ["odeme_hizmet_orani"] = r.Hiz,
                ["sabit_islem_ucreti"] = r.Sabit,
                ["hesap_donemi"] = r.Donem,
                ["odeme_vadesi_gun"] = r.Vade,
                ["kurye_platformdan"] = r.KuryePlat,
                ["aktif"] = 1,
            }, null, null, Sessiz);

        // Supplier ids are keyed by short names, which the hammadde rows and the alislar purchases
        // refer to. Vade goes into odeme_vadesi_gun.
        var tedarikci = new Dictionary<string, long>(StringComparer.Ordinal);
        foreach (var r in new (string Key, string Unvan, string Sorumlu, int Vade, string Grup)[]
                 {
                     ("kasap", "Nilüfer Kasap — Hakan Bulut", "Hakan Bulut", 15, "et_tavuk"),
                     ("toptan", "Uludağ Toptan Gıda Ltd. Şti.", "Serdar Ekinci", 30, "kuru_gida"),
                     ("manav", "Yeşil Bahçe Manav", "Recep Usta", 7, "sebze_meyve"),
                     ("icecek", "Marmara İçecek Dağıtım A.Ş.", "Gökhan Tek", 14, "icecek"),
                     ("sut", "Bursa Süt Ürünleri", "Nurcan Er", 15, "sut_urunleri"),
                     ("ambalaj", "Ambalaj Dünyası", "Tolga Sarı", 5, "ambalaj"),
                 })
            tedarikci[r.Key] = app.Kaydet("tedarikci", new Kayit
            {
                ["unvan"] = r.Unvan,
                ["yetkili"] = r.Sorumlu,
                ["telefon"] = Demo.Telefon(),
                ["vkn_tckn"] = Demo.Vkn(),
                ["iban"] = Demo.Iban(),
                ["odeme_vadesi_gun"] = r.Vade,
                ["urun_gruplari"] = r.Grup,
            }, null, null, Sessiz);

        var hm = new Dictionary<string, long>(StringComparer.Ordinal);
        // All opening stock movements share one timestamp: 07:00 on day -46. That is six days
        // before the first simulated day, -40, so every material has stock before any purchase or
        // order in the history.
        var acilisTarih = Zaman(Gun(-46, "07:00"));
        // Kritik is the kritik_stok threshold and AcilisMiktar the opening count. Maliyet is both
        // the starting ortalama_maliyet and the unit cost of the opening movement. Ted is a
        // supplier key. The codes H001 to H028 are the keys used by Menu recipes, option rows,
        // purchases and stock corrections.
        foreach (var r in new (string Kod, string Ad, string Grup, string Birim, decimal Kritik, decimal AcilisMiktar, decimal Maliyet, string Ted)[]
                 {
                     ("H001", "Dana kıyma", "et_tavuk", "kg", 8, 30, 520, "kasap"),
                     ("H002", "Dana kuşbaşı", "et_tavuk", "kg", 5, 18, 690, "kasap"),
                     ("H003", "Kuzu kıyma (Adana / Urfa)", "et_tavuk", "kg", 5, 18, 640, "kasap"),
                     ("H004", "Tavuk göğüs", "et_tavuk", "kg", 4, 14, 210, "kasap"),
                     ("H005", "Un (tip 550)", "kuru_gida", "kg", 25, 90, 21, "toptan"),
                     ("H006", "Kaşar peyniri", "sut_urunleri", "kg", 4, 12, 330, "sut"),
                     ("H007", "Tereyağı", "sut_urunleri", "kg", 2, 8, 390, "sut"),
                     ("H008", "Yumurta", "diger", "adet", 60, 300, 4.2m, "toptan"),
                     ("H009", "Domates", "sebze_meyve", "kg", 5, 22, 32, "manav"),
                     ("H010", "Sivri biber", "sebze_meyve", "kg", 3, 10, 48, "manav"),
                     ("H011", "Kuru soğan", "sebze_meyve", "kg", 5, 20, 18, "manav"),
                     ("H012", "Maydanoz", "sebze_meyve", "demet", 10, 30, 10, "manav"),
                     ("H013", "Kırmızı mercimek", "kuru_gida", "kg", 4, 18, 68, "toptan"),
                     ("H014", "Pirinç (baldo)", "kuru_gida", "kg", 4, 18, 62, "toptan"),
                     ("H015", "Ayran (300 ml)", "icecek", "adet", 48, 200, 9, "icecek"),
                     ("H016", "Kola (330 ml kutu)", "icecek", "adet", 48, 180, 21, "icecek"),
                     ("H017", "Su (500 ml)", "icecek", "adet", 48, 200, 4.5m, "icecek"),
                     ("H018", "Siyah çay (dökme)", "icecek", "kg", 2, 6, 255, "toptan"),
                     ("H019", "Toz şeker", "kuru_gida", "kg", 5, 20, 38, "toptan"),
                     ("H020", "Türk kahvesi", "icecek", "kg", 1, 3, 620, "toptan"),
                     ("H021", "Kadayıf (künefelik)", "kuru_gida", "kg", 3, 10, 165, "toptan"),
                     ("H022", "Künefe peyniri", "sut_urunleri", "kg", 3, 8, 290, "sut"),
                     ("H023", "Antep fıstığı (toz)", "kuru_gida", "kg", 1, 3, 980, "toptan"),
                     ("H024", "Lavaş", "kuru_gida", "adet", 50, 250, 2.5m, "toptan"),
                     ("H025", "Süt", "sut_urunleri", "lt", 5, 25, 31, "sut"),
                     ("H026", "Zeytinyağı", "kuru_gida", "lt", 2, 8, 340, "toptan"),
                     ("H027", "Pide kutusu", "ambalaj", "adet", 100, 400, 6.5m, "ambalaj"),
                     ("H028", "Paket poşeti ve çatal-bıçak seti", "ambalaj", "adet", 100, 400, 2.2m, "ambalaj")})
        {
            // The material is saved first because its id is needed by the acilis stok_hareket
            // saved right after it.
            hm[r.Kod] = app.Kaydet("hammadde", new Kayit
            {
                ["kod"] = r.Kod,
                ["ad"] = r.Ad,
                ["grup"] = r.Grup,
                ["birim"] = r.Birim,
                ["kritik_stok"] = r.Kritik,
                ["ortalama_maliyet"] = r.Maliyet,
                ["tedarikci_id"] = tedarikci[r.Ted],
                ["aktif"] = 1,
            }, null, null, Sessiz);
            // Opening stock movements use SessizDenetimsiz, unlike the material rows, which use
            // Sessiz.
            app.Kaydet("stok_hareket", new Kayit
            {
                ["hammadde_id"] = hm[r.Kod],
                ["tarih"] = acilisTarih,
                ["tur"] = "acilis",
                ["miktar"] = r.AcilisMiktar,
                ["birim_maliyet"] = r.Maliyet,
                ["aciklama"] = "Programa geçiş açılış sayımı",
            }, null, null, SessizDenetimsiz);
        }

        // Sira steps by 10, and istasyon sets each category's preparation station. The keys must
        // match the Kategori field of every Menu entry.
        var kategori = new Dictionary<string, long>(StringComparer.Ordinal);
        foreach (var r in new (string Key, string Ad, string Istasyon, string Renk, int Sira)[]
                 {
                     ("pide", "Pideler", "firin", "kirmizi", 10),
                     ("lahmacun", "Lahmacun", "firin", "turuncu", 20),
                     ("kebap", "Kebaplar", "izgara", "mor", 30),
                     ("corba", "Çorbalar", "mutfak", "sari", 40),
                     ("salata", "Salatalar", "mutfak", "yesil", 50),
                     ("tatli", "Tatlılar", "tatli", "pembe", 60),
                     ("sicak", "Sıcak içecekler", "bar", "turkuaz", 70),
                     ("soguk", "Soğuk içecekler", "bar", "mavi", 80),
                 })
            kategori[r.Key] = app.Kaydet("kategori", new Kayit
            {
                ["ad"] = r.Ad,
                ["istasyon"] = r.Istasyon,
                ["renk"] = r.Renk,
                ["sira"] = r.Sira,
                ["qr_menude"] = 1,
                ["aktif"] = 1,
            }, null, null, Sessiz);

        // Each Menu entry becomes one urun row, with its recipe passed as the child list. Recipe
        // rows take the hammadde id, quantity and fire_orani from the tuple, and birim_maliyet is
        // left at 0.
        foreach (var r in Menu())
        {
            var recete = r.Recete.Select(t => new Kayit { ["hammadde_id"] = hm[t.Kod], ["miktar"] = t.Miktar, ["fire_orani"] = t.Fire, ["birim_maliyet"] = 0 }).ToList();
            // kdv_orani is 10 for every product. An empty Alerjenler string is stored as null.
            // Unit is adet for the soguk category, bardak for cay, fincan for kahve and porsiyon
            // otherwise. cay and kahve are closed to package sales, in line with KalemUret
            // dropping them for delivery channels.
            c.Urun[r.Key] = app.Kaydet("urun", new Kayit
            {
                ["ad"] = r.Ad,
                ["kategori_id"] = kategori[r.Kategori],
                ["satis_fiyati"] = r.SatisFiyati,
                ["paket_fiyati"] = r.PaketFiyati,
                ["kdv_orani"] = 10,
                ["hedef_maliyet_orani"] = r.Hedef,
                ["hazirlama_dk"] = r.HazirlamaDk,
                ["alerjenler"] = r.Alerjenler.Length > 0 ? r.Alerjenler : null,
                ["hizli_dugme"] = r.Hizli,
                ["qr_menude"] = 1,
                ["paket_satisa_acik"] = r.Key is "cay" or "kahve" ? 0 : 1,
                ["aciklama"] = r.Aciklama,
                ["birim"] = r.Kategori == "soguk" ? "adet" : r.Key == "cay" ? "bardak" : r.Key == "kahve" ? "fincan" : "porsiyon",
                ["verim_porsiyon"] = 1,
                ["aktif"] = 1,
            }, null, recete, Sessiz);
        }

        // Each option is bound either to one product (Urun, looked up in c.Urun, so products must
        // already exist) or to a whole category (Kat), with the other left null. HamMik is the
        // material change: Ekstra kaşar adds 0.05 of H006, Soğansız has -0.02 of H011, and the
        // kahve sugar levels differ only in their H019 amount.
        foreach (var r in new (string Ad, string Grup, string? Urun, string? Kat, decimal Fark, string? Ham, decimal? HamMik, int Sira)[]
                 {
                     ("Ekstra kaşar", "ekstra", null, "pide", 45, "H006", 0.05m, 10),
                     ("Yumurta ekle", "ekstra", null, "pide", 15, "H008", 1m, 20),
                     ("Acılı", "sos", null, "pide", 0, null, null, 30),
                     ("Soğansız", "cikarilacak", null, "pide", 0, "H011", -0.02m, 40),
                     ("İyi pişmiş", "pisirme", null, "pide", 0, null, null, 50),
                     ("Bir buçuk porsiyon", "boy", "adana", null, 190, "H003", 0.09m, 10),
                     ("Ekstra lavaş", "ekstra", null, "kebap", 10, "H024", 1m, 20),
                     ("Acısız", "sos", null, "kebap", 0, null, null, 30),
                     ("Sade", "seker", "kahve", null, 0, null, null, 10),
                     ("Az şekerli", "seker", "kahve", null, 0, "H019", 0.003m, 20),
                     ("Orta", "seker", "kahve", null, 0, "H019", 0.005m, 30),
                     ("Şekerli", "seker", "kahve", null, 0, "H019", 0.008m, 40),
                     ("Büyük boy", "boy", "ayran", null, 15, "H015", 1m, 10),
                 })
            app.Kaydet("secenek", new Kayit
            {
                ["ad"] = r.Ad,
                ["grup"] = r.Grup,
                ["urun_id"] = r.Urun != null ? c.Urun[r.Urun] : null,
                ["kategori_id"] = r.Kat != null ? kategori[r.Kat] : null,
                ["fiyat_farki"] = r.Fark,
                ["hammadde_id"] = r.Ham != null ? hm[r.Ham] : null,
                ["hammadde_miktari"] = r.HamMik,
                ["sira"] = r.Sira,
                ["aktif"] = 1,
            }, null, null, Sessiz);

        // sira is incremented before each save, so S1 gets 20, S2 gets 30 and T2, the fourteenth
        // table, gets 150.
        var sira = 10;
        foreach (var r in new (string Ad, string Bolum, int Kapasite)[]
                 {
                     ("S1", "salon", 4),
                     ("S2", "salon", 10),
                     ("S3", "salon", 4),
                     ("S4", "salon", 4),
                     ("S5", "salon", 4),
                     ("S6", "salon", 4),
                     ("S7", "salon", 6),
                     ("S8", "salon", 6),
                     ("B1", "bahce", 4),
                     ("B2", "bahce", 4),
                     ("B3", "bahce", 6),
                     ("B4", "bahce", 2),
                     ("T1", "teras", 4),
                     ("T2", "teras", 4),
                 })
        {
            sira += 10;
            c.Masa[r.Ad] = app.Kaydet("masa", new Kayit { ["ad"] = r.Ad, ["bolum"] = r.Bolum, ["kapasite"] = r.Kapasite, ["durum"] = "bos", ["sira"] = sira }, null, null, Sessiz);
        }

        // Delivery zones carry a minimum basket, delivery fee, estimated minutes and distance. The
        // dictionary key is the zone name used by customer rows and by sokaklar.
        var bolgeler = new Dictionary<string, long>(StringComparer.Ordinal);
        foreach (var r in new (string Ad, decimal Min, decimal Ucret, int Sure, decimal Km)[]
                 {
                     ("Ertuğrul", 250, 0, 25, 1.2m),
                     ("Beşevler", 300, 15, 35, 2.5m),
                     ("İhsaniye", 300, 15, 35, 3.0m),
                     ("Fethiye", 350, 25, 40, 4.0m),
                     ("Üçevler", 350, 25, 40, 4.5m),
                     ("Görükle", 500, 40, 55, 9.0m),
                 })
            bolgeler[r.Ad] = app.Kaydet("bolge", new Kayit
            {
                ["ad"] = r.Ad,
                ["min_sepet"] = r.Min,
                ["teslimat_ucreti"] = r.Ucret,
                ["tahmini_sure_dk"] = r.Sure,
                ["mesafe_km"] = r.Km,
                ["aktif"] = 1,
            }, null, null, Sessiz);

        // Street names per zone, one of which is picked at random for each customer address. The
        // keys must match bolgeler.
        var sokaklar = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["Ertuğrul"] = ["Ertuğrul Cad.", "Yıldız Sok.", "Gül Sok."],
            ["Beşevler"] = ["Beşevler Cad.", "Akasya Sok.", "Lale Sok."],
            ["İhsaniye"] = ["İhsaniye Cad.", "Sedef Sok.", "Menekşe Sok."],
            ["Fethiye"] = ["Fethiye Cad.", "Papatya Sok.", "Çınar Sok."],
            ["Üçevler"] = ["Atatürk Cad.", "Zambak Sok.", "Kardelen Sok."],
            ["Görükle"] = ["Üniversite Cad.", "Kampüs Sok.", "Gölet Sok."],
        };
        // Directions are reused by customer index modulo 8. Indexes 0, 8 and 16 get the first
        // text. Indexes 4, 5, 7, 12, 13, 15, 20 and 21 get null.
        var tarifler = new string?[] { "Eczanenin üst katı, zil çalışmıyor, arayın.", "Site içinde B blok, güvenliğe isim söyleyin.", "Market yanındaki apartman, 3. kat.", "Mavi kapılı müstakil ev.", null, null, "Okulun karşısı, daire 7.", null };
        var musteriIdler = new List<long>();
        // Limit becomes veresiye_limiti and Izin becomes ticari_ileti_izni. Only indexes 18, 19
        // and 20 have a limit above zero.
        var musteriListesi = new (string Ad, string Bolge, decimal Limit, int Izin)[]
        {
            ("Zeynep Aksoy", "Ertuğrul", 0, 1), ("Ahmet Şahin", "Beşevler", 0, 1), ("Emre Yılmaz", "İhsaniye", 0, 0),
            ("Gizem Öztürk", "Fethiye", 0, 1), ("Caner Polat", "Ertuğrul", 0, 1), ("Derya Kılıç", "Üçevler", 0, 1),
            ("Oğuz Kaplan", "Görükle", 0, 0), ("Melis Tunç", "Beşevler", 0, 1), ("Hakan Erdem", "İhsaniye", 0, 1),
            ("Sevgi Ateş", "Ertuğrul", 0, 0), ("Barış Çelik", "Fethiye", 0, 1), ("Nazlı Güler", "Üçevler", 0, 1),
            ("Kerem Bozkurt", "Ertuğrul", 0, 1), ("Pınar Yavuz", "Beşevler", 0, 1), ("Volkan Duman", "Görükle", 0, 1),
            ("Esra Korkmaz", "İhsaniye", 0, 0), ("Tuncay Arı", "Fethiye", 0, 1), ("Merve Uçar", "Ertuğrul", 0, 1),
            ("Ali Yıldırım (Çarşı Berber)", "Ertuğrul", 4000, 1), ("Cemil Avcı (Oto Yıkama)", "Ertuğrul", 3000, 0),
            ("Nermin Sezer (Sezer Eczanesi)", "Ertuğrul", 6000, 1), ("Okan Demirtaş", "Beşevler", 0, 0),
        };
        for (var i = 0; i < musteriListesi.Length; i++)
        {
            var (ad, bolge, limit, izin) = musteriListesi[i];
            // The address adds a D: door number except when i is divisible by 3 (0, 3, 6 …). Rows
            // with a limit also get firma_unvan set to their name and a weekly-account note. One
            // customer, matched by name, is blacklisted and gets a warning note.
            var id = app.Kaydet("musteri", new Kayit
            {
                ["ad_soyad"] = ad,
                ["telefon"] = Demo.Telefon(),
                ["bolge_id"] = bolgeler[bolge],
                ["adres"] = $"{bolge} Mah. {Demo.Sec<string>(sokaklar[bolge])} No:{Demo.Sayi(1, 120)}{(i % 3 == 0 ? string.Empty : $" D:{Demo.Sayi(1, 16)}")} Nilüfer/Bursa",
                ["adres_tarifi"] = tarifler[i % tarifler.Length],
                ["veresiye_limiti"] = limit,
                ["firma_unvan"] = limit > 0 ? ad : null,
                ["kvkk_aydinlatma"] = 1,
                ["ticari_ileti_izni"] = izin,
                ["kara_liste"] = ad == "Okan Demirtaş" ? 1 : 0,
                ["notlar"] = ad == "Okan Demirtaş" ? "İki kez sipariş verip adreste bulunmadı; siparişi telefonla teyit edin." : limit > 0 ? "Esnaf; haftalık hesap Cumartesi kesilir." : null,
            }, null, null, Sessiz);
            musteriIdler.Add(id);
            // Indexes 2, 9 and 15 become lost customers. Otherwise a positive limit marks an
            // esnaf, so Esnaf ends up holding the ids at indexes 18, 19 and 20.
            if (i is 2 or 9 or 15) c.Kayip.Add(id);
            else if (limit > 0) c.Esnaf.Add(id);
        }
        // The first 18 ids minus the three lost ones leave 15 active customers. The esnaf rows and
        // the blacklisted last row are therefore outside AktifMusteri.
        c.AktifMusteri = musteriIdler.Take(18).Where(mid => !c.Kayip.Contains(mid)).ToList();
        // Her müşterinin kendi mahallesi.
        foreach (var mid in musteriIdler) c.MusteriBolge[mid] = app.Db.DegerTam("SELECT bolge_id FROM musteri WHERE id = ?", mid);

        // Açık salon masası: S2, mutfakta pişiyor, henüz ödeme yok.
        app.Kaydet("adisyon", new Kayit
        {
            ["kanal_id"] = c.Kanal["salon"],
            ["masa_id"] = c.Masa["S2"],
            ["kisi_sayisi"] = 8,
            ["garson_id"] = c.Garsonlar[0],
            ["durum"] = "mutfakta",
            ["siparis_zamani"] = Zaman(c.Simdi.AddMinutes(-38)),
            ["mutfaga_gonderim"] = Zaman(c.Simdi.AddMinutes(-34)),
            ["musteri_notu"] = "Doğum günü; tatlılar mumla birlikte gelsin.",
        }, null, AcKalem(c, [("ayran", 4, "servis_edildi"), ("kola", 2, "servis_edildi"), ("mercimek", 3, "servis_edildi"), ("salata", 2, "servis_edildi"), ("karisik", 2, "hazirlaniyor"), ("kusbasili", 2, "hazirlaniyor"), ("adana", 3, "gonderildi"), ("tavuk", 1, "gonderildi"), ("kunefe", 2, "")], c.Simdi.AddMinutes(-34), "gonderildi"), SessizDenetimsiz);

        // ---------------- 40 günlük geçmiş
        var alislar = new Dictionary<int, (string Tedarikci, string Fatura, (string Kod, decimal Miktar, decimal Fiyat, decimal Kdv)[] Kalem, string? Odeme)>
        {
            // Purchases keyed by day offset; the history loop saves one when its day comes up.
            // Each line is material code, quantity, unit price and kdv_orani. Odeme "banka" pays
            // the whole invoice, "kismi" pays half of it, and null leaves it unpaid, as at -14, -6
            // and -3.
            [-40] = ("kasap", "NK-2026-" + Demo.Sayi(1000, 1999), [("H001", 25m, 520m, 1), ("H002", 12m, 690m, 1), ("H003", 14m, 640m, 1), ("H004", 10m, 210m, 1)], "banka"),
            [-38] = ("toptan", "UT-" + Demo.Sayi(40000, 49999), [("H005", 80m, 21m, 1), ("H013", 12m, 68m, 1), ("H014", 12m, 62m, 1), ("H019", 15m, 38m, 1), ("H018", 4m, 255m, 1), ("H021", 8m, 165m, 1), ("H024", 200m, 2.5m, 1)], "banka"),
            [-33] = ("sut", "BS-" + Demo.Sayi(7000, 7999), [("H006", 12m, 330m, 1), ("H007", 6m, 390m, 1), ("H022", 7m, 290m, 1), ("H025", 25m, 31m, 1)], "banka"),
            [-28] = ("manav", "YB-" + Demo.Sayi(300, 399), [("H009", 20m, 32m, 1), ("H010", 10m, 48m, 1), ("H011", 18m, 18m, 1), ("H012", 30m, 10m, 1)], "banka"),
            [-24] = ("kasap", "NK-2026-" + Demo.Sayi(2000, 2999), [("H001", 22m, 548m, 1), ("H003", 12m, 655m, 1), ("H004", 8m, 215m, 1)], "banka"),
            [-21] = ("icecek", "MI-" + Demo.Sayi(80000, 89999), [("H015", 240m, 9, 1), ("H016", 240m, 21m, 20), ("H017", 240m, 4.5m, 1)], "kismi"),
            [-14] = ("kasap", "NK-2026-" + Demo.Sayi(3000, 3999), [("H001", 22m, 610m, 1), ("H002", 12m, 765m, 1), ("H003", 12m, 695m, 1), ("H004", 8m, 228m, 1)], null),
            [-12] = ("manav", "YB-" + Demo.Sayi(400, 499), [("H009", 18m, 34m, 1), ("H010", 8m, 52m, 1), ("H011", 15m, 18m, 1), ("H012", 25m, 11m, 1)], "banka"),
            [-6] = ("sut", "BS-" + Demo.Sayi(8000, 8999), [("H006", 12m, 374m, 1), ("H022", 7m, 322m, 1), ("H025", 25m, 33m, 1), ("H007", 5m, 405m, 1)], null),
            [-3] = ("ambalaj", "AD-" + Demo.Sayi(100, 999), [("H027", 400m, 6.9m, 20), ("H028", 400m, 2.4m, 20)], null),
        };
        // Opening cash carried from each day's closing count into the next day's Sabah call,
        // starting at 1000.
        decimal nakit = 1000;

        // ----------------------------------------------- vardiyalar, alışlar ve siparişler
        var zNo = 1840;
        // Replays days -40 to -1 in order. Each day gets an optional purchase and payment, then
        // the shift opening, then Demo.Sayi(4, 7) orders plus 2 when IsoGun is 5 to 7. A possible
        // petty-cash expense, weekly packaging use and one esnaf collection follow, and the shift
        // is closed last because it reads back the day's totals.
        for (var fark = -40; fark <= -1; fark++)
        {
            if (alislar.TryGetValue(fark, out var kayit))
            {
                // The purchase lines are passed as child rows, so the invoice and its lines are
                // written in one save.
                var alis = app.Kaydet("alis", new Kayit
                {
                    ["tedarikci_id"] = tedarikci[kayit.Tedarikci],
                    ["fatura_no"] = kayit.Fatura,
                    ["fatura_tarihi"] = Tarih(Gun(fark)),
                }, null, kayit.Kalem.Select(h => new Kayit { ["hammadde_id"] = hm[h.Kod], ["miktar"] = h.Miktar, ["birim_fiyat"] = h.Fiyat, ["kdv_orani"] = h.Kdv }).ToList(), SessizDenetimsiz);
                if (kayit.Odeme != null)
                {
                    // The saved purchase is read back so the payment can use its genel_toplam. The
                    // payment date is Demo.Sayi(2, 6) days after the invoice, but Math.Min(-1, …)
                    // keeps it no later than yesterday: an invoice at -3 plus 4 would be +1 and
                    // becomes -1.
                    var fis = app.Bul("alis", alis)!;
                    // Kısmi ödenen faturanın yarısı ödenir.
                    app.Kaydet("gider", new Kayit
                    {
                        ["tarih"] = Tarih(Gun(Math.Min(-1, fark + Demo.Sayi(2, 6)))),
                        ["kategori"] = "tedarikci_odeme",
                        ["alis_id"] = alis,
                        ["tutar"] = kayit.Odeme == "kismi"
                            ? Mp.Yuvarla(fis.Ondalik("genel_toplam") * 0.5m, 2) : fis.Ondalik("genel_toplam"),
                        ["odeme_yontemi"] = "banka",
                        ["aciklama"] = "Havale: " + kayit.Fatura,
                    }, null, null, SessizDenetimsiz);
                }
            }

            // The day's shift opens at 10:30 with the cash carried in nakit.
            var vid = Sabah(Gun(fark, "10:30"), nakit);
            var haftaSonu = Tr.IsoGun(Gun(fark)) is >= 5 and <= 7;
            var adet = Demo.Sayi(4, 7) + (haftaSonu ? 2 : 0);
            for (var i = 0; i < adet; i++)
            {
                // The hour comes from Demo.Sayi(11, 21) and the minute from Demo.Sayi(0, 59),
                // zero-padded so Gun can split them. Orders within a day are not generated in time
                // order.
                var bas = Gun(fark, $"{Demo.Sayi(11, 21).ToString("00", Inv)}:{Demo.Sayi(0, 59).ToString("00", Inv)}");
                // Keys are repeated to weight the pick: salon appears four times in 13 entries,
                // tel and ys twice, and the others once.
                var knl = Demo.Sec<string>(["salon", "salon", "salon", "salon", "gelal", "tel", "tel", "wa", "ys", "ys", "ty", "gt", "mg"]);
                // Days -40 to -32 count as early. Only then can tel and wa orders go to lost
                // customers. The veresiye flag applies only to gelal orders that pass
                // Demo.Olasilik(45), and the last argument cancels the order.
                var erken = fark <= -32;
                Gecmis(c, bas, knl, erken, knl == "gelal" && Demo.Olasilik(45), Demo.Olasilik(2));
            }

            // An occasional petty-cash kitchen expense of Demo.Sayi(6, 30) × 10; for example, 17
            // gives 170. It is paid from the till as nakit_kasadan.
            if (Demo.Olasilik(35))
                app.Kaydet("gider", new Kayit
                {
                    ["tarih"] = Tarih(Gun(fark)),
                    ["kategori"] = "mutfak_alisveris",
                    ["tutar"] = Demo.Sayi(6, 30) * 10,
                    ["odeme_yontemi"] = "nakit_kasadan",
                    ["aciklama"] = Demo.Sec<string>(["Pazardan maydanoz ve limon", "Ekmek ve tüp",
                        "Buz ve peçete", "Acil domates alımı"]),
                }, null, null, SessizDenetimsiz);
            // Runs on days -35, -28, -21, -14 and -7. Each run writes negative diger_cikis
            // movements at 23:00 for boxes (H027) and bags (H028).
            if (fark % 7 == 0)
            {
                app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = hm["H027"], ["tarih"] = Zaman(Gun(fark, "23:00")), ["tur"] = "diger_cikis", ["miktar"] = -Demo.Sayi(40, 70), ["aciklama"] = "Haftalık paket kutusu kullanımı" }, null, null, SessizDenetimsiz);
                app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = hm["H028"], ["tarih"] = Zaman(Gun(fark, "23:00")), ["tur"] = "diger_cikis", ["miktar"] = -Demo.Sayi(50, 90), ["aciklama"] = "Haftalık poşet ve servis seti kullanımı" }, null, null, SessizDenetimsiz);
            }
            // One veresiye collection of 600 from the first esnaf customer on day -9, written only
            // when an esnaf exists.
            if (fark == -9 && c.Esnaf.Count > 0)
                app.Kaydet("odeme", new Kayit { ["musteri_id"] = c.Esnaf[0], ["tarih"] = Zaman(Gun(fark, "18:00")), ["tutar"] = 600, ["yontem"] = "veresiye_tahsilat", ["aciklama"] = "Haftalık hesap", ["alan_id"] = c.KasiyerPer }, null, null, SessizDenetimsiz);
            // The shift is reloaded after all of the day's orders and payments, so beklenen_nakit
            // and the tahsilat columns include them.
            var vardiya = app.Bul("vardiya", vid)!;
            // Day -16 always has a cash shortage of 185. Other days may get a small signed
            // difference picked from a list, or zero. gercek is expected cash plus that
            // difference; for example, 3420.50 with -10 gives 3410.50.
            var sayimFarki = fark == -16 ? -185m
                : Demo.Olasilik(30) ? Demo.Sec<decimal>([-30m, -10m, -5m, 5m, 10m, 20m]) : 0;
            // A separate occasional difference of -60 or +40 is added only to the Z total, so the
            // register total can differ from the recorded collections.
            var zFarki = Demo.Olasilik(10) ? Demo.Sec<decimal>([-60m, 40m]) : 0;
            var gercek = Mp.Yuvarla(vardiya.Ondalik("beklenen_nakit") + sayimFarki, 2);
            // Saving with vid updates the shift opened that morning instead of creating a new one.
            // zNo is post-incremented, so the 40 days get Z-1840 through Z-1879.
            app.Kaydet("vardiya", new Kayit
            {
                ["durum"] = "kapandi",
                ["kapanis"] = Zaman(Gun(fark, "23:40")),
                ["sayilan_nakit"] = gercek,
                ["okc_z_no"] = "Z-" + zNo++.ToString(Inv),
                ["okc_z_toplam"] = Mp.Yuvarla(vardiya.Ondalik("nakit_tahsilat") + vardiya.Ondalik("kart_tahsilat")
                    + vardiya.Ondalik("yemek_karti_tahsilat") + zFarki, 2),
                ["aciklama"] = fark == -16 ? "Akşam yoğunluğunda para üstü hatası olabilir; kontrol edildi." : null,
            }, vid, null, SessizDenetimsiz);
            // The next opening cash is gercek capped at 1000 and then raised to at least 500. For
            // example, 2340 gives 1000, 720 stays 720 and 420 becomes 500.
            nakit = Math.Min(1500, Math.Max(500, gercek - Math.Max(0, gercek - 1000)));
        }

        // ---------------------------------------------------------------- bugün
        var bugun = Saat.Bugun;
        // Today's opening is 10:30, or ten minutes before now if that is earlier, but never before
        // 00:05. At 14:00 it is 10:30, at 10:00 it is 09:50, and at 00:03 it is 00:05, which is
        // after now.
        var vAcilis = new DateTime(Math.Max(bugun.AddMinutes(5).Ticks, Math.Min(c.Simdi.AddSeconds(-600).Ticks, bugun.AddHours(10).AddMinutes(30).Ticks)));
        Sabah(vAcilis, nakit);
        // Seconds from opening to now, minus 75 minutes (4500 s), floored at 0. Opening at 10:30
        // with now at 14:00 gives 12600 − 4500 = 8100, which is over 3600, so 7 orders. A value of
        // 1200 gives 3 orders, and 900 or less gives none.
        var sureSn = Math.Max(0, (long)(c.Simdi - vAcilis).TotalSeconds - 4500);
        var bugunSiparis = sureSn > 3600 ? 7 : sureSn > 900 ? 3 : 0;

        for (var i = 0; i < bugunSiparis; i++)
        {
            // Orders sit at the midpoints of equal slices of sureSn. With 8100 s and 7 orders the
            // first is 578 s after opening and each next one about 1157 s later. All of them fall
            // at least 75 minutes before now.
            var siparisZamani = vAcilis.AddSeconds((long)(sureSn * (i + 0.5) / Math.Max(1, bugunSiparis)));
            // Today's orders never use the early, veresiye or cancellation branches, and they draw
            // only from salon, gelal, tel, ys and ty.
            Gecmis(c, siparisZamani, Demo.Sec<string>(["salon", "salon", "gelal", "tel", "ys", "ty"]), false, false, false);
        }
        // A fixed petty-cash expense of 180 is recorded only when today has orders.
        if (bugunSiparis > 0)
            app.Kaydet("gider", new Kayit { ["tarih"] = Tr.Bugun(), ["kategori"] = "mutfak_alisveris", ["tutar"] = 180, ["odeme_yontemi"] = "nakit_kasadan", ["aciklama"] = "Pazardan limon ve maydanoz" }, null, null, SessizDenetimsiz);

        // Açık masalar: S4 hazır, B1 hesap istenmiş ödenmemiş, T1 henüz siparişte.
        AcikMasa(c, "S4", 2, 52, [("lahmacun", 4, "servis_edildi"), ("ayran", 2, "servis_edildi"), ("kunefe", 1, "servis_edildi")], "hazir", 48);
        // B1 was ordered 70 and sent 66 minutes ago, so AcikMasa sets hazir_zamani to 52 minutes
        // ago (66 − 14). The table row is then switched to hesap_istendi by saving onto its id.
        AcikMasa(c, "B1", 3, 70, [("kiymali", 1, "servis_edildi"), ("kasarli", 1, "servis_edildi"), ("salata", 1, "servis_edildi"), ("kola", 3, "servis_edildi"), ("cay", 3, "servis_edildi")], "hazir", 66);
        app.Kaydet("masa", new Kayit { ["durum"] = "hesap_istendi" }, c.Masa["B1"], null, SessizDenetimsiz);
        // T1 passes empty kitchen states and no gonderim minute. It therefore has no
        // mutfaga_gonderim and no hazir_zamani, and AcKalem leaves its lines without kitchen
        // fields.
        AcikMasa(c, "T1", 4, 3, [("adana", 2, ""), ("urfa", 1, ""), ("mercimek", 2, ""), ("ayran", 4, "")], "acik", null);

        // S5 is partly paid: a quarter of its kalan, rounded down to a whole unit, by card 4
        // minutes ago. For example, kalan 1543 gives 385, and the rest stays open.
        var s5Id = AcikMasa(c, "S5", 4, 61, [("kusbasi", 2, "servis_edildi"), ("tavuk", 2, "servis_edildi"), ("salata", 2, "servis_edildi"), ("su", 4, "servis_edildi"), ("kahve", 4, "hazirlaniyor")], "mutfakta", 57);
        var s5Adisyon = app.Bul("adisyon", s5Id)!;
        app.Kaydet("odeme", new Kayit { ["adisyon_id"] = s5Id, ["tarih"] = Zaman(c.Simdi.AddMinutes(-4)), ["tutar"] = Math.Floor(s5Adisyon.Ondalik("kalan") / 4), ["yontem"] = "kredi_karti", ["alan_id"] = c.KasiyerPer, ["aciklama"] = "Hesap bölme: 1. kişi" }, null, null, SessizDenetimsiz);

        // The open deliveries use AktifMusteri indexes 0, 3 and 6, which exist because that list
        // has 15 entries. The tel order from 2 minutes ago is still onay_bekliyor, so its lines
        // and header carry no kitchen times.
        AcikPaket(c, "tel", 2, [("kiymali", 2), ("ayran", 2)], "onay_bekliyor", new Kayit { ["musteri_id"] = c.AktifMusteri[0], ["paket_odeme_sekli"] = "kapida_nakit", ["musteri_notu"] = "Kapıda kartla ödeyebilir mi diye sordu." });
        AcikPaket(c, "wa", 12, [("karisik", 1), ("lahmacun", 3), ("kola", 2)], "mutfakta", new Kayit { ["musteri_id"] = c.AktifMusteri[3], ["paket_odeme_sekli"] = "kapida_kart" });
        // Platform orders carry a random platform_siparis_no and are saved without a customer id.
        AcikPaket(c, "ys", 21, [("adana", 2), ("ayran", 2)], "hazir", new Kayit { ["platform_siparis_no"] = "YS" + Demo.Sayi(1000000, 9999999), ["paket_odeme_sekli"] = "platform_odendi" });
        AcikPaket(c, "gt", 18, [("tavuk", 1), ("kasarli", 1), ("su", 1)], "hazir", new Kayit { ["platform_siparis_no"] = "GE" + Demo.Sayi(1000000, 9999999), ["paket_odeme_sekli"] = "platform_odendi" });
        // The yolda order was placed 49 minutes ago: sent 48, ready 34 and out 29 minutes ago. The
        // kadrolu courier is set through ek.
        AcikPaket(c, "tel", 49, [("kusbasili", 1), ("findik", 2), ("kola", 1)], "yolda", new Kayit { ["musteri_id"] = c.AktifMusteri[6], ["kurye_id"] = c.KuryeMurat, ["paket_odeme_sekli"] = "kapida_nakit" });
        AcikPaket(c, "gelal", 8, [("lahmacun", 4), ("ayran", 2)], "mutfakta", new Kayit { ["musteri_notu"] = "Müşteri 20 dakikaya gelecek." });

        // -------------------------------------------------- esnaf kurye hakedişi
        var hakedisPaket = app.Db.Satirlar("SELECT id, kurye_ucreti FROM adisyon WHERE kurye_id = ? AND durum = 'kapandi' AND kurye_ucreti > 0 AND teslim_zamani < ?",
            c.KuryeSerkan, Zaman(Gun(-7, "00:00")));
        // Closed orders of the esnaf courier with a non-zero kurye_ucreti, delivered before
        // midnight seven days ago. When any exist, their fees are summed, rounded to 2 decimals
        // and recorded as one banka kurye_hakedis expense dated day -6.
        if (hakedisPaket.Count > 0)
        {
            var toplam = Mp.Yuvarla(hakedisPaket.Sum(r => r.Ondalik("kurye_ucreti")), 2);
            var giderId = app.Kaydet("gider", new Kayit
            {
                ["tarih"] = Tarih(Gun(-6)),
                ["kategori"] = "kurye_hakedis",
                ["tutar"] = toplam,
                ["odeme_yontemi"] = "banka",
                ["personel_id"] = c.KuryeSerkan,
                ["aciklama"] = "Serkan Tunç hakedişi: " + hakedisPaket.Count + " paket",
            }, null, null, SessizDenetimsiz);
            // Each counted order is marked with the new expense id directly through
            // app.Db.Guncelle, one row at a time.
            foreach (var r in hakedisPaket)
                app.Db.Guncelle("adisyon", new Kayit { ["hakedis_gider_id"] = giderId }, r.Id);
        }

        // Fixed expenses keyed by day offset. Tekrar sets tekrarlayan: 1 for rent and utility
        // bills, 0 for the rest. Two personel_maas rows fall on days -30 and -18.
        var giderKat = new (int Fark, string Kat, decimal Tutar, string Odeme, string Aciklama, int Tekrar)[]
        {
            (-25, "kira", 45000, "banka", "Ekim ayı dükkân kirası", 1),
            (-12, "elektrik", 6850, "banka", "Uludağ Elektrik faturası", 1),
            (-11, "dogalgaz", 4320, "banka", "Doğalgaz faturası (fırın + ocak)", 1),
            (-9, "su", 1180, "banka", "BUSKİ su faturası", 1),
            (-18, "personel_maas", 112000, "banka", "Eylül maaşları (5 kadrolu)", 0),
            (-18, "vergi_sgk", 38500, "banka", "SGK primleri ve muhtasar", 0),
            (-7, "reklam", 2500, "kredi_karti", "Instagram reklamı: WhatsApp sipariş kampanyası", 0),
            (-20, "bakim_onarim", 1800, "banka", "Pide fırını bakım ve taş değişimi", 0),
            (-30, "personel_maas", 98000, "banka", "Ağustos maaşları", 0),
        };
        foreach (var r in giderKat)
            app.Kaydet("gider", new Kayit
            {
                ["tarih"] = Tarih(Gun(r.Fark)),
                ["kategori"] = r.Kat,
                ["tutar"] = r.Tutar,
                ["odeme_yontemi"] = r.Odeme,
                ["aciklama"] = r.Aciklama,
                ["tekrarlayan"] = r.Tekrar,
            }, null, null, SessizDenetimsiz);

        // -------------------------------------------------- fire ve sayım
        app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = hm["H009"], ["tarih"] = Zaman(Gun(-5, "22:30")), ["tur"] = "fire", ["miktar"] = 2.5m, ["aciklama"] = "Çürüyen domates" }, null, null, SessizDenetimsiz);
        // Waste movements for tomatoes at day -5 and parsley at day -3, both written with positive
        // amounts.
        app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = hm["H012"], ["tarih"] = Zaman(Gun(-3, "22:30")), ["tur"] = "fire", ["miktar"] = 6, ["aciklama"] = "Solan maydanoz" }, null, null, SessizDenetimsiz);
        // The weekly count differences on day -2 are signed: meat and ayran are short, kaşar is
        // over. Each counted material also gets son_sayim_tarihi set directly through Db.Guncelle.
        foreach (var (kod, miktar) in new (string Kod, decimal Miktar)[] { ("H001", -0.85m), ("H006", 0.3m), ("H015", -4m) })
        {
            app.Kaydet("stok_hareket", new Kayit { ["hammadde_id"] = hm[kod], ["tarih"] = Zaman(Gun(-2, "23:30")), ["tur"] = "sayim_farki", ["miktar"] = miktar, ["aciklama"] = "Haftalık sayım" }, null, null, SessizDenetimsiz);
            app.Db.Guncelle("hammadde", new Kayit { ["son_sayim_tarihi"] = Tarih(Gun(-2)) }, hm[kod]);
        }

        // -------------------------------------------------- platform hakedişleri
        var pazartesi = Mp.HaftaninPazartesi();
        // gecenBas and gecenBit are the Monday and Sunday of last week, relative to
        // Mp.HaftaninPazartesi.
        var gecenBas = pazartesi.AddDays(-7);
        var gecenBit = pazartesi.AddDays(-1);
        // Each platform gets one settlement row for a closed period. The row is read back so its
        // beklenen_odeme decides whether a deposit is recorded. For ys, the deposit equals that
        // amount whenever it is positive.
        var ysHakedis = app.Kaydet("hakedis", new Kayit { ["kanal_id"] = c.Kanal["ys"], ["donem_bas"] = Tarih(gecenBas), ["donem_bit"] = Tarih(gecenBit) }, null, null, Sessiz);
        var ysFis = app.Bul("hakedis", ysHakedis)!;
        if (ysFis.Ondalik("beklenen_odeme") > 0)
            app.Kaydet("hakedis", new Kayit { ["yatan_tutar"] = ysFis.Ondalik("beklenen_odeme"), ["yatis_tarihi"] = Tarih(Gun(-1)) }, ysHakedis, null, Sessiz);
        // The ty period is the week before, recorded as paid 85 less than expected and dated three
        // days ago. This happens only when more than 100 is expected, so the deposit stays
        // positive.
        var tyHakedis = app.Kaydet("hakedis", new Kayit { ["kanal_id"] = c.Kanal["ty"], ["donem_bas"] = Tarih(gecenBas.AddDays(-7)), ["donem_bit"] = Tarih(gecenBit.AddDays(-7)) }, null, null, Sessiz);
        var tyFis = app.Bul("hakedis", tyHakedis)!;
        if (tyFis.Ondalik("beklenen_odeme") > 100)
            app.Kaydet("hakedis", new Kayit
            {
                ["yatan_tutar"] = Mp.Yuvarla(tyFis.Ondalik("beklenen_odeme") - 85, 2),
                ["yatis_tarihi"] = Tarih(Gun(-3)),
                ["aciklama"] = "Platform 85 TL \"kampanya katılım payı\" kesmiş; itiraz edilecek.",
            }, tyHakedis, null, Sessiz);
        // gt gets the 15 days from -22 to -8 as its period, with no deposit, matching its
        // on_bes_gunluk billing.
        app.Kaydet("hakedis", new Kayit { ["kanal_id"] = c.Kanal["gt"], ["donem_bas"] = Tarih(Gun(-22)), ["donem_bit"] = Tarih(Gun(-8)) }, null, null, Sessiz);
        // ayBasi is the first day of the current month: on the 17th, AddDays(1 − 17) goes back 16
        // days. The mg period is the whole previous calendar month, ending the day before ayBasi,
        // with no deposit.
        var ayBasi = bugun.AddDays(1 - bugun.Day);
        app.Kaydet("hakedis", new Kayit { ["kanal_id"] = c.Kanal["mg"], ["donem_bas"] = Tarih(ayBasi.AddMonths(-1)), ["donem_bit"] = Tarih(ayBasi.AddDays(-1)) }, null, null, Sessiz);

        // -------------------------------------------------- fiyat değişimi
        app.Db.Sorgu("UPDATE urun SET fiyat_degisim_tarihi = ?", Zaman(Gun(-35, "09:00")));
        // The bulk UPDATE dates every product's price change to day -35, before the price-list
        // print setting at day -30. lahmacun and cay then get new prices through Kaydet after
        // both.
        app.AyarYaz("mpk_fiyat_listesi_baski", Zaman(Gun(-30, "10:00")));
        app.Kaydet("urun", new Kayit { ["satis_fiyati"] = 120, ["paket_fiyati"] = 125 }, c.Urun["lahmacun"], null, Sessiz);
        app.Kaydet("urun", new Kayit { ["satis_fiyati"] = 25, ["paket_fiyati"] = 25 }, c.Urun["cay"], null, Sessiz);

        // The engine cache is cleared last, after rows were changed with Db.Sorgu and Db.Guncelle
        // rather than Kaydet.
        app.Motor.OnbellekTemizle();
    }

    /// <summary>Menüdeki ürünler, fiyatları ve reçeteleri.</summary>
    private static IEnumerable<(string Key, string Ad, string Kategori, decimal SatisFiyati, decimal PaketFiyati,
        int HazirlamaDk, string Alerjenler, decimal Hedef, int Hizli,
        (string Kod, decimal Miktar, decimal Fire)[] Recete, string? Aciklama)> Menu()
    {
        // Menu entries come in a fixed order. Key must match MenuAgirlik, Icecek and the option
        // rows, and Kategori must match the kategori keys. Recipe rows are material code, quantity
        // per unit and fire_orani: kiymali uses 0.18 of H005 and 0.12 of H001, with 10 on onion.
        // Hedef is 30 for food and 35 for cold drinks. Hizli is 1 only for cay, kahve, ayran and
        // su.
        yield return ("kiymali", "Kıymalı pide", "pide", 280m, 295m, 12, "gluten,sut",
            30m, 0, [("H005", .18m, 0), ("H001", .12m, 0), ("H011", .03m, 10), ("H009", .04m, 5), ("H010", .02m, 5), ("H007", .01m, 0)], "Odun fırınında, el açması hamur ve dana kıyma");
        yield return ("kasarli", "Kaşarlı pide", "pide", 260m, 275m, 10, "gluten,sut",
            30m, 0, [("H005", .18m, 0), ("H006", .10m, 0), ("H007", .01m, 0)], "Bol kaşarlı, tereyağlı");
        yield return ("kusbasili", "Kuşbaşılı pide", "pide", 360m, 380m, 14, "gluten,sut",
            30m, 0, [("H005", .18m, 0), ("H002", .13m, 5), ("H009", .04m, 5), ("H010", .02m, 5), ("H007", .01m, 0)], "Dana kuşbaşı, domates ve biber");
        yield return ("karisik", "Karışık pide", "pide", 340m, 360m, 14, "gluten,sut,yumurta",
            30m, 0, [("H005", .18m, 0), ("H001", .07m, 0), ("H002", .05m, 5), ("H006", .06m, 0), ("H008", 1, 0)], "Kıyma, kuşbaşı, kaşar ve yumurta");
        yield return ("yumurtali", "Yumurtalı kaşarlı pide", "pide", 290m, 305m, 10, "gluten,sut,yumurta",
            30m, 0, [("H005", .18m, 0), ("H006", .09m, 0), ("H008", 2, 0), ("H007", .01m, 0)], null);
        yield return ("lahmacun", "Lahmacun", "lahmacun", 110m, 115m, 8, "gluten",
            30m, 0, [("H005", .07m, 0), ("H001", .045m, 0), ("H011", .02m, 10), ("H009", .03m, 5), ("H010", .01m, 5), ("H012", .1m, 10)], "İnce hamur, bol maydanoz ve limonla");
        yield return ("findik", "Fındık lahmacun (3 adet)", "lahmacun", 160m, 170m, 8, "gluten",
            30m, 0, [("H005", .09m, 0), ("H001", .06m, 0), ("H011", .02m, 10), ("H009", .03m, 5)], null);
        yield return ("adana", "Adana kebap", "kebap", 420m, 440m, 15, "gluten,sut",
            30m, 0, [("H003", .18m, 5), ("H024", 1, 0), ("H009", .05m, 5), ("H010", .03m, 5), ("H011", .03m, 10), ("H014", .08m, 0), ("H007", .01m, 0)], "Zırh kıyması kuzu eti, közlenmiş domates-biber, pilav ve lavaş");
        yield return ("urfa", "Urfa kebap", "kebap", 420m, 440m, 15, "gluten,sut",
            30m, 0, [("H003", .175m, 5), ("H024", 1, 0), ("H009", .05m, 5), ("H010", .03m, 5), ("H011", .03m, 10), ("H014", .08m, 0), ("H007", .01m, 0)], "Acısız kuzu kıyma");
        yield return ("tavuk", "Tavuk şiş", "kebap", 320m, 335m, 15, "gluten,sut",
            30m, 0, [("H004", .20m, 8), ("H024", 1, 0), ("H014", .08m, 0), ("H009", .05m, 5), ("H010", .03m, 5), ("H007", .01m, 0)], "Yoğurtlu marine tavuk göğüs");
        yield return ("kusbasi", "Kuşbaşı şiş", "kebap", 450m, 470m, 16, "gluten",
            30m, 0, [("H002", .20m, 8), ("H024", 1, 0), ("H014", .08m, 0), ("H009", .05m, 5), ("H010", .03m, 5)], null);
        yield return ("mercimek", "Mercimek çorbası", "corba", 120m, 125m, 4, "gluten,sut",
            30m, 0, [("H013", .06m, 0), ("H011", .02m, 10), ("H007", .01m, 0), ("H005", .01m, 0)], "Tereyağlı, limon ve kıtır ekmekle");
        yield return ("salata", "Çoban salata", "salata", 110m, 115m, 5, "",
            30m, 0, [("H009", .15m, 5), ("H010", .04m, 5), ("H011", .04m, 10), ("H012", .2m, 10), ("H026", .015m, 0)], null);
        yield return ("kunefe", "Künefe", "tatli", 220m, 230m, 12, "gluten,sut,sert_kabuklu",
            30m, 0, [("H021", .08m, 0), ("H022", .07m, 0), ("H007", .03m, 0), ("H019", .05m, 0), ("H023", .008m, 0)], "Hatay usulü, antep fıstıklı");
        yield return ("sutlac", "Fırın sütlaç", "tatli", 130m, 135m, 2, "sut",
            30m, 0, [("H025", .20m, 0), ("H014", .025m, 0), ("H019", .03m, 0)], null);
        yield return ("cay", "Çay", "sicak", 20m, 20m, 1, "",
            30m, 1, [("H018", .004m, 0), ("H019", .008m, 0)], "İnce belli bardakta");
        yield return ("kahve", "Türk kahvesi", "sicak", 75m, 75m, 4, "",
            30m, 1, [("H020", .008m, 0)], "Lokumla");
        yield return ("ayran", "Ayran", "soguk", 40m, 40m, 1, "sut",
            35m, 1, [("H015", 1, 0)], null);
        yield return ("kola", "Kola (330 ml)", "soguk", 70m, 70m, 1, "",
            35m, 0, [("H016", 1, 0)], null);
        yield return ("su", "Su (500 ml)", "soguk", 20m, 20m, 1, "",
            35m, 1, [("H017", 1, 0)], null);
    }

    /// <summary>Ağırlığa göre rastgele bir anahtar seçer.</summary>
    private static string Agirlikli(OrderedDictionary<string, int> a)
    {
        // Draws r with Demo.Sayi(1, toplam) and subtracts each weight in insertion order until r
        // reaches zero or below. With Icecek (total 20) and r = 17: ayran leaves 11, kola 7, su 4
        // and cay -1, so cay is returned. The final return runs only when r is above the total,
        // and then gives the first key.
        var toplam = a.Values.Sum();
        var r = Demo.Sayi(1, toplam);
        foreach (var (key, s) in a)
        {
            r -= s;
            if (r <= 0) return key;
        }
        return a.Keys.First();
    }

    /// <summary>
    /// Builds the priced lines for one random order on a channel. The food count is kisi +
    /// Demo.Sayi(-1, 1) clamped to 1..6; for example, kisi 1 with -1 gives 0 and is raised to 1.
    /// The drink count is kisi minus Demo.Sayi(0, 1), at least 1. A repeated pick raises the
    /// quantity instead of adding a line, so each product appears at most once.
    /// </summary>
    private static List<Kayit> KalemUret(Baglam c, string kanalKey, long kisi)
    {
        var a = c.App;
        // The channel row from Mp.Kanal is passed to Mp.KalemHazirla for every line of this order.
        var kanal = Mp.Kanal(a, c.Kanal[kanalKey]);
        // Every channel except salon and gelal counts as a package channel here.
        var paket = kanalKey is not ("salon" or "gelal");

        var menu = new OrderedDictionary<string, int>(StringComparer.Ordinal);
        var say = Math.Max(1, Math.Min(6, kisi + Demo.Sayi(-1, 1)));
        for (var i = 0; i < say; i++)
        {
            var k = Agirlikli(MenuAgirlik);
            menu[k] = (menu.TryGetValue(k, out var w) ? w : 0) + 1;
        }

        // Paket kanallarında çay ve kahve satılmaz.
        var icecek = paket
            ? new OrderedDictionary<string, int>(Icecek.Where(kv => kv.Key is not ("cay" or "kahve")),
                StringComparer.Ordinal)
            : Icecek;
        var icecekSay = Math.Max(1, kisi - Demo.Sayi(0, 1));
        for (var i = 0; i < icecekSay; i++)
        {
            var k = Agirlikli(icecek);
            menu[k] = (menu.TryGetValue(k, out var w) ? w : 0) + 1;
        }

        var kalemler = new List<Kayit>();
        foreach (var (key, adet) in menu)
        {
            // Option ids are looked up by name in the secenek table. kahve always gets Sade, Orta
            // or Şekerli, with Orta listed twice. Three pide kinds may get Ekstra kaşar, and adana
            // may get Bir buçuk porsiyon. Ids equal to 0 are dropped before the call.
            var secenek = new List<long>();
            if (key is ("kiymali" or "kasarli" or "karisik") && Demo.Olasilik(20))
                secenek.Add(a.Db.DegerTam("SELECT id FROM secenek WHERE ad = 'Ekstra kaşar'"));
            if (key == "kahve") secenek.Add(a.Db.DegerTam("SELECT id FROM secenek WHERE ad = ?",
                Demo.Sec<string>(["Sade", "Orta", "Orta", "Şekerli"])));
            if (key == "adana" && Demo.Olasilik(15))
                secenek.Add(a.Db.DegerTam("SELECT id FROM secenek WHERE ad = 'Bir buçuk porsiyon'"));

            // An occasional free-text kitchen note is passed; otherwise the note is the empty
            // string.
            var kalem = Mp.KalemHazirla(a, kanal, c.Urun[key], adet,
                secenek.Where(x => x != 0).ToList(),
                Demo.Olasilik(6) ? Demo.Sec<string>(["Az pişmiş", "Acısız olsun", "Soğan ayrı",
                    "Çatal bıçak koymayın"]) : string.Empty);
            kalemler.Add(kalem);
        }
        return kalemler;
    }

    /// <summary>
    /// Marks every line of a historical order as served, sent 60 seconds after t and ready at
    /// hazir. These are the same times Gecmis puts on the order header.
    /// </summary>
    private static void MutfakIsle(List<Kayit> kalemler, DateTime t, DateTime hazir)
    {
        foreach (var k in kalemler)
        {
            k["mutfak_durumu"] = "servis_edildi";
            k["gonderim_zamani"] = Zaman(t.AddSeconds(60));
            k["hazir_zamani"] = Zaman(hazir);
        }
    }

    /// <summary>
    /// Pays the order's remaining balance in one payment row. The balance is reread from the saved
    /// adisyon and rounded to 2 decimals, and a missing order counts as 0. Nothing is saved when it
    /// is 0 or less, so callers can pay part first and let this settle the rest.
    /// </summary>
    private static void OdemeYap(Baglam c, long aid, string yontem, DateTime t, decimal bahsis = 0,
        long? musteriId = null, string? marka = null)
    {
        var a = c.App;
        // Yalnızca kalan tutar ödenir.
        var kalan = Mp.Yuvarla(a.Bul("adisyon", aid)?.Ondalik("kalan") ?? 0, 2);
        if (kalan <= 0) return;
        // The payment row is saved inside the Saat.Sabitle(t) scope, and its tarih is t as well.
        using (Saat.Sabitle(t))
        {
            a.Kaydet("odeme", new Kayit
            {
                ["adisyon_id"] = aid,
                ["tarih"] = Zaman(t),
                ["tutar"] = kalan,
                ["yontem"] = yontem,
                ["bahsis"] = bahsis,
                ["musteri_id"] = musteriId,
                ["yemek_karti_markasi"] = marka,
                ["alan_id"] = c.KasiyerPer,
            }, null, null, SessizDenetimsiz);
        }
    }

    /// <summary>
    /// Creates one historical order at time t on the given channel and, unless iptal is set, pays
    /// it. kisi comes from Demo.Sayi(1, 5) for salon and Demo.Sayi(1, 3) otherwise. Ready time is
    /// Demo.Sayi(9, 22) minutes after t. The header and lines are saved together inside
    /// Saat.Sabitle(t).
    /// </summary>
    private static void Gecmis(Baglam c, DateTime t, string kanalKey, bool erken, bool veresiye, bool iptal)
    {
        var a = c.App;
        var kisi = kanalKey == "salon" ? Demo.Sayi(1, 5) : Demo.Sayi(1, 3);
        var kalemler = KalemUret(c, kanalKey, kisi);
        var hazir = t.AddSeconds(Demo.Sayi(9, 22) * 60);
        MutfakIsle(kalemler, t, hazir);

        // With more than one line, an order may get its last line marked ikram, approved by the
        // kasiyer or the yonetici. If that draw fails, its first line may be cancelled with a
        // random reason instead; an order never gets both.
        if (Demo.Olasilik(6) && kalemler.Count > 1)
        {
            var ikramKalem = kalemler[^1];
            ikramKalem["ikram"] = 1;
            ikramKalem["onaylayan_id"] = Demo.Olasilik(70) ? c.KasiyerPer : c.YoneticiPer;
        }
        else if (Demo.Olasilik(4) && kalemler.Count > 1)
        {
            kalemler[0]["iptal"] = 1;
            kalemler[0]["iptal_nedeni"] = Demo.Sec<string>(["musteri_vazgecti", "lezzet_sikayeti", "gecikme", "yanlis_giris"]);
            kalemler[0]["onaylayan_id"] = c.KasiyerPer;
        }

        var adisyon = new Kayit
        {
            ["kanal_id"] = c.Kanal[kanalKey],
            ["siparis_zamani"] = Zaman(t),
            ["mutfaga_gonderim"] = Zaman(t.AddSeconds(60)),
            ["hazir_zamani"] = Zaman(hazir),
        };

        long? musteriId = null;
        DateTime? teslim = null;
        // Salon orders get a random table from MasaSec, a random garson and durum hazir. A few
        // also get indirim_orani 10.
        if (kanalKey == "salon")
        {
            adisyon["masa_id"] = c.Masa[Demo.Sec<string>(MasaSec)];
            adisyon["kisi_sayisi"] = kisi;
            adisyon["garson_id"] = Demo.Sec<long>(c.Garsonlar);
            adisyon["durum"] = "hazir";
            if (Demo.Olasilik(5)) adisyon["indirim_orani"] = 10;
        }
        else if (kanalKey == "gelal")
        {
            adisyon["durum"] = "hazir";
            // A gelal order becomes veresiye only when the caller asked for it and an esnaf
            // exists. That customer id is also passed to OdemeYap, which then pays by veresiye.
            if (veresiye && c.Esnaf.Count > 0)
            {
                musteriId = Demo.Sec<long>(c.Esnaf);
                adisyon["musteri_id"] = musteriId;
            }
        }
        else
        {
            // Every other channel is a delivered order. teslim is Demo.Sayi(22, 58) minutes after
            // t, and payment happens at that moment.
            teslim = t.AddSeconds(Demo.Sayi(22, 58) * 60);
            adisyon["durum"] = "teslim_edildi";
            adisyon["teslim_zamani"] = Zaman(teslim.Value);
            if (kanalKey is "tel" or "wa")
            {
                // On early days the pool is active customers plus lost customers, with each lost
                // id listed twice, so a lost customer has two entries to each active customer's
                // one.
                var musteri = Demo.Sec<long>(erken
                    ? c.AktifMusteri.Concat(c.Kayip).Concat(c.Kayip).ToList() : c.AktifMusteri);
                musteriId = musteri;
                adisyon["musteri_id"] = musteri;
                // The zone comes from MusteriBolge, and a missing entry or 0 is stored as null.
                adisyon["bolge_id"] = c.MusteriBolge.TryGetValue(musteri, out var b) && b != 0 ? b : null;
                adisyon["kurye_id"] = Demo.Olasilik(60) ? c.KuryeMurat : c.KuryeSerkan;
                // yola_cikis is Demo.Sayi(1, 6) minutes after hazir, and the courier is either the
                // kadrolu one or the esnaf one.
                adisyon["yola_cikis"] = Zaman(hazir.AddSeconds(Demo.Sayi(1, 6) * 60));
                adisyon["paket_odeme_sekli"] = Demo.Olasilik(55) ? "kapida_nakit" : "kapida_kart";
            }
            else
            {
                // Platform order numbers start with the channel key upper-cased; for example, ys
                // gives YS followed by Demo.Sayi(1000000, 9999999).
                adisyon["platform_siparis_no"] = kanalKey[..2].ToUpperInvariant() + Demo.Sayi(1000000, 9999999).ToString(Inv);
                adisyon["paket_odeme_sekli"] = Demo.Olasilik(85) ? "platform_odendi" : "kapida_nakit";
                // gt orders get no courier and no yola_cikis.
                if (kanalKey != "gt")
                {
                    adisyon["kurye_id"] = Demo.Olasilik(60) ? c.KuryeMurat : c.KuryeSerkan;
                    adisyon["yola_cikis"] = Zaman(hazir.AddSeconds(Demo.Sayi(1, 5) * 60));
                }
            }
        }

        // Cancelled orders are saved with durum iptal and a kapanis_zamani 15 minutes after t. The
        // method returns before any payment.
        if (iptal)
        {
            adisyon["durum"] = "iptal";
            adisyon["iptal_nedeni"] = Demo.Sec<string>(["Müşteri telefonla iptal etti", "Adres bulunamadı", "Platform iptali"]);
            adisyon["kapanis_zamani"] = Zaman(t.AddMinutes(15));
            using (Saat.Sabitle(t)) a.Kaydet("adisyon", adisyon, null, kalemler, SessizDenetimsiz);
            return;
        }

        long aid;
        using (Saat.Sabitle(t)) aid = a.Kaydet("adisyon", adisyon, null, kalemler, SessizDenetimsiz);

        // salon pays Demo.Sayi(20, 70) minutes after ready, with OdemeYap adding 60 seconds. gelal
        // pays Demo.Sayi(1, 10) minutes after ready. Deliveries pay at teslim, which is set for
        // every channel that reaches this branch.
        var odemeZamani = kanalKey == "salon" ? hazir.AddSeconds(Demo.Sayi(20, 70) * 60)
            : kanalKey == "gelal" ? hazir.AddSeconds(Demo.Sayi(1, 10) * 60) : teslim!.Value;
        if (kanalKey == "salon")
        {
            var yontem = Demo.Sec<string>(["nakit", "nakit", "kredi_karti", "kredi_karti", "kredi_karti", "yemek_karti"]);
            var adis = a.Bul("adisyon", aid)!;
            // Some salon bills with kalan above 300 are split: half of kalan rounded down is paid
            // in cash first, and OdemeYap settles the rest by credit card. For example, 845.50
            // gives a first payment of 422.
            var yarim = Demo.Olasilik(15) && adis.Ondalik("kalan") > 300;
            if (yarim)
            {
                var ilk = Math.Floor(adis.Ondalik("kalan") / 2);
                using (Saat.Sabitle(odemeZamani))
                    a.Kaydet("odeme", new Kayit { ["adisyon_id"] = aid, ["tarih"] = Zaman(odemeZamani), ["tutar"] = ilk, ["yontem"] = "nakit", ["alan_id"] = c.KasiyerPer }, null, null, SessizDenetimsiz);
                yontem = "kredi_karti";
            }
            // Tip is an occasional 10, 20 or 50. A meal-card brand is chosen only when yontem is
            // yemek_karti. A split bill has already switched yontem to kredi_karti, so it never
            // gets a brand.
            var bahsis = Demo.Olasilik(25) ? Demo.Sec<decimal>([10m, 20, 20, 50]) : 0;
            var marka = yontem == "yemek_karti"
                ? Demo.Sec<string>(["multinet", "sodexo_pluxee", "ticket", "setcard"]) : null;
            OdemeYap(c, aid, yontem, odemeZamani.AddSeconds(60), bahsis, marka: marka);
        }
        else if (kanalKey == "gelal")
        {
            OdemeYap(c, aid, musteriId != null ? "veresiye" : Demo.Sec<string>(["nakit", "kredi_karti"]),
                odemeZamani, 0, musteriId);
        }
        else if (kanalKey is "tel" or "wa")
        {
            // Own delivery orders pay nakit or kredi_karti according to the paket_odeme_sekli
            // drawn above.
            OdemeYap(c, aid, adisyon.Metin("paket_odeme_sekli") == "kapida_nakit" ? "nakit" : "kredi_karti", odemeZamani);
        }
        else
        {
            // Platform orders pay platform unless they were marked kapida_nakit.
            OdemeYap(c, aid, adisyon.Metin("paket_odeme_sekli") == "kapida_nakit" ? "nakit" : "platform", odemeZamani);
        }
    }

    /// <summary>
    /// Prices salon lines without options or notes and sets each line's kitchen state. A null
    /// Mutfak takes durum. An empty string leaves the line without kitchen fields, as with the S2
    /// table's kunefe line. hazir and servis_edildi lines also get a ready time 600 seconds after
    /// gonderim.
    /// </summary>
    private static List<Kayit> AcKalem(Baglam c, (string Key, int Adet, string? Mutfak)[] liste, DateTime gonderim,
        string durum = "gonderildi")
    {
        var a = c.App;
        var kanal = Mp.Kanal(a, c.Kanal["salon"]);
        var kalemler = new List<Kayit>();
        foreach (var (key, adet, mutfak) in liste)
        {
            var k = Mp.KalemHazirla(a, kanal, c.Urun[key], adet, [], "");
            var m = mutfak ?? durum;
            if (m.Length > 0)
            {
                k["mutfak_durumu"] = m;
                k["gonderim_zamani"] = Zaman(gonderim);
                if (m is "hazir" or "servis_edildi") k["hazir_zamani"] = Zaman(gonderim.AddSeconds(600));
            }
            kalemler.Add(k);
        }
        return kalemler;
    }

    /// <summary>
    /// Opens a salon order placed dk minutes before c.Simdi and returns its id. gonderimDk sets
    /// mutfaga_gonderim and the lines' send time; when it is null, mutfaga_gonderim is null and
    /// AcKalem gets Simdi. Only durum hazir gets hazir_zamani, at gonderimDk − 14 minutes ago but
    /// at least 1: S4 with 48 gives 34 minutes ago.
    /// </summary>
    private static long AcikMasa(Baglam c, string masaAdi, int kisi, int dk, (string Key, int Adet, string? Mutfak)[] liste,
        string durum, int? gonderimDk)
    {
        var d = c.Simdi;
        var adisyon = new Kayit
        {
            ["kanal_id"] = c.Kanal["salon"],
            ["masa_id"] = c.Masa[masaAdi],
            ["kisi_sayisi"] = kisi,
            ["garson_id"] = Demo.Sec<long>(c.Garsonlar),
            ["durum"] = durum,
            ["siparis_zamani"] = Zaman(d.AddMinutes(-dk)),
            ["mutfaga_gonderim"] = gonderimDk != null ? Zaman(d.AddMinutes(-gonderimDk.Value)) : null,
            ["hazir_zamani"] = durum == "hazir" ? Zaman(d.AddMinutes(-Math.Max(1, gonderimDk.GetValueOrDefault() - 14))) : null,
        };
        return c.App.Kaydet("adisyon", adisyon, null, AcKalem(c, liste, d.AddMinutes(-(gonderimDk ?? 0))), SessizDenetimsiz);
    }

    /// <summary>
    /// Opens a delivery-type order placed dk minutes ago. Unless durum is onay_bekliyor, lines and
    /// header are sent dk − 1 minutes ago. mutfakta lines become gonderildi, and any other durum
    /// gives hazir lines ready max(1, dk − 15) minutes ago. For example, dk 21 means sent 20 and
    /// ready 6 minutes ago.
    /// </summary>
    private static long AcikPaket(Baglam c, string kanalKey, int dk, (string Key, int Adet)[] liste,
        string durum, Kayit ek)
    {
        var a = c.App;
        var d = c.Simdi;
        var kanal = Mp.Kanal(a, c.Kanal[kanalKey]);
        var kalemler = new List<Kayit>();
        foreach (var (key, adet) in liste)
        {
            var k = Mp.KalemHazirla(a, kanal, c.Urun[key], adet, [], "");
            if (durum != "onay_bekliyor")
            {
                k["mutfak_durumu"] = durum == "mutfakta" ? "gonderildi" : "hazir";
                k["gonderim_zamani"] = Zaman(d.AddMinutes(-(dk - 1)));
                if (k.Metin("mutfak_durumu") == "hazir") k["hazir_zamani"] = Zaman(d.AddMinutes(-Math.Max(1, dk - 15)));
            }
            kalemler.Add(k);
        }

        var adisyon = new Kayit
        {
            ["kanal_id"] = c.Kanal[kanalKey],
            ["durum"] = durum,
            ["siparis_zamani"] = Zaman(d.AddMinutes(-dk)),
        };
        // ek is copied only for keys the header does not already have, so it cannot override
        // kanal_id, durum or siparis_zamani. Fields set after this line, such as mutfaga_gonderim,
        // still overwrite values from ek.
        foreach (var kv in ek) if (!adisyon.ContainsKey(kv.Key)) adisyon[kv.Key] = kv.Value;
        if (durum != "onay_bekliyor") adisyon["mutfaga_gonderim"] = Zaman(d.AddMinutes(-(dk - 1)));
        if (durum is "hazir" or "yolda") adisyon["hazir_zamani"] = Zaman(d.AddMinutes(-Math.Max(1, dk - 15)));
        // Only yolda gets yola_cikis, at max(1, dk − 20) minutes ago. Its lines were marked hazir
        // above, since yolda is not mutfakta.
        if (durum == "yolda") adisyon["yola_cikis"] = Zaman(d.AddMinutes(-Math.Max(1, dk - 20)));
        return a.Kaydet("adisyon", adisyon, null, kalemler, SessizDenetimsiz);
    }
}
