/*
 * Holds the restaurant module's business rules as static helpers: code-to-label tables, order
 * (adisyon) checks, kitchen dispatch, payments and cash shifts, platform settlements, recipe
 * costing, stock movements and staff PINs. Methods named …Once take the incoming record and the
 * stored one (null on insert), fill or check fields, and return the record to store; they reject a
 * change by throwing Hata. Methods named …Sonra and the …Yenile helpers run on saved data and
 * recompute dependent values such as table status, customer counts, shift totals, stock and recipe
 * costs. The screen handlers PosIslem, PaketIslem and MutfakIslem parse an "islem:arg:arg2"
 * command and make their changes through app.Kaydet, app.Sil and direct SQL. State shared across
 * calls lives in per-thread flags: PinIle raises manager approval for one action, and the "sessiz"
 * flag suppresses notices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CY.Belge;
using CY.Veri;

namespace MasaPaket;

/// <summary>Sektör modülünün özel mantığı: adisyon, mutfak, kasa/vardiya, hakediş, maliyet ve fiyat önerisi, stok, PIN.</summary>
public static class Mp
{
    /// <summary>
    /// Kitchen station codes with their labels. UrunIstasyon falls back to "mutfak" for any code
    /// missing here. MutfakIslem filters by station only when the code is a key here. Items on the
    /// "yok" station skip the kitchen and are marked served at once by MutfagaGonder.
    /// </summary>
    public static readonly OrderedDictionary<string, string> Istasyonlar = Sozluk((
        "mutfak", "Mutfak"), ("izgara", "Izgara"), ("firin", "Fırın"), ("bar", "Bar / içecek"), ("tatli", "Tatlı"), ("yok", "Mutfağa gitmez"));

    /// <summary>Açık adisyon durumları.</summary>
    public static readonly string[] Acik = ["acik", "onay_bekliyor", "mutfakta", "hazir", "yolda", "teslim_edildi"];
    /// <summary>
    /// Labels for every order status. This includes the two closed statuses, kapandi and iptal,
    /// which are left out of Acik and AcikSql.
    /// </summary>
    public static readonly OrderedDictionary<string, string> Durumlar = Sozluk(("acik", "Açık"), ("onay_bekliyor", "Gönderilmedi"), ("mutfakta", "Mutfakta"), ("hazir", "Hazır"), ("yolda", "Yolda"), ("teslim_edildi", "Teslim edildi"), ("kapandi", "Kapandı"), ("iptal", "İptal"));
    /// <summary>
    /// Colour key for each order status. The values are keys of Renkler.
    /// </summary>
    public static readonly OrderedDictionary<string, string> DurumRenk = Sozluk(("acik", "mavi"), ("onay_bekliyor", "sari"), ("mutfakta", "turuncu"), ("hazir", "turkuaz"), ("yolda", "mor"), ("teslim_edildi", "yesil"), ("kapandi", "gri"), ("iptal", "kirmizi"));
    /// <summary>
    /// Payment methods. PosIslem and PaketTeslim refuse veresiye_tahsilat for an order payment.
    /// OdemeOnce strips the order link from that method, because it is a collection against a
    /// customer's credit balance. VardiyaToplamlar groups any method not named explicitly under
    /// diger_tahsilat.
    /// </summary>
    public static readonly OrderedDictionary<string, string> Yontemler = Sozluk(("nakit", "Nakit"), ("kredi_karti", "Kredi / banka kartı"), ("yemek_karti", "Yemek kartı"), ("havale_eft", "Havale / EFT"), ("online", "Online ödeme"), ("platform", "Platform ödemesi"), ("veresiye", "Veresiye (hesaba yaz)"), ("veresiye_tahsilat", "Veresiye tahsilatı (nakit)"));
    /// <summary>
    /// Meal-card brand codes for yemek_karti_markasi. OdemeOnce clears that field whenever the
    /// payment method is not yemek_karti.
    /// </summary>
    public static readonly OrderedDictionary<string, string> YemekKartlari = Sozluk(("multinet", "Multinet"), ("sodexo_pluxee", "Pluxee (Sodexo)"), ("ticket", "Ticket"), ("setcard", "Setcard"), ("metropol", "Metropol"), ("diger", "Diğer"));
    /// <summary>
    /// Allergen codes with full labels. AlerjenKisa uses the same keys for the short badges.
    /// </summary>
    public static readonly OrderedDictionary<string, string> Alerjenler = Sozluk(("gluten", "Gluten"), ("sut", "Süt"), ("yumurta", "Yumurta"), ("yer_fistigi", "Yer fıstığı"), ("sert_kabuklu", "Sert kabuklu meyve"), ("susam", "Susam"), ("soya", "Soya"), ("balik", "Balık"), ("kabuklu_deniz", "Kabuklu deniz ürünü"), ("hardal", "Hardal"), ("kereviz", "Kereviz"), ("sulfit", "Sülfit"));
    public static readonly OrderedDictionary<string, string> AlerjenKisa = Sozluk(("gluten", "G"), ("sut", "S"), ("yumurta", "Y"), ("yer_fistigi", "YF"), ("sert_kabuklu", "SK"), ("susam", "Su"), ("soya", "So"), ("balik", "B"), ("kabuklu_deniz", "KD"), ("hardal", "H"), ("kereviz", "K"), ("sulfit", "Sf"));
    /// <summary>Fiyat Etiketi Yönetmeliği'nce bir ad altında ÜCRET alınamayan kalemler (servis, kuver, masa ücreti).</summary>
    public static readonly string[] YasakAdlar = ["servis", "kuver", "masa ücreti", "masa ucreti", "hizmet bedeli", "couvert"];
    /// <summary>
    /// Colour keys with their labels. The colour values in DurumRenk and Siniflar refer to these
    /// keys.
    /// </summary>
    public static readonly OrderedDictionary<string, string> Renkler = Sozluk(("kirmizi", "Kırmızı"), ("turuncu", "Turuncu"), ("sari", "Sarı"), ("yesil", "Yeşil"), ("turkuaz", "Turkuaz"), ("mavi", "Mavi"), ("mor", "Mor"), ("pembe", "Pembe"), ("gri", "Gri"));
    /// <summary>
    /// Void reasons. IkramIptal stores a submitted reason only when it is a key here and
    /// substitutes "diger" otherwise.
    /// </summary>
    public static readonly OrderedDictionary<string, string> IptalNedenleri = Sozluk(("musteri_vazgecti", "Müşteri vazgeçti"), ("yanlis_giris", "Yanlış giriş"), ("urun_bitti", "Ürün bitti"), ("lezzet_sikayeti", "Lezzet / sunum şikâyeti"), ("gecikme", "Gecikme"), ("diger", "Diğer"));
    /// <summary>
    /// Payment modes for delivery orders. PaketYontem turns them into payment methods, and PosIslem
    /// "bilgi" accepts only these keys. PlatformDonem treats kapida_nakit, kapida_kart and veresiye
    /// as collected at the door.
    /// </summary>
    public static readonly OrderedDictionary<string, string> PaketOdeme = Sozluk(("kapida_nakit", "Kapıda nakit"), ("kapida_kart", "Kapıda kart"), ("online", "Online ödendi"), ("platform_odendi", "Platformda ödendi"), ("veresiye", "Veresiye"));
    /// <summary>
    /// Menu-engineering classes assigned by UrunSatis. yildiz is high share and high unit
    /// contribution, at is high share and low contribution, bulmaca is low share and high
    /// contribution, kopek is low on both.
    /// </summary>
    public static readonly OrderedDictionary<string, (string Etiket, string Renk, string Aksiyon)> Siniflar = new(StringComparer.Ordinal)
    {
        ["yildiz"] = ("Yıldız", "yesil", "Çok satıyor ve kârlı: menüde öne çıkarın, fiyatı koruyun."),
        ["at"] = ("At (iş beygiri)", "sari", "Çok satıyor ama katkısı düşük: porsiyon / reçete maliyetini düşürün ya da fiyatı kademeli artırın."),
        ["bulmaca"] = ("Bulmaca", "mavi", "Kârlı ama az satıyor: menüde görünürlüğünü artırın, garsonlar önersin."),
        ["kopek"] = ("Köpek", "kirmizi", "Az satıyor ve katkısı düşük: menüden çıkarmayı ya da yeniden tasarlamayı düşünün.")
    };
    /// <summary>
    /// Invariant culture, so numbers built into labels and ids do not depend on the thread's
    /// culture settings.
    /// </summary>
    internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Builds an ordinal, insertion-ordered dictionary from pairs. If a key repeats, its label is
    /// overwritten and it keeps its first position.
    /// </summary>
    private static OrderedDictionary<string, string> Sozluk(params (string, string)[] ciftler)
    {
        var sozluk = new OrderedDictionary<string, string>(StringComparer.Ordinal);
        foreach (var (anahtar, ad) in ciftler) sozluk[anahtar] = ad;
        return sozluk;
    }

    /// <summary>Sözlükten etiket; bilinmeyen anahtar → varsayılan.</summary>
    public static string Etiketi(IReadOnlyDictionary<string, string> sozluk, string anahtar, string varsayilan = "")
        => anahtar != null && sozluk.TryGetValue(anahtar, out var ad) ? ad : varsayilan;
    /// <summary>
    /// A null status counts as not open.
    /// </summary>
    public static bool AcikMi(string durum) => durum != null && Acik.Contains(durum);
    /// <summary>
    /// Only kapandi and iptal count as closed. Null or any other text is treated as not closed, so
    /// a status can be neither open nor closed.
    /// </summary>
    private static bool KapaliMi(string? durum) => durum is "kapandi" or "iptal";

    // --- Oturum düzeyi bayraklar (ThreadLocal) ---
    private static readonly ThreadLocal<Dictionary<string, bool>> Bayraklar = new(() => new Dictionary<string, bool>(StringComparer.Ordinal));

    /// <summary>Oturum bayrağı; yenisi verilirse atanır.</summary>
    public static bool Bayrak(string ad, bool? deger = null)
    {
        // Each thread gets its own flag dictionary, so a flag set during one request is not seen
        // by code running on another thread.
        var b = Bayraklar.Value;
        // A supplied value is stored before the read below, so the call returns the value just
        // set.
        if (deger != null) b[ad] = deger.Value;
        // A flag that was never set reads as false.
        return b.TryGetValue(ad, out var v) && v;
    }

    public static void Bildir(Uygulama app, string tur, string mesaj)
    {
        // Notices are dropped while the current thread has the "sessiz" flag raised.
        if (!Bayrak("sessiz")) app.Bildir(tur, mesaj);
    }

    // --- Rol ve kimlik yardımcıları ---
    public static string Rol(Uygulama app) => app.Kimlik.Rol;
    /// <summary>
    /// A logged-in user who is not an administrator counts as authorised only while the thread's
    /// yonetici_onay flag is set, which PinIle does. Administrators and calls with no user are
    /// always authorised.
    /// </summary>
    public static bool Yetkili(Uygulama app) => app.Kimlik.Kullanici != null && !app.Kimlik.Yonetici ? Bayrak("yonetici_onay") : true;
    /// <summary>
    /// Maps the session user to a staff row. It prefers active rows, then the lowest id, and
    /// returns null when there is no user or no linked staff row.
    /// </summary>
    public static long? PersonelId(Uygulama app)
    {
        var uid = app.Kimlik.KullaniciId ?? 0;
        if (uid == 0) return null;
        // A result of 0 from DegerTam is read as "not found" on the next line.
        var id = app.Db.DegerTam("SELECT id FROM personel WHERE kullanici_id = ? ORDER BY aktif DESC, id ASC LIMIT 1", uid);
        return id == 0 ? null : id;
    }

    /// <summary>
    /// Compares two field values. When both are numeric, a gap above 0.0001 counts as a change, so
    /// 12 and "12.00" are equal. Otherwise their text forms are compared exactly.
    /// </summary>
    public static bool Farkli(object? a, object? b)
        => Cevir.SayisalMi(a) && Cevir.SayisalMi(b)
            ? Math.Abs(Cevir.Ondalik(a) - Cevir.Ondalik(b)) > 0.0001m
            : Cevir.Metin(a) != Cevir.Metin(b);
    /// <summary>
    /// Falls back to the given default whenever Tr.SayiCoz yields null.
    /// </summary>
    public static decimal Sayi(object? deger, decimal varsayilan = 0m) => Tr.SayiCoz(deger) ?? varsayilan;
    /// <summary>
    /// Parses a comma-separated id list, keeping first-seen order. Entries that convert to 0 and
    /// repeated ids are dropped, so "3, 5,3,,x" gives [3, 5] when x converts to 0.
    /// </summary>
    public static List<long> Idler(object? metin)
    {
        var liste = new List<long>();
        foreach (var p in Cevir.Metin(metin).Split(','))
        {
            var id = Cevir.Tam(p.Trim());
            if (id != 0 && !liste.Contains(id)) liste.Add(id);
        }
        return liste;
    }
    /// <summary>Excel/JSON kaynaklı id listesi: liste, virgüllü metin ya da tek sayı.</summary>
    public static List<long> IdListesi(object? deger)
    {
        var liste = new List<long>();
        // The string case must come before IEnumerable, because a string is itself enumerable and
        // would otherwise be read one character at a time.
        switch (deger)
        {
            case null: return liste;
            // Text input goes through Idler, so it is de-duplicated. The enumerable branch below
            // keeps duplicates and only drops zeros.
            case string metin: return Idler(metin);
            case System.Collections.IEnumerable ls:
                foreach (var x in ls) { var id = Cevir.Tam(x); if (id != 0) liste.Add(id); }
                return liste;
            default:
                // Any other single value is taken as one id, unless it converts to 0.
                var tek = Cevir.Tam(deger);
                if (tek != 0) liste.Add(tek);
                return liste;
        }
    }
    /// <summary>İki zaman arasındaki tam dakika; bitiş verilmezse şimdiki zamana göre.</summary>
    public static long? DkFarki(object? bas, object? bit = null)
    {
        // An empty start gives null. A missing or empty end means "now", so an open order's age
        // can be measured.
        if (Cevir.Bos(bas)) return null;
        var t1 = Cevir.Tarih(bas);
        var t2 = Cevir.Bos(bit) ? Saat.Simdi : Cevir.Tarih(bit);
        // Both times are cut to whole seconds and the minutes are floored. 12:00:59.9 to
        // 12:02:00.1 becomes 61 seconds, which is 1 minute. A reversed pair floors downward, so
        // -30 seconds becomes -1. If either date fails to parse, the result is null.
        return t1 != null && t2 != null ? (long)Math.Floor((Kirp(t2.Value) - Kirp(t1.Value)).TotalSeconds / 60) : null;
    }
    /// <summary>
    /// Drops the sub-second part. The rebuilt value has an unspecified DateTimeKind.
    /// </summary>
    private static DateTime Kirp(DateTime t) => new(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);
    /// <summary>Dakikayı okunur biçime sokar.</summary>
    public static string DkBicim(long? dk) => dk == null ? "—" : dk < 60 ? $"{dk.Value.ToString(Inv)} dk" : $"{(dk.Value / 60).ToString(Inv)} sa {(dk.Value % 60).ToString(Inv)} dk";
    /// <summary>Ad, yasak kalemlerden birini içeriyor mu (Türkçe küçük harfe çevrilerek bakılır).</summary>
    public static bool YasakAd(string ad) { var k = Tr.TrKucuk(ad ?? string.Empty); return YasakAdlar.Any(y => k.Contains(y, StringComparison.Ordinal)); }

    /// <summary>Adisyonun okunur etiketi: «Masa 7» ya da «P-003».</summary>
    public static string Etiket(Uygulama app, Kayit a)
        => a.Bos("masa_id") ? "P-" + a.Tam("gunluk_sira").ToString("000", Inv) : "Masa " + app.GorunumAdi("masa", a.Tam("masa_id"));
    /// <summary>WhatsApp bağlantısı; telefon okunamazsa null.</summary>
    public static string? WaBaglanti(string telefon, string mesaj)
    {
        // An international form shorter than 11 characters is treated as unreadable, and the
        // method returns null.
        var t = Tr.TelefonUluslararasi(telefon ?? string.Empty);
        // The message is percent-encoded with Uri.EscapeDataString, so spaces and Turkish letters
        // survive in the query string.
        return t.Length < 11 ? null : "https://wa.me/" + t + "?text=" + Uri.EscapeDataString(mesaj);
    }

    // --- Yuvarlama ve tarih yardımcıları ---
    public static decimal Yuvarla(decimal x, int basamak = 2) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Gives a day relative to today in yyyy-MM-dd form: -1 is yesterday, 7 is a week ahead.
    /// </summary>
    public static string GunEkle(int fark) => Saat.Bugun.AddDays(fark).ToString("yyyy-MM-dd", Inv);
    public static DateTime HaftaninPazartesi() { var b = Saat.Bugun; return b.AddDays(1 - Tr.IsoGun(b)); }
    /// <summary>Form alanlarından dönem: geçersiz tarih varsayılana düşer, baş > son ise yer değiştirir.</summary>
    public static (string Bas, string Bit) Donem(string? bas, string? bit, string varsayilanBas, string? varsayilanBit = null)
    {
        // An unparsable or empty start falls back to varsayilanBas. An unparsable end falls back
        // to varsayilanBit and then to today.
        var b = Alan.TarihCoz(bas ?? string.Empty) ?? varsayilanBas;
        var s = Alan.TarihCoz(bit ?? string.Empty) ?? varsayilanBit ?? Tr.Bugun();
        // The swap compares the strings ordinally. That orders dates correctly only while both
        // share the same fixed-width, year-first form.
        if (string.CompareOrdinal(s, b) < 0) (b, s) = (s, b);
        return (b, s);
    }

    // --- Kanal yardımcıları ---
    public static Kayit? Kanal(Uygulama app, long id) => id <= 0 ? null : app.Bul("kanal", id);
    public static long? KanalId(Uygulama app, string tur)
    {
        // Takes the oldest active channel of the given type and returns null when there is none.
        var id = app.Db.DegerTam("SELECT id FROM kanal WHERE tur = ? AND aktif = 1 ORDER BY id ASC LIMIT 1", tur);
        return id == 0 ? null : id;
    }
    /// <summary>
    /// Commission applies only to platform channels with a positive total. Both percentage rates
    /// are added and the fixed fee is added once. A total of 200 with 15% commission, 2%
    /// payment-service rate and a fixed fee of 3 gives 200 × 17 / 100 + 3 = 37.
    /// </summary>
    public static decimal Komisyon(Kayit? kanal, decimal toplam)
        => kanal == null || kanal.Metin("tur") != "platform" || toplam <= 0 ? 0
            : Yuvarla(toplam * (kanal.Ondalik("komisyon_orani") + kanal.Ondalik("odeme_hizmet_orani")) / 100 + kanal.Ondalik("sabit_islem_ucreti"));

    // --- Fiyat / maliyet önerisi ---
    public static decimal Adim(Uygulama app)
        => decimal.TryParse(app.SektorAyarMetin("yuvarlama_adimi", "1").Replace(',', '.'), NumberStyles.Float, Inv, out var x) && x > 0 ? x : 1m;
    /// <summary>
    /// Rounds a price up to the next multiple of the step. Non-positive amounts give 0, and a
    /// non-positive step is treated as 1.
    /// </summary>
    public static decimal Yukari(decimal x, decimal adim)
    {
        if (x <= 0) return 0;
        if (adim <= 0) adim = 1;
        // The quotient is first rounded to six places, so decimal noise such as 24.0000000001 does
        // not push the ceiling up a whole step. With x = 123.4 and step 5: 24.68 becomes 25, then
        // 125.
        return Yuvarla(Math.Ceiling(Yuvarla(x / adim, 6)) * adim);
    }
    /// <summary>Maliyet ve hedef oran + KDV'den yukarı yuvarlanmış fiyat önerisi.</summary>
    public static decimal OnerilenFiyat(Uygulama app, decimal maliyet, decimal hedef, decimal kdv)
    {
        // A missing cost or target ratio gives no suggestion (0).
        if (maliyet <= 0 || hedef <= 0) return 0;
        // Cost is divided by the target cost ratio, then VAT is added and the result is rounded up
        // to the configured step. Cost 30 at a 30% target and 10% VAT gives 100 × 1.1 = 110.
        return Yukari(maliyet / (hedef / 100) * (1 + kdv / 100), Adim(app));
    }
    /// <summary>Paket fiyatına komisyon ve sabit işlem ücreti eklenerek bulunan platform satış fiyatı.</summary>
    public static decimal PlatformFiyati(Kayit kanal, decimal paketFiyat, decimal adim)
    {
        // Percentage deductions the platform takes from the sale price.
        var oran = (kanal.Ondalik("komisyon_orani") + kanal.Ondalik("odeme_hizmet_orani")) / 100;
        // Grosses the price up so that the amount left after the percentages covers the package
        // price plus the fixed fee. Package 100, fee 3 and 20% in rates give 103 / 0.8 = 128.75,
        // which rounds up to 129 with step 1. Rates of 95% or more, or a non-positive price, give
        // 0.
        return oran >= 0.95m || paketFiyat <= 0 ? 0 : Yukari((paketFiyat + kanal.Ondalik("sabit_islem_ucreti")) / (1 - oran), adim);
    }
    /// <summary>
    /// Only a channel whose fiyat_tipi is paket_fiyati uses the package price. No channel, or any
    /// other type, uses satis_fiyati.
    /// </summary>
    public static decimal KanalFiyati(Kayit urun, Kayit? kanal) => kanal?.Metin("fiyat_tipi") == "paket_fiyati" ? PaketFiyati(urun) : urun.Ondalik("satis_fiyati");
    /// <summary>
    /// A zero package price falls back to the counter price.
    /// </summary>
    public static decimal PaketFiyati(Kayit urun) => urun.Ondalik("paket_fiyati") != 0 ? urun.Ondalik("paket_fiyati") : urun.Ondalik("satis_fiyati");
    /// <summary>
    /// Net profit per unit on a channel: the price without VAT, minus the platform commission on
    /// the gross price, minus the recipe cost.
    /// </summary>
    public static decimal KanalNetKar(Kayit urun, Kayit? kanal)
    {
        var fiyat = KanalFiyati(urun, kanal);
        // VAT defaults to 10% only when the product record has no kdv_orani field at all.
        var kdv = urun.Var("kdv_orani") ? urun.Ondalik("kdv_orani") : 10m;
        // A salon sale at 110 with 10% VAT and recipe cost 30 gives 110 / 1.1 − 0 − 30 = 70.
        return Yuvarla(fiyat / (1 + kdv / 100) - Komisyon(kanal, fiyat) - urun.Ondalik("recete_maliyet"));
    }

    // --- Ekran komutları (islem:argüman:argüman) ---
    public static (string Islem, string? Arg, string? Arg2) Komut(Kayit p)
    {
        var komut = p.Metin("komut");
        // Without a komut field, the islem field is used alone and both arguments are null.
        if (komut.Length == 0) return (p.Metin("islem"), null, null);
        // The split is limited to three parts, so colons after the second one remain inside Arg2.
        // "adet:42:-1" becomes ("adet", "42", "-1").
        var parca = komut.Split(':', 3);
        return (parca[0], parca.Length > 1 ? parca[1] : null, parca.Length > 2 ? parca[2] : null);
    }

    // ===================== ADİSYON =====================

    public static Kayit? MasaAcikAdisyon(Uygulama app, long masaId)
    {
        // Returns the newest open order on the table. MasaDurum reads the oldest one when it sets
        // the table's opening time.
        var id = app.Db.DegerTam("SELECT id FROM adisyon WHERE masa_id = ? AND durum IN " + AcikSql + " ORDER BY id DESC LIMIT 1", masaId);
        return id == 0 ? null : app.Bul("adisyon", id);
    }
    /// <summary>
    /// SQL form of the Acik array. The two lists must change together, or the SQL checks and AcikMi
    /// will disagree about which orders are open.
    /// </summary>
    internal const string AcikSql = "('acik','onay_bekliyor','mutfakta','hazir','yolda','teslim_edildi')";

    /// <summary>
    /// Runs before an order is saved. k is the incoming record, eski the stored one (null on
    /// insert), and kalemler the order lines when they are being saved in the same call. The steps
    /// run in order: closed-order lock, line rules, channel rules, delivery defaults, table
    /// conflict, numbering, status stamps, formulas, commission, close and cancel checks, shift
    /// link, delay flag and courier fee.
    /// </summary>
    public static Kayit AdisyonOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var varlik = app.Varlik("adisyon");
        var simdi = Tr.Simdi();
        var kanal = Kanal(app, k.Tam("kanal_id"));
        // An order with no channel, or an unknown one, is handled as a salon order.
        var tur = kanal?.MetinVeyaNull("tur") ?? "salon";
        // A record without a durum value is treated as a new open order.
        var durum = k.MetinVeyaNull("durum") ?? "acik";
        var eskiDurum = eski?.MetinVeyaNull("durum");

        // A closed or cancelled order is locked for anyone who is not authorised.
        if (eski != null && KapaliMi(eskiDurum) && !Yetkili(app))
        {
            // Such a user can neither send lines nor change the status, which also blocks
            // reopening.
            if (kalemler != null || durum != eskiDurum) throw new Hata("Kapanmış ya da iptal edilmiş adisyon yalnızca yönetici tarafından yeniden açılabilir ya da değiştirilebilir.");
            // The listed money and link fields must stay as stored. Farkli is used so that 10 and
            // 10.00 do not count as a change.
            foreach (var alan in new[] { "kanal_id", "masa_id", "musteri_id", "indirim_orani", "indirim_elle", "teslimat_ucreti", "odenen" })
                if (Farkli(k[alan], eski[alan])) throw new Hata("Kapanmış adisyonda yalnızca e-belge / ÖKC fiş bilgisi ve not değiştirilebilir.");
        }

        // --- Kalemleri kaydet (varsa) + ikram/iptal/fiyat/PIN/ürün koruması ---
        if (kalemler != null)
        {
            // Stored lines are indexed by id, so each submitted line can be compared with its
            // saved form, and lines that vanished from the list can be found later.
            var mevcutlar = new Dictionary<long, Kayit>();
            if (eski != null) foreach (var s in app.Kalemler("adisyon", eski.Id)) mevcutlar[s.Id] = s;
            var kaydedilenIds = new List<long>();
            // Sessions with manager or cashier rights, or with manager approval raised, may comp
            // or void without a recorded approver.
            var pinYonetici = Yetkili(app) || Rol(app) is "yonetici" or "kasiyer";
            foreach (var s in kalemler)
            {
                var urun = s.Bos("urun_id") ? null : app.Db.Satir("SELECT ad FROM urun WHERE id = ?", s.Tam("urun_id"));
                // Each line's product name is checked with YasakAd, which blocks adding such a
                // product even if it was defined earlier.
                if (urun != null && YasakAd(urun.Metin("ad"))) throw new Hata($"Fiyat Etiketi Yönetmeliği: «{urun.Metin("ad")}» satırı adisyona eklenemez (servis, kuver ya da masa ücreti alınamaz).");
                // A submitted id that is not among the stored lines is treated as a new line, and
                // it does not count as kept.
                var mevcut = !s.Bos("id") && mevcutlar.TryGetValue(s.Tam("id"), out var e) ? e : null;
                if (mevcut != null) kaydedilenIds.Add(s.Tam("id"));
                // Approval is needed only when a flag changes from unset to set. A line that was
                // already comped or voided passes without onaylayan_id.
                var ikramYeni = !s.Bos("ikram") && (mevcut == null || mevcut.Bos("ikram"));
                var iptalYeni = !s.Bos("iptal") && (mevcut == null || mevcut.Bos("iptal"));
                if ((ikramYeni || iptalYeni) && s.Bos("onaylayan_id") && !pinYonetici)
                    throw new Hata("İkram ve iptal için kasiyer ya da yönetici onayı (PIN) gerekir; adisyon ekranındaki onay düğmesini kullanın.");
                // This applies to every voided line in the list, including lines voided earlier,
                // so saving an older void without a reason also fails.
                if (!s.Bos("iptal") && s.Bos("iptal_nedeni")) throw new Hata("İptal edilen her kalem için iptal nedeni seçilmelidir.");
            }
            // Removing lines is checked only for users who are not authorised. Lines never sent to
            // the kitchen may disappear freely.
            if (!Yetkili(app))
                // Mutfağa gönderilmiş bir kalem silinemez; yalnızca PIN onaylı iptal edilebilir.
                foreach (var (kalemId, mevcut) in mevcutlar)
                    if (!kaydedilenIds.Contains(kalemId) && !mevcut.Bos("mutfak_durumu") && mevcut.Bos("iptal"))
                        throw new Hata("Mutfağa gönderilmiş kalem silinemez; iptal olarak işaretleyin (PIN onaylı).");
        }

        // A salon order always needs a table.
        if (tur == "salon" && k.Bos("masa_id")) throw new Hata("Salon kanalındaki adisyon için masa seçilmelidir.");
        // No delivery fee is kept for salon, pickup or platform orders, whatever the form sent.
        if (tur is "salon" or "gel_al" or "platform") k["teslimat_ucreti"] = 0m;

        // --- Paket adisyonunda müşteri / bölge'den teslim bilgilerini doldur ---
        if (tur == "paket_kendi")
        {
            // For the restaurant's own deliveries, missing address and region are copied from the
            // customer. Values typed on the order win.
            if (!k.Bos("musteri_id"))
            {
                var musteri = app.Bul("musteri", k.Tam("musteri_id"));
                if (musteri != null)
                {
                    if (k.Bos("teslim_adresi")) k["teslim_adresi"] = musteri["adres"];
                    if (k.Bos("bolge_id") && !musteri.Bos("bolge_id")) k["bolge_id"] = musteri.Tam("bolge_id");
                    // The blacklist warning is shown only when the order is first created, not on
                    // every later save.
                    if (!musteri.Bos("kara_liste") && eski == null) Bildir(app, "uyari", musteri.Metin("ad_soyad") + " kara listede. Siparişi teyit edin.");
                }
            }
            // The region's fee is applied when the order is new, when the region changed, or when
            // the fee is empty. Otherwise a fee edited by hand is kept. A region that cannot be
            // found sets the fee to 0.
            if (!k.Bos("bolge_id") && (eski == null || eski.Tam("bolge_id") != k.Tam("bolge_id") || k["teslimat_ucreti"] == null))
            {
                var bolge = app.Bul("bolge", k.Tam("bolge_id"));
                k["teslimat_ucreti"] = bolge?.Ondalik("teslimat_ucreti") ?? 0m;
            }
        }

        // Table checks apply only while the order is in an open status. Closing or cancelling
        // never hits them.
        if (!k.Bos("masa_id") && AcikMi(durum))
        {
            var masa = app.Bul("masa", k.Tam("masa_id"));
            // A table marked closed rejects the order only when the order is being placed on it
            // now. Orders already on that table can still be saved.
            if (masa != null && masa.Metin("durum") == "kapali")
                if (eski == null || eski.Tam("masa_id") != k.Tam("masa_id")) throw new Hata("Bu masa kullanıma kapalı.");
            // Only one open order per table is allowed. The order's own id is excluded, and a new
            // order passes 0.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE masa_id = ? AND durum IN " + AcikSql + " AND id <> ?", k.Tam("masa_id"), eski?.Id ?? 0L) > 0)
                throw new Hata("Bu masada zaten açık bir adisyon var. Birleştirmek için adisyon ekranındaki «Masa taşı / birleştir» işlemini kullanın.");
        }

        if (eski == null)
        {
            // A new order without a time is stamped with the current time.
            if (k.Bos("siparis_zamani")) k["siparis_zamani"] = simdi;
            // The first ten characters of siparis_zamani are taken as the day, which is used for
            // the daily sequence.
            var gun = Tr.AltMetin(k.Metin("siparis_zamani"), 0, 10);
            // The daily number is the highest number of that day plus one, so the first order of
            // the day gets 1 when the query returns 0.
            k["gunluk_sira"] = 1 + app.Db.DegerTam("SELECT MAX(gunluk_sira) FROM adisyon WHERE siparis_zamani >= ? AND siparis_zamani <= ?", gun + " 00:00:00", gun + " 23:59:59");
            // Salon orders default to the session user's staff record as waiter. That is null when
            // the user has no linked staff row.
            if (k.Bos("garson_id") && tur == "salon") k["garson_id"] = PersonelId(app);
        }

        // --- Durum damgaları ---
        var sira = durum switch { "mutfakta" => 1, "hazir" => 2, "yolda" => 3, "teslim_edildi" => 4, _ => 0 };
        // The sira rank lets a jump straight to a later status fill every earlier stamp. Going
        // from acik to teslim_edildi sets the kitchen-send and ready stamps, plus the departure
        // stamp for own deliveries. An existing stamp is never overwritten.
        if (sira >= 1 && k.Bos("mutfaga_gonderim")) k["mutfaga_gonderim"] = simdi;
        if (sira >= 2 && k.Bos("hazir_zamani")) k["hazir_zamani"] = simdi;
        if (sira >= 3 && tur == "paket_kendi" && k.Bos("yola_cikis")) k["yola_cikis"] = simdi;
        // Own deliveries cannot be marked on the road without a courier.
        if (durum == "yolda" && tur == "paket_kendi" && k.Bos("kurye_id")) throw new Hata("Paketi yola çıkarmak için kurye seçin.");
        // The delivery time is stamped on teslim_edildi, and also on closing any non-salon order,
        // so delivery delays can still be measured.
        if ((durum == "teslim_edildi" || (durum == "kapandi" && tur != "salon")) && k.Bos("teslim_zamani")) k["teslim_zamani"] = simdi;
        // The closing time is set when an order closes or is cancelled. The next line clears it
        // again when the order is reopened.
        if (KapaliMi(durum) && k.Bos("kapanis_zamani")) k["kapanis_zamani"] = simdi;
        if (!KapaliMi(durum) && KapaliMi(eskiDurum)) k["kapanis_zamani"] = null;

        // Formulas run only after every input field and stamp above is final. The commission and
        // balance checks below read toplam from k after this step.
        app.Motor.FormulHesapla(varlik, k);

        // --- Platform komisyonu ---
        k["platform_komisyon"] = Komisyon(kanal, k.Ondalik("toplam"));
        // Only the move into kapandi is checked, so re-saving an already closed order skips the
        // balance test.
        if (durum == "kapandi" && eskiDurum != "kapandi")
        {
            var kalan = Yuvarla(k.Ondalik("toplam") - k.Ondalik("odenen"));
            // One cent left open blocks closing. A total of 250.00 with 249.99 paid leaves 0.01,
            // which is above 0.009, so the order is rejected.
            if (kalan > 0.009m) throw new Hata("Adisyon kapatılamaz: " + Tr.ParaBicim(kalan) + " ödenmemiş tutar var.");
        }
        if (durum == "iptal" && eskiDurum != "iptal")
        {
            // A cancel is refused while any payment row still points at the stored order.
            if (eski != null && app.Db.DegerTam("SELECT COUNT(*) FROM odeme WHERE adisyon_id = ?", eski.Id) > 0)
                throw new Hata("Tahsilatı olan adisyon iptal edilemez; önce tahsilatları silin.");
            // A cancel without a reason gets a placeholder, so reports never show an empty reason.
            if (k.Bos("iptal_nedeni")) k["iptal_nedeni"] = "Belirtilmedi";
        }
        // Kapanan adisyon, vardiyası boşsa açık vardiyaya bağlanır.
        if (KapaliMi(durum) && k.Bos("vardiya_id"))
            k["vardiya_id"] = AcikVardiya(app)?.Id;
        // Paket gecikmesi: teslim süresi bölgenin tahmini süresini (yoksa 45 dk) aşarsa.
        if (tur != "salon" && !k.Bos("teslim_zamani") && !k.Bos("siparis_zamani"))
        {
            // The delay rule applies to every non-salon order that has both an order time and a
            // delivery time.
            var bolge = k.Bos("bolge_id") ? null : app.Bul("bolge", k.Tam("bolge_id"));
            var tahmin = bolge?.Tam("tahmini_sure_dk");
            var dk = DkFarki(k["siparis_zamani"], k["teslim_zamani"]);
            // A region estimate of 0 or null falls back to 45 minutes. An order at 19:00 delivered
            // at 19:50 takes 50 minutes, which is more than 45, so gecikti becomes 1.
            var tahminDk = tahmin.GetValueOrDefault() != 0 ? tahmin!.Value : 45L;
            k["gecikti"] = dk != null && dk > tahminDk ? 1L : 0L;
        }
        // The courier fee is recalculated only while no courier-settlement expense is linked.
        // After that the stored fee stays fixed; GiderSilSonra clears the link if the expense is
        // deleted.
        if (k.Bos("hakedis_gider_id")) k["kurye_ucreti"] = KuryeUcreti(app, k, kanal);
        return k;
    }

    // --- Kurye ücreti: kendi kuryemizle teslim edilen paket için paket başı ücret + km ücreti ---
    public static decimal KuryeUcreti(Uygulama app, Kayit a, Kayit? kanal)
    {
        // The fee is 0 without a courier, without a channel, for salon or pickup channels, and
        // when the platform supplies the courier.
        if (a.Bos("kurye_id") || kanal == null || kanal.Metin("tur") is "salon" or "gel_al" || !kanal.Bos("kurye_platformdan")) return 0;
        // The fee is owed only once the package is delivered or the order is closed.
        if (a.Metin("durum") != "teslim_edildi" && a.Metin("durum") != "kapandi") return 0;
        var kurye = app.Bul("personel", a.Tam("kurye_id"));
        if (kurye == null) return 0;
        var mesafe = a.Bos("bolge_id") ? 0m : (app.Bul("bolge", a.Tam("bolge_id"))?.Ondalik("mesafe_km") ?? 0m);
        // A courier paid 40 per package and 5 per km, on a 3 km region, earns 40 + 3 × 5 = 55.
        return Yuvarla(kurye.Ondalik("paket_basi_ucret") + mesafe * kurye.Ondalik("km_ucreti"));
    }

    /// <summary>
    /// Runs after an order and its lines are saved. It refreshes line costs, the recipe cost, stock
    /// movements, table and customer state, shift totals and the loyalty notice.
    /// </summary>
    public static void AdisyonSonra(Kayit a, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var id = a.Id;
        var kapali = KapaliMi(a.Metin("durum"));
        var eskiDurum = eski?.MetinVeyaNull("durum");
        var eskiKapali = KapaliMi(eskiDurum);

        // --- Kalem istasyonu ve birim maliyeti (kapalı adisyonda sabit kalır) + reçete maliyeti ---
        decimal recete = 0;
        // Lines are read back from the database, so they include ids given during the save.
        foreach (var s in app.Kalemler("adisyon", id))
        {
            var yeni = new Kayit();
            // A line with no station gets its product's category station.
            if (s.Bos("istasyon") && !s.Bos("urun_id")) yeni["istasyon"] = UrunIstasyon(app, s.Tam("urun_id"));
            var maliyet = s.OndalikVeyaNull("birim_maliyet");
            // On a closed order an existing unit cost is frozen, so later material price changes
            // do not alter past sales. A missing cost is still filled in.
            if (!kapali || maliyet == null)
            {
                var guncel = KalemBirimMaliyet(app, s);
                // Changes of 0.004 or less are ignored, which avoids writing back values that
                // differ only by rounding.
                if (maliyet == null || Math.Abs(guncel - maliyet.Value) > 0.004m) { yeni["birim_maliyet"] = guncel; maliyet = guncel; }
            }
            if (yeni.Count > 0) app.Db.Guncelle("adisyon_kalem", yeni, s.Id);
            // Voided lines add no recipe cost. Comped lines still do, because their ingredients
            // were used.
            if (s.Bos("iptal")) recete += s.Ondalik("miktar") * maliyet.GetValueOrDefault();
        }
        recete = Yuvarla(recete);
        // The order's recipe cost is written only when it moved by more than 0.004.
        if (Math.Abs(recete - a.Ondalik("recete_maliyeti")) > 0.004m)
            app.Db.Guncelle("adisyon", new Kayit { ["recete_maliyeti"] = recete }, id);

        // --- Stok hareketleri (kapanışta düşüm) ---
        if ((kapali || eskiKapali) && (kalemler != null || eskiDurum != a.Metin("durum")))
            AdisyonStok(app, a);

        // --- Masa, müşteri, sadakat, vardiya ---
        foreach (var mid in new[] { a.Tam("masa_id"), eski?.Tam("masa_id") ?? 0 }.Where(x => x != 0).Distinct()) MasaDurum(app, mid);
        // Both the current and the previous customer are refreshed, so moving an order between
        // customers fixes both counts. The table refresh above works the same way.
        foreach (var mid in new[] { a.Tam("musteri_id"), eski?.Tam("musteri_id") ?? 0 }.Where(x => x != 0).Distinct()) MusteriIstatistik(app, mid);
        // Shift totals are refreshed only when the status changed and the order is or was closed.
        // Both the old and new shift are refreshed.
        if (eskiDurum != a.Metin("durum") && (kapali || eskiKapali))
            foreach (var vid in new[] { a.Tam("vardiya_id"), eski?.Tam("vardiya_id") ?? 0 }.Where(x => x != 0).Distinct()) VardiyaYenile(app, vid);
        // The loyalty notice fires only on the move into kapandi for an order with a customer.
        if (a.Metin("durum") == "kapandi" && eskiDurum != "kapandi" && !a.Bos("musteri_id"))
        {
            var musteri = app.Bul("musteri", a.Tam("musteri_id"));
            var adim = app.SektorAyarTam("sadakat_adim", 10);
            // MusteriIstatistik above has already counted this order. With a step of 10, the
            // notice comes on the 10th, 20th, 30th order, and so on; a step of 0 or less turns it
            // off.
            if (musteri != null && adim > 0 && musteri.Tam("siparis_sayisi") > 0 && musteri.Tam("siparis_sayisi") % adim == 0)
                Bildir(app, "bilgi", $"{musteri.Metin("ad_soyad")} {musteri.Tam("siparis_sayisi")}. siparişini verdi: sadakat ikramı hakkı var.");
        }
    }

    public static void AdisyonSilOnce(Kayit a, Uygulama app)
    {
        // A closed order cannot be deleted. A cancelled one can.
        if (a.Metin("durum") == "kapandi") throw new Hata("Kapanmış adisyon silinemez; gerekirse yönetici yeniden açıp iptal etmelidir.");
        // The affected materials are captured before the rows are deleted, so their stock can be
        // recomputed afterwards.
        var hids = app.Db.KolonTam("SELECT DISTINCT hammadde_id FROM stok_hareket WHERE adisyon_id = ?", a.Id);
        app.Db.Sorgu("DELETE FROM stok_hareket WHERE adisyon_id = ?", a.Id);
        foreach (var hid in hids) StokYenile(app, hid);
    }
    public static void AdisyonSilSonra(Kayit a, Uygulama app)
    {
        // After deletion the table and customer are recomputed, so the table can become free and
        // the customer's order count drops.
        if (!a.Bos("masa_id")) MasaDurum(app, a.Tam("masa_id"));
        if (!a.Bos("musteri_id")) MusteriIstatistik(app, a.Tam("musteri_id"));
    }

    /// <summary>Adisyon kaynaklı stok hareketlerini yeniden kurar (kapanışta düşüm, tekrar açılırsa silinir).</summary>
    public static void AdisyonStok(Uygulama app, Kayit a)
    {
        var id = a.Id;
        // Materials touched by earlier movements are remembered, so their stock is also recomputed
        // when this rebuild writes nothing for them.
        var hids = app.Db.KolonTam("SELECT DISTINCT hammadde_id FROM stok_hareket WHERE adisyon_id = ?", id);
        // Deleting before inserting makes the rebuild repeatable. Running it twice never doubles
        // the consumption.
        app.Db.Sorgu("DELETE FROM stok_hareket WHERE adisyon_id = ?", id);
        if (KapaliMi(a.Metin("durum")))
        {
            // Movements are dated at the order's closing time and fall back to now.
            var tarih = !a.Bos("kapanis_zamani") ? a.Metin("kapanis_zamani") : Tr.Simdi();
            var tuketim = new OrderedDictionary<(long HammaddeId, string Tur), decimal>();
            foreach (var kalem in app.Kalemler("adisyon", id))
            {
                var mutfak = !kalem.Bos("mutfak_durumu");
                string tur;
                // A cancelled order, or a voided line, uses up stock only when it had already
                // reached the kitchen. It is booked as waste ("fire"), and unsent voids are
                // skipped.
                if (a.Metin("durum") == "iptal" || !kalem.Bos("iptal"))
                {
                    if (!mutfak) continue;
                    tur = "fire";
                }
                else tur = !kalem.Bos("ikram") ? "ikram" : "satis_dusumu";
                foreach (var (hid, miktar) in KalemTuketim(app, kalem))
                    tuketim[(hid, tur)] = (tuketim.TryGetValue((hid, tur), out var o) ? o : 0) + miktar;
            }
            var simdi = Tr.Simdi();
            foreach (var ((hid, tur), miktar) in tuketim)
            {
                // Each movement is priced at the material's current average cost.
                var bm = app.Db.DegerOndalik("SELECT ortalama_maliyet FROM hammadde WHERE id = ?", hid);
                app.Db.Ekle("stok_hareket", new Kayit
                {
                    ["hammadde_id"] = hid,
                    ["tarih"] = tarih,
                    ["tur"] = tur,
                    ["miktar"] = -Yuvarla(miktar, 4),
                    ["birim_maliyet"] = bm,
                    ["tutar"] = Yuvarla(-miktar * bm),
                    ["adisyon_id"] = id,
                    ["aciklama"] = a.Metin("no"),
                    ["olusturma"] = simdi,
                    ["guncelleme"] = simdi,
                    ["olusturan_id"] = app.Kimlik.KullaniciId
                });
                // New materials join the list, so every material whose movements changed is
                // recomputed once below.
                hids.Add(hid);
            }
        }
        foreach (var hid in hids.Distinct()) StokYenile(app, hid);
    }

    /// <summary>
    /// Derives a table's status from its open orders and writes only when something changed.
    /// </summary>
    public static void MasaDurum(Uygulama app, long masaId)
    {
        var masa = app.Db.Satir("SELECT * FROM masa WHERE id = ?", masaId);
        if (masa == null) return;
        var acikAdisyon = app.Db.Satir("SELECT id, siparis_zamani FROM adisyon WHERE masa_id = ? AND durum IN " + AcikSql + " ORDER BY id ASC LIMIT 1", masaId);
        string? durum;
        string? zaman;
        if (acikAdisyon != null)
        {
            // While an order is open, a table marked as having asked for the bill keeps that mark;
            // any other status becomes dolu.
            durum = masa.Metin("durum") == "hesap_istendi" ? "hesap_istendi" : "dolu";
            // The opening time comes from the oldest open order.
            zaman = acikAdisyon.MetinVeyaNull("siparis_zamani");
        }
        else
        {
            // With no open order, dolu and hesap_istendi return to bos. Other statuses, such as
            // kapali, are left as they are.
            durum = masa.Metin("durum") is "dolu" or "hesap_istendi" ? "bos" : masa.MetinVeyaNull("durum");
            zaman = null;
        }
        if (durum != masa.MetinVeyaNull("durum") || zaman != masa.MetinVeyaNull("acilis_zamani"))
        {
            app.Db.Guncelle("masa", new Kayit { ["durum"] = durum, ["acilis_zamani"] = zaman }, masaId);
            // The cache is cleared only after a real change.
            app.Motor.OnbellekTemizle();
        }
    }

    public static void MusteriIstatistik(Uygulama app, long musteriId)
    {
        // Counts only closed orders. An aggregate without GROUP BY always returns one row, so a
        // customer with no orders gets 0, 0 and null.
        var s = app.Db.Satir("SELECT COUNT(*) AS n, COALESCE(SUM(toplam),0) AS t, MAX(kapanis_zamani) AS s FROM adisyon WHERE musteri_id = ? AND durum = 'kapandi'", musteriId);
        if (s == null) return;
        app.Db.Guncelle("musteri", new Kayit
        {
            ["siparis_sayisi"] = s.Tam("n"),
            ["toplam_harcama"] = Yuvarla(s.Ondalik("t")),
            ["son_siparis"] = s.MetinVeyaNull("s")
        }, musteriId);
        app.Motor.OnbellekTemizle();
    }

    /// <summary>Tahsilat toplamına göre adisyonun ödenen tutarını ve kapanışını günceller (tam ödenip teslim edilen masa/paket kapanır).</summary>
    public static void AdisyonOdemeYenile(Uygulama app, long adisyonId)
    {
        var a = app.Bul("adisyon", adisyonId);
        if (a == null) return;
        // The paid amount is always recomputed from the payment rows, not built up step by step,
        // so deleted or moved payments are reflected.
        var odenen = Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(tutar),0) FROM odeme WHERE adisyon_id = ?", adisyonId));
        var degisir = new Kayit();
        // odenen is rewritten only when it differs by more than 0.001.
        if (Math.Abs(odenen - a.Ondalik("odenen")) > 0.001m) degisir["odenen"] = odenen;
        var kalan = Yuvarla(a.Ondalik("toplam") - odenen);
        var tur = Kanal(app, a.Tam("kanal_id"))?.MetinVeyaNull("tur") ?? "salon";
        // Auto-close needs the balance settled and a positive total. Salon and pickup orders close
        // from acik, mutfakta, hazir or teslim_edildi. Delivery and platform orders close only
        // once teslim_edildi. onay_bekliyor and yolda never auto-close.
        if (kalan <= 0.009m && a.Ondalik("toplam") > 0 && a.Metin("durum") is "acik" or "mutfakta" or "hazir" or "teslim_edildi"
            && (tur is "salon" or "gel_al" || a.Metin("durum") == "teslim_edildi"))
            degisir["durum"] = "kapandi";
        if (degisir.Count > 0)
        {
            // A status change is saved with KaydetSecenek.SessizSecenek. An update of odenen alone
            // is saved with Denetim off and Sessiz on.
            var secenek = degisir.ContainsKey("durum") ? KaydetSecenek.SessizSecenek : new KaydetSecenek { Denetim = false, Sessiz = true };
            app.Kaydet("adisyon", degisir, adisyonId, null, secenek);
        }
    }

    // --- Adisyon ekranı: kalemleri kaydetme ve yeni kalem hazırlama ---
    public static void KalemleriKaydet(Uygulama app, long adisyonId, IEnumerable<Kayit> kalemler, Kayit? ust = null)
        => app.Kaydet("adisyon", ust ?? new Kayit(), adisyonId, kalemler.ToList(), KaydetSecenek.SessizSecenek);
    /// <summary>Ürün, seçenekler ve fiyatla eklenecek adisyon kalemini hazırlar ve kuralları denetler (adisyon henüz yoksa da kullanılır).</summary>
    public static Kayit KalemHazirla(Uygulama app, Kayit? kanal, long urunId, decimal miktar, IReadOnlyCollection<long> secenekIds, string not = "")
    {
        // Prepares a line without saving it, so it can also seed a new order in AdisyonAc.
        var urun = app.Bul("urun", urunId);
        if (urun == null || urun.Bos("aktif")) throw new Hata("Ürün bulunamadı ya da satışa kapalı.");
        // A product marked as sold out cannot be sold from any screen.
        if (!urun.Bos("tukendi")) throw new Hata("«" + urun.Metin("ad") + "» tükendi olarak işaretli.");
        var tur = kanal?.MetinVeyaNull("tur") ?? "salon";
        // Delivery and platform channels may sell only products open for package sale.
        if (tur is not ("salon" or "gel_al") && urun.Bos("paket_satisa_acik")) throw new Hata("«" + urun.Metin("ad") + "» paket satışa kapalı.");
        var fiyat = KanalFiyati(urun, kanal);
        var adlar = new List<string>();
        decimal ekFiyat = 0;
        var idler = new List<long>();
        // Option groups are checked one by one. A group is required when any of its options
        // carries the zorunlu flag.
        foreach (var (grup, secenekler) in UrunSecenekleri(app, urun))
        {
            var secilen = false;
            var zorunlu = false;
            foreach (var s in secenekler)
            {
                zorunlu |= !s.Bos("zorunlu");
                // Selected ids that belong to no group of this product are ignored.
                if (!secenekIds.Contains(s.Id)) continue;
                idler.Add(s.Id);
                adlar.Add(s.Metin("ad"));
                ekFiyat += s.Ondalik("fiyat_farki");
                secilen = true;
            }
            if (zorunlu && !secilen)
            {
                // The group's label is taken from the choices defined on the secenek.grup field,
                // and the raw group code is used when no label exists.
                var grupAdi = app.Varlik("secenek").Alanlar["grup"].Secenekler?.TryGetValue(grup, out var ad) == true ? ad : grup;
                throw new Hata("«" + urun.Metin("ad") + "» için «" + grupAdi + "» seçimi zorunludur.");
            }
        }
        // Builds text such as "Spicy, Large · Not: no onion". With only a note it becomes "Not: no
        // onion", and it is cut to 250 characters when stored.
        var secenekMetni = string.Join(", ", adlar) + (not.Length > 0 ? (adlar.Count > 0 ? " · " : string.Empty) + "Not: " + not : string.Empty);
        return new Kayit
        {
            ["urun_id"] = urunId,
            ["miktar"] = Yuvarla(miktar),
            ["birim_fiyat"] = fiyat,
            ["secenek_ids"] = idler.Count > 0 ? string.Join(",", idler) : null,
            ["secenek_metni"] = secenekMetni.Length > 0 ? Tr.AltMetin(secenekMetni, 0, 250) : null,
            ["secenek_tutari"] = Yuvarla(ekFiyat),
            ["kdv_orani"] = urun.Ondalik("kdv_orani"),
            ["ikram"] = 0L,
            ["iptal"] = 0L,
            ["istasyon"] = UrunIstasyon(app, urunId)
        };
    }
    /// <summary>Yeni adisyonu ilk kalemiyle birlikte oluşturur.</summary>
    public static long AdisyonAc(Uygulama app, Kayit ust, Kayit kalem)
    {
        // Picks the starting status from the channel type unless the caller set one.
        var tur = Kanal(app, ust.Tam("kanal_id"))?.MetinVeyaNull("tur") ?? "salon";
        if (!ust.ContainsKey("durum"))
            ust["durum"] = tur is "paket_kendi" or "platform" ? "onay_bekliyor" : "acik";
        // Varsayılan ödeme şekli: platform siparişi platformda ödenmiş, kendi paketimiz kapıda nakit.
        if (tur == "platform" && ust.Bos("paket_odeme_sekli"))
            ust["paket_odeme_sekli"] = "platform_odendi";
        if (tur == "paket_kendi" && ust.Bos("paket_odeme_sekli"))
            ust["paket_odeme_sekli"] = "kapida_nakit";
        // The order and its first line are saved together, so AdisyonOnce checks the line in the
        // same call.
        return app.Kaydet("adisyon", ust, kalemler: new[] { kalem }, kimin: KaydetSecenek.SessizSecenek);
    }
    /// <summary>Açık adisyona ürün ekler; mutfağa gönderilmemiş aynı satır varsa miktarını artırır.</summary>
    public static void KalemEkle(Uygulama app, long adisyonId, long urunId, decimal miktar, IReadOnlyCollection<long>? secenekIds = null, string not = "")
    {
        var a = app.Bul("adisyon", adisyonId);
        // Adding lines is allowed only while the order is in an open status.
        if (a == null || !AcikMi(a.Metin("durum"))) throw new Hata("Adisyon kapalı; yeni kalem eklenemez.");
        var satir = KalemHazirla(app, Kanal(app, a.Tam("kanal_id")), urunId, miktar, secenekIds ?? Array.Empty<long>(), not);
        var mevcut = app.Kalemler("adisyon", adisyonId);
        var birlesti = false;
        foreach (var s in mevcut)
        {
            // A new line is merged only into a line that is unsent, not comped, not voided, and
            // has the same product, options, note text and a price within 0.001. Anything else
            // becomes a separate line.
            if (s.Bos("mutfak_durumu") && s.Bos("ikram") && s.Bos("iptal")
                && s.Tam("urun_id") == urunId && s.Metin("secenek_ids") == satir.Metin("secenek_ids")
                && s.Metin("secenek_metni") == satir.Metin("secenek_metni") && Math.Abs(s.Ondalik("birim_fiyat") - satir.Ondalik("birim_fiyat")) < 0.001m)
            { s["miktar"] = s.Ondalik("miktar") + satir.Ondalik("miktar"); birlesti = true; break; }
        }
        if (!birlesti) mevcut.Add(satir);
        // The full line list is saved again, so AdisyonOnce sees every line and its deletion check
        // never fires for kept lines.
        KalemleriKaydet(app, adisyonId, mevcut);
    }

    // --- Mutfak / sevkiyat ---
    /// <summary>Adisyondaki gönderilmemiş kalemleri mutfağa ya da servise gönderir; gönderilen satır sayısını döndürür.</summary>
    public static int MutfagaGonder(Uygulama app, long adisyonId)
    {
        var a = app.Bul("adisyon", adisyonId);
        // Only open orders can be sent.
        if (a == null || !AcikMi(a.Metin("durum"))) throw new Hata("Adisyon kapalı.");
        var simdi = Tr.Simdi();
        var kalemler = app.Kalemler("adisyon", adisyonId);
        var n = 0;
        var mutfakAcik = false;
        foreach (var s in kalemler)
        {
            // Every unsent line that is not voided is sent. Lines already in the kitchen are left
            // alone.
            if (s.Bos("mutfak_durumu") && s.Bos("iptal"))
            {
                // Items on the "yok" station go directly to served and get a ready time; all other
                // items are marked sent.
                s["mutfak_durumu"] = s.Metin("istasyon") == "yok" ? "servis_edildi" : "gonderildi";
                s["gonderim_zamani"] = simdi;
                if (s.Metin("mutfak_durumu") == "servis_edildi") s["hazir_zamani"] = simdi;
                n++;
            }
            var d = s.Metin("mutfak_durumu");
            // Tracks whether any line still waits in the kitchen, counting lines sent earlier and
            // not only this batch.
            if (d is "gonderildi" or "hazirlaniyor" && s.Bos("iptal")) mutfakAcik = true;
        }
        // When nothing new was sent the method returns 0 and saves nothing.
        if (n == 0) return 0;
        var degisir = new Kayit();
        if (a.Bos("mutfaga_gonderim")) degisir["mutfaga_gonderim"] = simdi;
        // Pending kitchen work moves acik, onay_bekliyor or hazir to mutfakta. When everything
        // sent was served directly, onay_bekliyor moves to hazir and acik stays acik.
        if (mutfakAcik && a.Metin("durum") is "acik" or "onay_bekliyor" or "hazir") degisir["durum"] = "mutfakta";
        else if (!mutfakAcik && a.Metin("durum") == "onay_bekliyor") degisir["durum"] = "hazir";
        KalemleriKaydet(app, adisyonId, kalemler, degisir);
        // For own deliveries with a region, a minimum-basket warning follows the save. The order
        // is re-read so the recalculated ara_toplam is compared.
        if (Kanal(app, a.Tam("kanal_id"))?.Metin("tur") == "paket_kendi" && !a.Bos("bolge_id"))
        {
            var bolge = app.Bul("bolge", a.Tam("bolge_id"));
            var guncel = app.Bul("adisyon", adisyonId);
            if (bolge != null && guncel != null && guncel.Ondalik("ara_toplam") < bolge.Ondalik("min_sepet"))
                Bildir(app, "uyari", $"{bolge.Metin("ad")} bölgesi için en az sepet tutarı {Tr.ParaBicim(bolge["min_sepet"])}; bu sipariş {Tr.ParaBicim(guncel["ara_toplam"])}.");
        }
        return n;
    }
    /// <summary>Tüm kalemler hazırlandı/servis edildiyse açık adisyonu Hazır'a taşır (Gönderilmedi ise dokunmaz).</summary>
    public static void MutfakDurumGuncelle(Uygulama app, long adisyonId)
    {
        var a = app.Bul("adisyon", adisyonId);
        if (a == null) return;
        // Counts lines that are not voided and are still sent or in preparation.
        var acik = app.Db.DegerTam("SELECT COUNT(*) FROM adisyon_kalem WHERE adisyon_id = ? AND iptal = 0 AND mutfak_durumu IN ('gonderildi','hazirlaniyor')", adisyonId);
        var sessiz = new KaydetSecenek { Denetim = false, Sessiz = true };
        // No pending lines moves mutfakta to hazir. New pending lines move hazir back to mutfakta.
        // Other statuses, such as onay_bekliyor, are not touched.
        if (acik == 0 && a.Metin("durum") == "mutfakta") app.Kaydet("adisyon", new Kayit { ["durum"] = "hazir" }, adisyonId, kimin: sessiz);
        else if (acik > 0 && a.Metin("durum") == "hazir") app.Kaydet("adisyon", new Kayit { ["durum"] = "mutfakta" }, adisyonId, kimin: sessiz);
    }

    // --- PIN onaylı ikram / iptal ---
    /// <summary>PIN'i tutan, istenen görevlerden birindeki aktif personel; bulunamazsa null.</summary>
    public static Kayit? PinDogrula(Uygulama app, string pin, IReadOnlyCollection<string>? gorevler = null)
    {
        // Without a role list, PINs of managers and cashiers are accepted.
        gorevler ??= new[] { "yonetici", "kasiyer" };
        pin = (pin ?? string.Empty).Trim();
        // Empty PINs, or PINs with any non-ASCII-digit character, are rejected before any database
        // read.
        if (pin.Length == 0 || !pin.All(char.IsAsciiDigit)) return null;
        foreach (var p in app.Db.Satirlar("SELECT * FROM personel WHERE aktif = 1 AND pin_ozet IS NOT NULL"))
            if (gorevler.Contains(p.Metin("gorev")) && Kimlik.SifreDogrula(pin, p.MetinVeyaNull("pin_ozet"))) return p;
        return null;
    }
    /// <summary>Onaylayanı belirler: PIN girildiyse PIN sahibi, girilmediyse yetkili oturum kullanıcısı.</summary>
    public static Onaylayan OnaylayanBul(Uygulama app, string pin)
    {
        // When a PIN is typed it must belong to a manager or cashier, otherwise the action is
        // rejected.
        if ((pin ?? string.Empty).Trim().Length > 0)
        {
            var p = PinDogrula(app, pin!) ?? throw new Hata("PIN hatalı ya da bu PIN onay yetkisine sahip değil.");
            return new Onaylayan(p.Id, p.Metin("gorev"), p.Metin("ad_soyad"));
        }
        var rol = Rol(app);
        // Without a PIN, a manager or cashier session approves on its own. With no user, the
        // approver is named "Sistem". A null role is recorded as "yonetici".
        if (rol is "yonetici" or "kasiyer" || app.Kimlik.Kullanici == null) return new Onaylayan(PersonelId(app), rol ?? "yonetici", app.Kimlik.Kullanici?.MetinVeyaNull("ad") ?? "Sistem");
        // Any other logged-in role must supply a PIN.
        throw new Hata("Bu işlem için kasiyer ya da yönetici PIN onayı gerekir.");
    }
    /// <summary>Adisyon satırını ikram ya da iptal eder; mutfağa gitmemiş satırın iptali satırı kaldırır.</summary>
    public static string IkramIptal(Uygulama app, long adisyonId, long kalemId, string tur, string neden, string pin)
    {
        var a = app.Bul("adisyon", adisyonId);
        // Comps and voids are allowed only on open orders.
        if (a == null || !AcikMi(a.Metin("durum"))) throw new Hata("Adisyon kapalı.");
        var kalemler = app.Kalemler("adisyon", adisyonId);
        // The line is searched from the end of the list.
        var i = kalemler.FindLastIndex(r => r.Id == kalemId);
        if (i < 0) throw new Hata("Satır bulunamadı.");
        var k = kalemler[i];
        var ad = app.GorunumAdi("urun", k.Tam("urun_id"));
        // Voiding a line never sent to the kitchen just removes it, with no approval and no
        // reason.
        if (tur == "iptal" && k.Bos("mutfak_durumu"))
        {
            kalemler.RemoveAt(i);
            // Removing the only line is refused before anything is saved; the whole order must be
            // cancelled instead.
            if (kalemler.Count == 0) throw new Hata("Adisyondaki tek satır; satırı silmek yerine adisyonu iptal edin.");
            KalemleriKaydet(app, adisyonId, kalemler);
            return ad + " (gönderilmemiş) kaldırıldı.";
        }
        var onay = OnaylayanBul(app, pin);
        // The line's value is quantity times the unit price plus the option surcharge.
        var tutar = Yuvarla(k.Ondalik("miktar") * (k.Ondalik("birim_fiyat") + k.Ondalik("secenek_tutari")));
        // Only cashier approvals of comps are limited; manager approvals and voids have no daily
        // cap.
        if (tur == "ikram" && onay.Gorev == "kasiyer")
        {
            var limit = app.SektorAyarOndalik("kasiyer_ikram_limiti", 500m);
            // Sums the comp amounts this approver signed on orders created since midnight today.
            var bugunIkram = onay.Id == null ? 0m : app.Db.DegerOndalik("SELECT COALESCE(SUM(k.ikram_tutar),0) FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id WHERE k.onaylayan_id = ? AND a.siparis_zamani >= ?", onay.Id, Tr.Bugun() + " 00:00:00");
            // A limit of 0 turns the cap off. With limit 500, 420 already comped today and a 100
            // line, 520 is more than 500.009, so the comp is rejected.
            if (limit > 0 && bugunIkram + tutar > limit + 0.009m) throw new Hata("Kasiyer günlük ikram limiti (" + Tr.ParaBicim(limit) + ") aşılıyor; bugün onaylanan " + Tr.ParaBicim(bugunIkram) + ". Yönetici PIN'i girin.");
        }
        // An unknown void reason is stored as "diger".
        if (tur == "ikram") k["ikram"] = 1L; else { k["iptal"] = 1L; k["iptal_nedeni"] = IptalNedenleri.ContainsKey(neden) ? neden : "diger"; }
        k["onaylayan_id"] = onay.Id;
        KalemleriKaydet(app, adisyonId, kalemler);
        var sonuc = ad + " × " + Tr.SayiKisa(k["miktar"], 4) + " (" + Tr.ParaBicim(tutar) + ") "
            + (tur == "ikram" ? "ikram edildi" : "iptal edildi — " + Etiketi(IptalNedenleri, neden, "Diğer") + ", mutfağa gönderilmişti") + "; onaylayan: " + onay.Ad;
        // Writes a log entry for the order with the product, amount, reason and approver.
        app.KayitEkle(tur, "adisyon", adisyonId, a.Metin("no") + " — " + sonuc);
        return sonuc;
    }

    // --- Masa taşı / birleştir ---
    public static long MasaTasi(Uygulama app, long adisyonId, long hedefMasa)
    {
        // Moves an order to another table. If that table already has an open order, the two are
        // merged and the id of the order that remains is returned.
        var a = app.Bul("adisyon", adisyonId);
        if (a == null || !AcikMi(a.Metin("durum"))) throw new Hata("Adisyon kapalı.");
        if (a.Tam("masa_id") == hedefMasa) throw new Hata("Adisyon zaten bu masada.");
        // The target table must exist.
        var hedef = app.Bul("masa", hedefMasa) ?? throw new Hata("Hedef masa bulunamadı.");
        var acikOrada = MasaAcikAdisyon(app, hedefMasa);
        if (acikOrada is null)
        {
            // An empty target table only gets a new masa_id. AdisyonOnce then refuses the move if
            // the target table is closed.
            app.Kaydet("adisyon", new Kayit { ["masa_id"] = hedefMasa }, adisyonId, kimin: KaydetSecenek.SessizSecenek);
            return adisyonId;
        }
        // Birleştir: kalemleri/tahsilatları hedef masadaki adisyona taşı, diğerini kapat.
        var kabulId = acikOrada.Id;
        // Lines and payments are repointed in SQL. The cache is cleared next, so later reads see
        // the new owner.
        app.Db.Sorgu("UPDATE adisyon_kalem SET adisyon_id = ? WHERE adisyon_id = ?", kabulId, adisyonId);
        app.Db.Sorgu("UPDATE odeme SET adisyon_id = ? WHERE adisyon_id = ?", kabulId, adisyonId);
        app.Motor.OnbellekTemizle();
        // The emptied source order is closed with its amount fields zeroed and a merge note.
        // Zeroing odenen keeps it from still showing the moved payments.
        app.Kaydet("adisyon", new Kayit
        {
            ["ara_toplam"] = 0m, ["ikram_tutari"] = 0m, ["iptal_tutari"] = 0m, ["kdv_brut"] = 0m,
            ["odenen"] = 0m, ["indirim_orani"] = 0m, ["indirim_elle"] = 0m, ["durum"] = "kapandi",
            ["musteri_notu"] = (a.Metin("musteri_notu") + " " + hedef.Metin("ad") + " masasındaki " + acikOrada.Metin("no") + " adisyonu ile birleştirildi.").Trim()
        }, adisyonId, kimin: KaydetSecenek.SessizSecenek);
        // The target's lines are saved again with the head counts added, so its formulas and line
        // hooks run over the merged set.
        KalemleriKaydet(app, kabulId, app.Kalemler("adisyon", kabulId), new Kayit { ["kisi_sayisi"] = acikOrada.Tam("kisi_sayisi") + a.Tam("kisi_sayisi") });
        // The paid total of the receiving order is rebuilt from the moved payments, which may also
        // close it.
        AdisyonOdemeYenile(app, kabulId);
        return kabulId;
    }

    // --- Kanal bazında satış özeti ---
    public static List<KanalOzeti> KanalOzet(Uygulama app, string bas, string bit)
    {
        // Groups closed orders by channel. Both ends of the date range are whole days.
        var ham = app.Db.Satirlar("SELECT kanal_id, COUNT(*) AS n, COALESCE(SUM(toplam),0) AS brut, COALESCE(SUM(kdv_tutari),0) AS kdv, COALESCE(SUM(platform_komisyon),0) AS kom, COALESCE(SUM(recete_maliyeti),0) AS mal, COALESCE(SUM(kurye_ucreti),0) AS kurye FROM adisyon WHERE durum = 'kapandi' AND kapanis_zamani >= ? AND kapanis_zamani <= ? GROUP BY kanal_id",
            bas + " 00:00:00", bit + " 23:59:59");
        var sonuc = new List<KanalOzeti>();
        foreach (var s in ham)
        {
            var kanal = Kanal(app, s.Tam("kanal_id"));
            var brut = s.Ondalik("brut");
            var kom = s.Ondalik("kom");
            var mal = s.Ondalik("mal");
            var kurye = s.Ondalik("kurye");
            // Net revenue is gross minus VAT minus platform commission.
            var net = brut - s.Ondalik("kdv") - kom;
            sonuc.Add(new KanalOzeti
            {
                Kanal = kanal,
                Ad = kanal?.MetinVeyaNull("ad") ?? "—",
                Tur = kanal?.MetinVeyaNull("tur") ?? "salon",
                Adet = s.Tam("n"),
                Brut = brut,
                Kdv = s.Ondalik("kdv"),
                Komisyon = kom,
                Net = net,
                Maliyet = mal,
                Kurye = kurye,
                Kar = net - mal - kurye
            });
        }
        // Channels are listed from highest gross sales down.
        return sonuc.OrderByDescending(x => x.Brut).ToList();
    }
    /// <summary>Platform siparişlerinin belirtilen oranı kendi paket kanalına kayarsa kazanılacak komisyonu hesaplar.</summary>
    public static KaymaSonucu KaymaHesabi(Uygulama app, IEnumerable<KanalOzeti> ozet, decimal oran)
    {
        // Estimates the commission saved if a percentage of platform orders moved to the
        // restaurant's own delivery.
        decimal komisyon = 0;
        long platformAdet = 0, platformKuryeli = 0, kendiAdet = 0;
        decimal kurye = 0;
        foreach (var s in ozet)
        {
            if (s.Tur == "platform")
            {
                komisyon += s.Komisyon;
                platformAdet += s.Adet;
                // Platform orders where the platform supplied the courier would need the
                // restaurant's own courier after the move, so their count is kept apart.
                if (s.Kanal != null && !s.Kanal.Bos("kurye_platformdan")) platformKuryeli += s.Adet;
            }
            else if (s.Tur == "paket_kendi")
            {
                kendiAdet += s.Adet;
                kurye += s.Kurye;
            }
        }
        // The average courier cost comes from own deliveries in the summary. Without any, it falls
        // back to the mean per-package rate of active couriers.
        var ortKurye = kendiAdet > 0 ? kurye / kendiAdet : app.Db.DegerOndalik("SELECT COALESCE(AVG(paket_basi_ucret),0) FROM personel WHERE gorev = 'kurye' AND aktif = 1");
        // Commission 10,000, 200 platform-courier orders and an average courier cost of 40 give
        // 10,000 − 8,000 = 2,000; at a 25% shift that is a gain of 500.
        var kazanc = oran / 100 * (komisyon - platformKuryeli * ortKurye);
        var toplam = platformAdet + kendiAdet;
        // The own-delivery share is a percentage to one decimal. A negative gain is shown as 0.
        return new KaymaSonucu(Yuvarla(komisyon), platformAdet, kendiAdet, toplam > 0 ? Yuvarla((decimal)kendiAdet / toplam * 100, 1) : 0m, Yuvarla(ortKurye), Yuvarla(Math.Max(0, kazanc)), oran);
    }

    // --- Ürün satış (menü mühendisliği) ---
    public static UrunSatisSonucu UrunSatis(Uygulama app, string bas, string bit)
    {
        // Per product over closed orders in the range. Unit counts and costs leave out voided and
        // comped lines, ciro adds up k.tutar for every line, and comped units are counted apart.
        var s = app.Db.Satirlar(
            "SELECT k.urun_id, COALESCE(SUM(CASE WHEN k.iptal = 0 AND k.ikram = 0 THEN k.miktar ELSE 0 END),0) AS adet, COALESCE(SUM(CASE WHEN k.ikram = 1 AND k.iptal = 0 THEN k.miktar ELSE 0 END),0) AS ikram_adet," +
            " COALESCE(SUM(k.tutar),0) AS ciro, COALESCE(SUM(k.kdv_tutar),0) AS kdv, COALESCE(SUM(CASE WHEN k.iptal = 0 AND k.ikram = 0 THEN k.miktar * COALESCE(k.birim_maliyet,0) ELSE 0 END),0) AS maliyet " +
            "FROM adisyon_kalem k JOIN adisyon a ON a.id = k.adisyon_id WHERE a.durum = 'kapandi' AND a.kapanis_zamani >= ? AND a.kapanis_zamani <= ? GROUP BY k.urun_id",
            bas + " 00:00:00", bit + " 23:59:59");
        var satirlar = new List<UrunSatisSatiri>();
        decimal toplamAdet = 0, toplamKatki = 0;
        foreach (var x in s)
        {
            var adet = x.Ondalik("adet");
            // Products with no paid units are skipped; this also avoids dividing by zero in the
            // unit contribution.
            if (adet <= 0) continue;
            var net = x.Ondalik("ciro") - x.Ondalik("kdv");
            var katki = net - x.Ondalik("maliyet");
            satirlar.Add(new UrunSatisSatiri
            {
                UrunId = x.Tam("urun_id"),
                Ad = app.GorunumAdi("urun", x.Tam("urun_id")),
                Adet = adet,
                IkramAdet = x.Ondalik("ikram_adet"),
                Ciro = x.Ondalik("ciro"),
                Net = net,
                Maliyet = x.Ondalik("maliyet"),
                Katki = katki,
                BirimKatki = katki / adet,
                MaliyetOrani = net > 0 ? x.Ondalik("maliyet") / net * 100 : 0
            });
            toplamAdet += adet;
            toplamKatki += katki;
        }
        var n = satirlar.Count;
        // The popularity threshold is 70% of an equal share. With 4 products, a product needs at
        // least 0.7 / 4 = 17.5% of all units.
        var esikAdet = n > 0 ? 0.7m / n : 0m;
        // The contribution threshold is the unit-weighted average contribution across all listed
        // products.
        var esikKatki = toplamAdet > 0 ? toplamKatki / toplamAdet : 0m;
        foreach (var u in satirlar)
        {
            u.Pay = toplamAdet > 0 ? u.Adet / toplamAdet : 0;
            var cok = u.Pay >= esikAdet;
            var kar = u.BirimKatki >= esikKatki;
            // High share and high unit contribution gives yildiz, high share only gives at, high
            // contribution only gives bulmaca, and neither gives kopek.
            u.Sinif = cok ? kar ? "yildiz" : "at" : kar ? "bulmaca" : "kopek";
        }
        // Rows are returned by units sold, highest first, together with both thresholds.
        return new UrunSatisSonucu(satirlar.OrderByDescending(x => x.Adet).ToList(), esikAdet, esikKatki);
    }

    // --- Yönetici PIN'i ile çalıştırma ---
    /// <summary>PIN girildiyse yönetici PIN'ini doğrular ve işlemi yönetici onayıyla çalıştırır; onay işlem bitince kalkar.</summary>
    public static T PinIle<T>(Uygulama app, string pin, Func<T> fn)
    {
        // Only a typed and valid manager PIN raises approval. An empty PIN runs the action with
        // approval explicitly off.
        var onay = false;
        if ((pin ?? string.Empty).Trim().Length > 0)
        {
            // A wrong PIN throws before the action runs.
            if (PinDogrula(app, pin!, new[] { "yonetici" }) == null) throw new Hata("Yönetici PIN'i hatalı.");
            onay = true;
        }
        // The flag is thread-local, so Yetkili sees it only in code running on this thread during
        // fn.
        Bayrak("yonetici_onay", onay);
        try { return fn(); }
        finally { Bayrak("yonetici_onay", false); }
    }
    private static string? BosIseNull(string? s)
    {
        // Blank text and a literal "0" both become null.
        var t = (s ?? string.Empty).Trim();
        return t.Length != 0 && t != "0" ? t : null;
    }
    private static long? SifirIseNull(object? x)
    {
        // A value that converts to 0 becomes null, which clears an optional link.
        var id = Cevir.Tam(x);
        return id == 0 ? null : id;
    }

    // --- Adisyon ekranı işlemleri ---
    /// <summary>Adisyon ekranındaki bir işlemi (ekle, gönder, ikram/iptal, indirim, ödeme, taşı, böl...) yürütür.</summary>
    public static PosSonucu PosIslem(Uygulama app, Kayit p, Kayit? adisyon, PosBaglami baglam)
    {
        // Runs one command from the order screen and returns the message, the order to show, a
        // redraw hint and an optional slip to print.
        var (islem, arg, arg2) = Komut(p);
        var aid = adisyon?.Id ?? 0L;
        var sonuc = new PosSonucu { Adisyon = aid == 0 ? null : aid };
        // Every command except adding a product needs an existing order that is still open.
        if (islem is not ("ekle" or "hizli"))
        {
            if (adisyon == null) throw new Hata("Adisyon bulunamadı.");
            if (!AcikMi(adisyon.Metin("durum"))) throw new Hata("Bu adisyon kapanmış; değişiklik yapılamaz.");
        }
        switch (islem)
        {
            case "ekle":
            case "hizli":
            {
                var urunId = Cevir.Tam(p["urun_id"]);
                if (urunId == 0) throw new Hata("Ürün seçin.");
                // The quantity defaults to 1 and never goes below 0.01.
                var miktar = Math.Max(0.01m, Sayi(p["miktar"] ?? 1, 1m));
                var secenekler = IdListesi(p["secenek"]);
                var notMetni = Tr.AltMetin(p.Metin("not").Trim(), 0, 120);
                // A table typed in the request wins over the screen's current table.
                var girilenMasa = Cevir.Tam(p["masa"]);
                var masa = girilenMasa != 0 ? girilenMasa : baglam.Masa;
                // Adding to a table with no order in hand joins that table's open order, if it has
                // one.
                if (aid == 0 && masa != 0) aid = MasaAcikAdisyon(app, masa)?.Id ?? 0L;
                if (aid != 0) KalemEkle(app, aid, urunId, miktar, secenekler, notMetni);
                else
                {
                    // A request without a table uses the screen's chosen channel for new orders. A
                    // table request uses the oldest active salon channel.
                    var kanalId = masa == 0 ? baglam.YeniKanal : KanalId(app, "salon") ?? 0L;
                    var kanal = Kanal(app, kanalId) ?? throw new Hata("Satış kanalı bulunamadı; önce Tanımlar › Satış kanalları ekranında kanal tanımlayın.");
                    var ust = new Kayit
                    {
                        ["kanal_id"] = kanalId,
                        ["masa_id"] = masa != 0 ? masa : null,
                        ["musteri_id"] = baglam.Musteri != 0 ? baglam.Musteri : null,
                        ["platform_siparis_no"] = BosIseNull(baglam.PlatformNo),
                        ["kisi_sayisi"] = masa != 0 ? Math.Max(1L, Cevir.Tam(p["kisi"] ?? 1)) : null
                    };
                    // The line is prepared and checked before the order exists, then both are
                    // saved together.
                    aid = AdisyonAc(app, ust, KalemHazirla(app, kanal, urunId, miktar, secenekler, notMetni));
                }
                if (islem == "hizli")
                {
                    // The quick-add command sends the order to the kitchen at once and asks the
                    // screen to redraw.
                    MutfagaGonder(app, aid);
                    sonuc.Plan = true;
                }
                sonuc.Adisyon = aid;
                sonuc.Mesaj = Tr.SayiKisa(miktar, 4) + " × " + app.GorunumAdi("urun", urunId) + " eklendi" + (islem == "hizli" ? " ve gönderildi." : ".");
                return sonuc;
            }
            case "adet":
            case "sil":
            {
                // Adjusts or removes one unsent line by id.
                var kalemId = Cevir.Tam(arg);
                var kalemler = app.Kalemler("adisyon", aid);
                foreach (var s in kalemler.ToList())
                {
                    if (s.Id != kalemId) continue;
                    // Lines already sent to the kitchen cannot be changed or removed here; they
                    // must be voided with approval.
                    if (!s.Bos("mutfak_durumu")) throw new Hata("Mutfağa gönderilmiş satır değiştirilemez; yeni satır ekleyin ya da PIN onaylı iptal yapın.");
                    // "adet" adds the whole-number delta in the second argument, and "sil" drops
                    // the line. Going from 2 with a delta of −2 leaves 0, so the line is removed.
                    var yeniMiktar = islem == "sil" ? 0m : s.Ondalik("miktar") + Cevir.Tam(arg2);
                    if (yeniMiktar <= 0.001m) kalemler.Remove(s);
                    else s["miktar"] = yeniMiktar;
                }
                if (kalemler.Count == 0)
                {
                    // Deleting the last line deletes the order, unless money has already been
                    // taken on it.
                    if (adisyon!.Ondalik("odenen") > 0) throw new Hata("Tahsilatı olan adisyonun son satırı silinemez.");
                    app.Sil("adisyon", aid);
                    sonuc.Adisyon = null;
                    sonuc.Plan = true;
                    sonuc.Mesaj = "Adisyon boşaldı ve kaldırıldı.";
                }
                else KalemleriKaydet(app, aid, kalemler);
                return sonuc;
            }
            case "gonder":
            {
                var n = MutfagaGonder(app, aid);
                sonuc.Mesaj = n > 0 ? n + " satır mutfağa gönderildi." : "Gönderilecek yeni satır yok.";
                // A print of the kitchen slip is requested only when something was sent.
                sonuc.Fis = n > 0 ? "mutfak" : null;
                return sonuc;
            }
            case "onay":
                // Anything other than "iptal" is handled as a comp, and a missing reason becomes
                // "diger".
                sonuc.Mesaj = IkramIptal(app, aid, Cevir.Tam(p["kalem_id"]), p.Metin("tur") == "iptal" ? "iptal" : "ikram", p.MetinVeyaNull("neden") ?? "diger", p.Metin("pin"));
                return sonuc;
            case "indirim":
            {
                // The rate is kept between 0 and 100, and the fixed amount is kept at 0 or more.
                var oran = Math.Max(0m, Math.Min(100m, Sayi(p["oran"] ?? 0, 0m)));
                var tutar = Math.Max(0m, Sayi(p["tutar"] ?? 0, 0m));
                var araToplam = adisyon!.Ondalik("ara_toplam");
                // The fixed amount is turned into a percentage of the subtotal and added to the
                // rate. On a subtotal of 400, 5% plus 40 gives 5 + 10 = 15%.
                var toplamOran = araToplam > 0 ? oran + tutar / araToplam * 100 : 0m;
                var onaylayan = app.Kimlik.Kullanici?.MetinVeyaNull("ad") ?? "Sistem";
                // Waiters may discount only up to the configured ceiling, 10% by default. Above it
                // a manager or cashier must approve, by session or by PIN.
                if (Rol(app) is not ("yonetici" or "kasiyer") && toplamOran > app.SektorAyarOndalik("max_garson_indirim", 10m) + 0.001m)
                    onaylayan = OnaylayanBul(app, p.Metin("pin")).Ad;
                app.Kaydet("adisyon", new Kayit { ["indirim_orani"] = oran, ["indirim_elle"] = tutar }, aid, null, KaydetSecenek.SessizSecenek);
                // The discount and its approver are written to the order's log.
                app.KayitEkle("indirim", "adisyon", aid, adisyon.Metin("no") + " — indirim %" + Tr.SayiKisa(oran, 4) + " + " + Tr.ParaBicim(tutar) + " (onay: " + onaylayan + ")");
                sonuc.Mesaj = "İndirim uygulandı.";
                return sonuc;
            }
            case "odeme":
            {
                var tutar = Yuvarla(Sayi(p["tutar"] ?? 0, 0m));
                // A request with no method pays in cash.
                var yontem = p["yontem"] == null ? "nakit" : p.Metin("yontem");
                // Only known methods are accepted. Credit collections are not order payments.
                if (!Yontemler.ContainsKey(yontem) || yontem == "veresiye_tahsilat") throw new Hata("Ödeme yöntemi geçersiz.");
                // The payment is saved under PinIle, so a manager PIN can lift the limits
                // OdemeOnce enforces through Yetkili, such as closed shifts and the credit limit.
                PinIle(app, p.Metin("pin"), () => app.Kaydet("odeme", new Kayit
                {
                    ["adisyon_id"] = aid,
                    ["tutar"] = tutar,
                    ["yontem"] = yontem,
                    ["yemek_karti_markasi"] = BosIseNull(p.Metin("marka")),
                    ["bahsis"] = Math.Max(0m, Sayi(p["bahsis"] ?? 0, 0m)),
                    ["musteri_id"] = SifirIseNull(p["musteri_id"])
                }, null, null, KaydetSecenek.SessizSecenek));
                // The order is re-read, because the payment may have closed it.
                var guncel = app.Bul("adisyon", aid)!;
                sonuc.Mesaj = Tr.ParaBicim(tutar) + " tahsil edildi (" + Yontemler[yontem] + ")." + (guncel.Metin("durum") == "kapandi" ? " Adisyon kapandı." : " Kalan: " + Tr.ParaBicim(guncel["kalan"]) + ".");
                // Only table orders ask the screen to redraw after closing.
                if (guncel.Metin("durum") == "kapandi") sonuc.Plan = !guncel.Bos("masa_id");
                return sonuc;
            }
            case "veresiye":
            {
                var musteriId = Cevir.Tam(p["musteri_id"]);
                if (musteriId == 0) throw new Hata("Veresiye için müşteri seçin.");
                // The whole remaining balance is moved to the customer's credit.
                var kalan = Yuvarla(adisyon!.Ondalik("kalan"));
                if (kalan <= 0) throw new Hata("Kalan tutar yok.");
                PinIle(app, p.Metin("pin"), () =>
                {
                    // The customer is attached to the order first, so the order and its credit
                    // payment point at the same customer.
                    if (adisyon.Bos("musteri_id")) app.Kaydet("adisyon", new Kayit { ["musteri_id"] = musteriId }, aid, null, KaydetSecenek.SessizSecenek);
                    return app.Kaydet("odeme", new Kayit
                    {
                        ["adisyon_id"] = aid,
                        ["tutar"] = kalan,
                        ["yontem"] = "veresiye",
                        ["musteri_id"] = musteriId,
                        ["aciklama"] = "Masa hesabı veresiyeye aktarıldı"
                    }, null, null, KaydetSecenek.SessizSecenek);
                });
                var guncel = app.Bul("adisyon", aid)!;
                sonuc.Mesaj = Tr.ParaBicim(kalan) + " " + app.GorunumAdi("musteri", musteriId) + " hesabına veresiye yazıldı.";
                sonuc.Plan = guncel.Metin("durum") == "kapandi" && !guncel.Bos("masa_id");
                return sonuc;
            }
            case "kapat":
                // Closing by hand is allowed only when less than one cent remains.
                if (adisyon!.Ondalik("kalan") > 0.009m) throw new Hata("Kalan tutar var; önce tahsil edin.");
                app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi" }, aid, null, KaydetSecenek.SessizSecenek);
                sonuc.Plan = !adisyon.Bos("masa_id");
                sonuc.Mesaj = "Adisyon kapatıldı.";
                return sonuc;
            case "hesap":
                if (adisyon!.Bos("masa_id")) throw new Hata("Hesap isteme yalnızca masa adisyonunda kullanılır.");
                // Marks the table as having asked for the bill. MasaDurum keeps this mark for as
                // long as the table has an open order.
                app.Kaydet("masa", new Kayit { ["durum"] = "hesap_istendi" }, adisyon.Tam("masa_id"), null, new KaydetSecenek { Denetim = false, Sessiz = true });
                sonuc.Mesaj = "Masa «hesap istendi» olarak işaretlendi.";
                sonuc.Fis = "hesap";
                return sonuc;
            case "tasi":
            {
                // MasaTasi returns the same id after a plain move and the receiving order's id
                // after a merge, which picks the message below.
                var yeniId = MasaTasi(app, aid, Cevir.Tam(p["hedef_masa"]));
                sonuc.Adisyon = yeniId;
                sonuc.Mesaj = yeniId == aid ? "Adisyon yeni masaya taşındı." : "Masalar birleştirildi.";
                return sonuc;
            }
            case "bilgi":
            {
                // Values that are zero or blank are stored as null, so this form can also clear
                // fields.
                var bilgi = new Kayit
                {
                    ["kisi_sayisi"] = SifirIseNull(p["kisi_sayisi"]),
                    ["garson_id"] = SifirIseNull(p["garson_id"]),
                    ["musteri_id"] = SifirIseNull(p["musteri_id"]),
                    ["musteri_notu"] = BosIseNull(p.Metin("musteri_notu"))
                };
                // Delivery fields are accepted only for orders without a table.
                if (adisyon!.Bos("masa_id"))
                {
                    bilgi["teslim_adresi"] = BosIseNull(p.Metin("teslim_adresi"));
                    bilgi["bolge_id"] = SifirIseNull(p["bolge_id"]);
                    bilgi["platform_siparis_no"] = BosIseNull(p.Metin("platform_siparis_no"));
                    var odemeSekli = p.Metin("paket_odeme_sekli");
                    // An unknown payment mode is stored as null.
                    bilgi["paket_odeme_sekli"] = PaketOdeme.ContainsKey(odemeSekli) ? odemeSekli : null;
                }
                app.Kaydet("adisyon", bilgi, aid, null, KaydetSecenek.SessizSecenek);
                sonuc.Mesaj = "Adisyon bilgileri güncellendi.";
                return sonuc;
            }
            case "iptal_et":
            {
                // Cancelling always needs an approver, by PIN or by a manager or cashier session.
                var onay = OnaylayanBul(app, p.Metin("pin"));
                // The reason is trimmed and cut to 150 characters, and the approver's name is
                // added after it.
                var neden = Tr.AltMetin(p.Metin("neden").Trim(), 0, 150);
                if (neden.Length == 0 || neden == "0") neden = "Belirtilmedi";
                app.Kaydet("adisyon", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = neden + " (onay: " + onay.Ad + ")" }, aid, null, KaydetSecenek.SessizSecenek);
                sonuc.Adisyon = null;
                sonuc.Plan = true;
                sonuc.Mesaj = adisyon!.Metin("no") + " iptal edildi.";
                return sonuc;
            }
            case "bol":
            {
                // Computes one guest's share of the bill without saving anything.
                var ids = IdListesi(p["kalem"]);
                if (ids.Count == 0) throw new Hata("Payını hesaplamak için en az bir satır işaretleyin.");
                var secili = app.Kalemler("adisyon", aid).Where(r => ids.Contains(r.Id)).Sum(r => r.Ondalik("tutar"));
                var araToplam = adisyon!.Ondalik("ara_toplam");
                // The order discount is spread over the lines in proportion. Subtotal 500 with a
                // 50 discount gives a factor of 0.9, so lines worth 200 owe 180.
                var carpan = araToplam > 0 ? Math.Max(0m, araToplam - adisyon.Ondalik("indirim_tutari")) / araToplam : 1m;
                // The share never exceeds what is still unpaid.
                var pay = Math.Min(Yuvarla(secili * carpan), Yuvarla(adisyon.Ondalik("kalan")));
                sonuc.Ek["tutar"] = Tr.SayiKisa(pay, 2);
                sonuc.Mesaj = "Seçili satırların payı " + Tr.ParaBicim(pay) + " (indirim dağıtıldı). Ödeme yöntemini seçip tahsil edin.";
                return sonuc;
            }
            default:
                throw new Hata("Bilinmeyen işlem.");
        }
    }

    // --- Paket siparişleri ---
    /// <summary>Eski paket siparişini, iptal ve ikram dışındaki satırlarıyla yeni adisyon olarak tekrarlar.</summary>
    public static long PaketTekrarla(Uygulama app, long adisyonId)
    {
        // Creates a new order from an old delivery order's lines, at today's prices and options.
        var a = app.Bul("adisyon", adisyonId) ?? throw new Hata("Sipariş bulunamadı.");
        var kanal = Kanal(app, a.Tam("kanal_id"));
        // A channel that is gone or inactive blocks the repeat.
        if (kanal == null || kanal.Bos("aktif")) throw new Hata("Siparişin kanalı artık aktif değil.");
        var kalemler = new List<Kayit>();
        foreach (var s in app.Kalemler("adisyon", adisyonId))
            if (s.Bos("iptal") && s.Bos("ikram"))
                kalemler.Add(KalemHazirla(app, kanal, s.Tam("urun_id"), s.Ondalik("miktar"), Idler(s["secenek_ids"])));
        if (kalemler.Count == 0) throw new Hata("Tekrarlanacak satır yok.");
        // The first line opens the order, and the rest are appended in one save.
        var ilk = kalemler[0];
        kalemler.RemoveAt(0);
        var yeniId = AdisyonAc(app, new Kayit
        {
            ["kanal_id"] = a.Tam("kanal_id"),
            ["musteri_id"] = a["musteri_id"],
            ["bolge_id"] = a["bolge_id"],
            ["teslim_adresi"] = a["teslim_adresi"],
            ["paket_odeme_sekli"] = a["paket_odeme_sekli"],
            ["musteri_notu"] = "Tekrar sipariş (" + a.Metin("no") + ")"
        }, ilk);
        // The new order's saved lines are re-read and the remaining lines added, so the first line
        // is not lost.
        if (kalemler.Count > 0) KalemleriKaydet(app, yeniId, app.Kalemler("adisyon", yeniId).Concat(kalemler));
        return yeniId;
    }
    /// <summary>Paketi teslim edildi yapar; kalan tutar varsa teslimde tahsil eder.</summary>
    public static void PaketTeslim(Uygulama app, long adisyonId, string yontem)
    {
        var a = app.Bul("adisyon", adisyonId);
        if (a == null || !AcikMi(a.Metin("durum"))) throw new Hata("Sipariş bulunamadı ya da kapanmış.");
        // The status is set to delivered first, so AdisyonOdemeYenile may close the order once it
        // is paid.
        if (a.Metin("durum") != "teslim_edildi")
            app.Kaydet("adisyon", new Kayit { ["durum"] = "teslim_edildi" }, adisyonId, null, KaydetSecenek.SessizSecenek);
        // The order is re-read after the save to get the recalculated balance.
        a = app.Bul("adisyon", adisyonId)!;
        var kalan = Yuvarla(a.Ondalik("kalan"));
        if (kalan > 0.009m)
        {
            // An invalid method falls back to cash.
            if (!Yontemler.ContainsKey(yontem) || yontem == "veresiye_tahsilat") yontem = "nakit";
            // A credit payment needs a customer on the order.
            if (yontem == "veresiye" && a.Bos("musteri_id")) throw new Hata("Veresiye için siparişte müşteri olmalı.");
            app.Kaydet("odeme", new Kayit
            {
                ["adisyon_id"] = adisyonId,
                ["tutar"] = kalan,
                ["yontem"] = yontem,
                ["alan_id"] = SifirIseNull(a["kurye_id"]),
                ["aciklama"] = "Teslimde tahsilat"
            }, null, null, KaydetSecenek.SessizSecenek);
            return;
        }
        // With nothing left to collect, only the paid total and a possible close are refreshed.
        AdisyonOdemeYenile(app, adisyonId);
    }
    /// <summary>Paket ödeme şeklinden tahsilat yöntemi.</summary>
    public static string PaketYontem(string? odemeSekli) => odemeSekli switch
    {
        "kapida_kart" => "kredi_karti",
        "online" => "online",
        "platform_odendi" => "platform",
        "veresiye" => "veresiye",
        _ => "nakit"
    };
    /// <summary>Paket ekranı işlemleri; kurye kipinde yalnızca kendisine atanmış paketi yola çıkarabilir ya da teslim edebilir.</summary>
    public static PaketSonucu PaketIslem(Uygulama app, Kayit p, bool kuryeModu)
    {
        var (islem, arg, _) = Komut(p);
        var id = Cevir.Tam(arg);
        // In courier mode the session's staff record is the courier.
        var kurye = kuryeModu ? PersonelId(app) : null;
        var a = id != 0 ? app.Bul("adisyon", id) : null;
        if (kuryeModu)
        {
            // Couriers may only set packages on the road or delivered, and only packages assigned
            // to them.
            if (islem is not ("yoldayim" or "teslim")) throw new Hata("Bu işlem için yetkiniz yok.");
            if (a == null || kurye == null || a.Tam("kurye_id") != kurye.Value) throw new Hata("Bu paket size atanmamış.");
        }
        switch (islem)
        {
            case "gonder":
            {
                if (a == null) throw new Hata("Sipariş bulunamadı.");
                var n = MutfagaGonder(app, id);
                return new PaketSonucu(Etiket(app, a) + (n > 0 ? " mutfağa gönderildi." : ": gönderilecek yeni satır yok."), null, null);
            }
            case "hazir":
                if (a == null) throw new Hata("Sipariş bulunamadı.");
                // Marks every pending kitchen line ready in one SQL update, then moves the order
                // to hazir. The cache is cleared in between, so the save sees the updated lines.
                app.Db.Sorgu("UPDATE adisyon_kalem SET mutfak_durumu = 'hazir', hazir_zamani = ? WHERE adisyon_id = ? AND iptal = 0 AND mutfak_durumu IN ('gonderildi','hazirlaniyor')", Tr.Simdi(), id);
                app.Motor.OnbellekTemizle();
                app.Kaydet("adisyon", new Kayit { ["durum"] = "hazir" }, id, null, KaydetSecenek.SessizSecenek);
                return new PaketSonucu(Etiket(app, a) + " hazır.", null, null);
            case "yola":
            {
                var kuryeId = Cevir.Tam(p["kurye_id"]);
                var ids = IdListesi(p["ids"]);
                if (kuryeId == 0 || ids.Count == 0) throw new Hata("Yola çıkarmak için paket(ler)i işaretleyip kurye seçin.");
                var etiketler = new List<string>();
                // Packages that are not ready or in the kitchen are skipped silently; the message
                // lists only those sent out.
                foreach (var pid in ids)
                {
                    var paket = app.Bul("adisyon", pid);
                    if (paket != null && paket.Metin("durum") is "hazir" or "mutfakta")
                    {
                        // AdisyonOnce requires a courier for yolda, so the courier and the status
                        // are saved together.
                        app.Kaydet("adisyon", new Kayit { ["kurye_id"] = kuryeId, ["durum"] = "yolda" }, pid, null, KaydetSecenek.SessizSecenek);
                        etiketler.Add(Etiket(app, paket));
                    }
                }
                return new PaketSonucu(string.Join(", ", etiketler) + " → " + app.GorunumAdi("personel", kuryeId) + " ile yola çıktı.", null, null);
            }
            case "yoldayim":
                // A courier may set out only with a package already marked ready.
                if (a == null || a.Metin("durum") != "hazir") throw new Hata("Paket hazır durumda değil.");
                app.Kaydet("adisyon", new Kayit { ["durum"] = "yolda" }, id, null, KaydetSecenek.SessizSecenek);
                return new PaketSonucu(Etiket(app, a) + " yolda.", null, null);
            case "teslim":
            {
                if (a == null) throw new Hata("Sipariş bulunamadı.");
                // Without a method in the request, the order's delivery payment mode decides it,
                // through PaketYontem.
                var yontem = p["yontem"] == null ? PaketYontem(a.MetinVeyaNull("paket_odeme_sekli")) : p.Metin("yontem");
                PaketTeslim(app, id, yontem);
                var guncel = app.Bul("adisyon", id)!;
                return new PaketSonucu(Etiket(app, a) + " teslim edildi" + (guncel.Metin("durum") == "kapandi" ? " ve kapandı." : "."), null, null);
            }
            case "tekrarla":
            {
                var yeniId = PaketTekrarla(app, id);
                // Sends the screen to the order screen with the new order selected, so it can be
                // checked before sending.
                return new PaketSonucu("Sipariş tekrarlandı; kontrol edip mutfağa gönderin.", "pos", new Dictionary<string, string>(StringComparer.Ordinal) { ["adisyon"] = yeniId.ToString(Inv) });
            }
            case "musteri_ekle":
            {
                // Saves a new customer. Missing consent checkboxes are stored as 0.
                var musteriId = app.Kaydet("musteri", new Kayit
                {
                    ["ad_soyad"] = p.Metin("ad_soyad").Trim(),
                    ["telefon"] = p.Metin("telefon").Trim(),
                    ["adres"] = BosIseNull(p.Metin("adres")),
                    ["adres_tarifi"] = BosIseNull(p.Metin("adres_tarifi")),
                    ["bolge_id"] = SifirIseNull(p["bolge_id"]),
                    ["kvkk_aydinlatma"] = !p.Bos("kvkk") ? 1L : 0L,
                    ["ticari_ileti_izni"] = !p.Bos("izin") ? 1L : 0L
                }, null, null, KaydetSecenek.SessizSecenek);
                // Returns the stored phone number, so the delivery screen can look up the new
                // customer.
                return new PaketSonucu("Müşteri kaydedildi.", "paket", new Dictionary<string, string>(StringComparer.Ordinal) { ["tel"] = app.Bul("musteri", musteriId)?.Metin("telefon")! });
            }
            default:
                throw new Hata("Bilinmeyen işlem.");
        }
    }

    // --- Mutfak ekranı işlemleri ---
    public static string MutfakIslem(Uygulama app, Kayit p)
    {
        var (islem, arg, arg2) = Komut(p);
        var id = Cevir.Tam(arg);
        var simdi = Tr.Simdi();
        switch (islem)
        {
            case "basla":
            case "hazir":
            case "gordum":
            {
                // Commands for a single line: start, ready, or "seen", which marks the line
                // served.
                var kalem = app.Db.Satir("SELECT * FROM adisyon_kalem WHERE id = ?", id) ?? throw new Hata("Satır bulunamadı.");
                var degisir = islem switch
                {
                    "basla" => new Kayit { ["mutfak_durumu"] = "hazirlaniyor" },
                    "hazir" => new Kayit { ["mutfak_durumu"] = "hazir", ["hazir_zamani"] = simdi },
                    _ => new Kayit { ["mutfak_durumu"] = "servis_edildi" }
                };
                // The line is written directly, without a full order save, so the order status is
                // re-derived right after.
                app.Db.Guncelle("adisyon_kalem", degisir, id);
                app.Motor.OnbellekTemizle();
                MutfakDurumGuncelle(app, kalem.Tam("adisyon_id"));
                return app.GorunumAdi("urun", kalem.Tam("urun_id")) + (islem == "basla" ? " hazırlanıyor." : islem == "hazir" ? " hazır." : " iptali görüldü.");
            }
            case "kart_basla":
            case "kart_hazir":
            {
                var istasyon = arg2 ?? string.Empty;
                // The station filter applies only for a known station code. An empty or unknown
                // code updates every pending line of the order.
                var istasyonlu = istasyon.Length > 0 && Istasyonlar.ContainsKey(istasyon);
                var sql = "UPDATE adisyon_kalem SET mutfak_durumu = ?" + (islem == "kart_hazir" ? ", hazir_zamani = ?" : string.Empty)
                    + " WHERE adisyon_id = ? AND iptal = 0 AND mutfak_durumu IN ('gonderildi','hazirlaniyor')" + (istasyonlu ? " AND istasyon = ?" : string.Empty);
                // Parameters follow the placeholders in order: new status, optional ready time,
                // order id, optional station.
                var parametreler = islem == "kart_hazir" ? new List<object> { "hazir", simdi, id } : new List<object> { "hazirlaniyor", id };
                if (istasyonlu) parametreler.Add(istasyon);
                app.Db.Sorgu(sql, parametreler.ToArray());
                app.Motor.OnbellekTemizle();
                // Re-derives the order status once all pending lines are done.
                MutfakDurumGuncelle(app, id);
                var a = app.Bul("adisyon", id);
                return (a != null ? Etiket(app, a) : "Sipariş") + (islem == "kart_hazir" ? " hazır." : " hazırlanıyor.");
            }
            case "tukendi":
            case "var":
                // Switches a product's sold-out flag. KalemHazirla refuses sold-out products.
                app.Kaydet("urun", new Kayit { ["tukendi"] = islem == "tukendi" ? 1L : 0L }, id, null, KaydetSecenek.SessizSecenek);
                return app.GorunumAdi("urun", id) + (islem == "tukendi" ? " tükendi olarak işaretlendi; adisyon ekranında satılamaz." : " yeniden satışta.");
            default:
                throw new Hata("Bilinmeyen işlem.");
        }
    }

    // ===================== TAHSİLAT / KASA =====================

    public static decimal VeresiyeBakiye(Uygulama app, long musteriId)
        => Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(CASE WHEN yontem = 'veresiye' THEN tutar WHEN yontem = 'veresiye_tahsilat' THEN -tutar ELSE 0 END),0) FROM odeme WHERE musteri_id = ?", musteriId));

    /// <summary>
    /// Runs before a payment is saved. It locks edits to closed shifts, attaches new payments to an
    /// open shift, checks the order balance and applies credit rules.
    /// </summary>
    public static Kayit OdemeOnce(Kayit o, Kayit? eski, Uygulama app)
    {
        if (eski != null)
        {
            var vardiya = !eski.Bos("vardiya_id") ? app.Bul("vardiya", eski.Tam("vardiya_id")) : null;
            // Payments of a closed shift can be changed only with manager rights or approval.
            if (vardiya != null && vardiya.Metin("durum") == "kapandi" && !Yetkili(app)) throw new Hata("Kapanmış vardiyaya ait tahsilat değiştirilemez.");
        }
        else
        {
            // Waiters can take payments only when the sector setting allows it.
            if (Rol(app) == "garson" && !app.SektorAyarBool("garson_tahsilat", false))
                throw new Hata("Garsonların tahsilat yetkisi kapalı (Firma ve ayarlar › Garson tahsilat alabilir).");
            // A new payment always belongs to an open shift, so cash is counted at the shift
            // close.
            var vardiya = AcikVardiya(app) ?? throw new Hata("Açık kasa vardiyası yok. Tahsilat almak için önce Kasa › Gün sonu ve vardiya ekranından vardiya açın.");
            o["vardiya_id"] = vardiya.Id;
            if (o.Bos("tarih")) o["tarih"] = Tr.Simdi();
            if (o.Bos("alan_id")) o["alan_id"] = PersonelId(app);
        }
        var yontem = o.MetinVeyaNull("yontem") ?? "nakit";
        // The meal-card brand is kept only for meal-card payments.
        if (yontem != "yemek_karti") o["yemek_karti_markasi"] = null;
        // Credit collections are never linked to an order.
        if (yontem == "veresiye_tahsilat") o["adisyon_id"] = null;
        if (!o.Bos("adisyon_id"))
        {
            var a = app.Bul("adisyon", o.Tam("adisyon_id")) ?? throw new Hata("Adisyon bulunamadı.");
            var ayniAdisyon = eski != null && eski.Tam("adisyon_id") == a.Id;
            // Payments cannot be added to a closed or cancelled order. Editing a payment that
            // stays on the same order is still allowed.
            if (!ayniAdisyon && KapaliMi(a.Metin("durum"))) throw new Hata("Kapanmış ya da iptal edilmiş adisyona tahsilat eklenemez.");
            // When the same payment is edited, its old amount is given back to the balance. Total
            // 300 with 200 paid, 50 of it this payment, leaves room for up to 150.
            var kalan = Yuvarla(a.Ondalik("toplam") - a.Ondalik("odenen") + (ayniAdisyon ? eski!.Ondalik("tutar") : 0m));
            if (o.Ondalik("tutar") > kalan + 0.009m)
                throw new Hata("Tahsilat tutarı adisyonun kalanından (" + Tr.ParaBicim(kalan) + ") fazla olamaz. Para üstünü düşerek girin; fazlası bahşiş alanına yazılır.");
            // The payment takes the order's customer when none was given.
            if (o.Bos("musteri_id") && !a.Bos("musteri_id")) o["musteri_id"] = a.Tam("musteri_id");
        }
        // Both credit methods need a customer.
        if (yontem is "veresiye" or "veresiye_tahsilat" && o.Bos("musteri_id")) throw new Hata("Veresiye işlemi için müşteri seçilmelidir.");
        if (yontem == "veresiye")
        {
            var musteri = app.Bul("musteri", o.Tam("musteri_id"));
            if (musteri != null && !musteri.Bos("kara_liste")) throw new Hata(musteri.Metin("ad_soyad") + " kara listede; veresiye yazılamaz.");
            var limit = musteri?.Ondalik("veresiye_limiti") ?? 0m;
            // The old amount of an edited credit payment is taken out first, so it is not counted
            // twice.
            var bakiye = VeresiyeBakiye(app, o.Tam("musteri_id")) - (eski != null && eski.Metin("yontem") == "veresiye" ? eski.Ondalik("tutar") : 0m);
            var yeniBakiye = bakiye + o.Ondalik("tutar");
            // Limit 1,000 with 900 owed and a new 150 gives 1,050. Authorised users can pass with
            // a warning, and others are rejected. A customer with no limit has a limit of 0.
            if (yeniBakiye > limit + 0.009m)
            {
                if (!Yetkili(app))
                    throw new Hata("Veresiye limiti aşılıyor: bakiye " + Tr.ParaBicim(bakiye) + ", limit " + Tr.ParaBicim(limit) + ". Yönetici PIN onayı gerekir.");
                Bildir(app, "uyari", (musteri?.MetinVeyaNull("ad_soyad") ?? "Müşteri") + " veresiye limitini aştı (yeni bakiye " + Tr.ParaBicim(yeniBakiye) + ", limit " + Tr.ParaBicim(limit) + ").");
            }
        }
        // A negative tip is stored as 0.
        if (o.Ondalik("bahsis") < 0) o["bahsis"] = 0m;
        return o;
    }
    public static void OdemeSonra(Kayit o, Kayit? eski, Uygulama app)
    {
        // Both the old and new order and shift are refreshed, so moving a payment between orders
        // or shifts updates both sides.
        foreach (var aid in new[] { o.Tam("adisyon_id"), eski?.Tam("adisyon_id") ?? 0 }.Where(x => x != 0).Distinct()) AdisyonOdemeYenile(app, aid);
        foreach (var vid in new[] { o.Tam("vardiya_id"), eski?.Tam("vardiya_id") ?? 0 }.Where(x => x != 0).Distinct()) VardiyaYenile(app, vid);
    }
    public static void OdemeSilOnce(Kayit o, Uygulama app)
    {
        var vardiya = !o.Bos("vardiya_id") ? app.Bul("vardiya", o.Tam("vardiya_id")) : null;
        // Payments of a closed shift can be deleted only with manager rights or approval.
        if (vardiya != null && vardiya.Metin("durum") == "kapandi" && !Yetkili(app)) throw new Hata("Kapanmış vardiyaya ait tahsilat silinemez.");
        var a = !o.Bos("adisyon_id") ? app.Bul("adisyon", o.Tam("adisyon_id")) : null;
        // Payments of a closed order cannot be deleted until the order is reopened.
        if (a != null && a.Metin("durum") == "kapandi") throw new Hata("Kapanmış adisyonun tahsilatı silinemez; önce yönetici adisyonu yeniden açmalıdır.");
    }
    public static void OdemeSilSonra(Kayit o, Uygulama app)
    {
        // After deletion the order's paid total and the shift totals are recomputed.
        if (!o.Bos("adisyon_id")) AdisyonOdemeYenile(app, o.Tam("adisyon_id"));
        if (!o.Bos("vardiya_id")) VardiyaYenile(app, o.Tam("vardiya_id"));
    }

    /// <summary>Oturumdaki kasiyerin açık vardiyası; yoksa en son açılan açık vardiya.</summary>
    public static Kayit? AcikVardiya(Uygulama app)
    {
        // The session user's own open shift is tried first. kasiyer_id is compared with the user
        // id, which VardiyaOnce stores by default.
        var uid = app.Kimlik.KullaniciId.GetValueOrDefault();
        var id = uid != 0 ? app.Db.DegerTam("SELECT id FROM vardiya WHERE durum = 'acik' AND kasiyer_id = ? ORDER BY id DESC LIMIT 1", uid) : 0L;
        // Otherwise the newest open shift of any cashier is used.
        if (id == 0) id = app.Db.DegerTam("SELECT id FROM vardiya WHERE durum = 'acik' ORDER BY id DESC LIMIT 1");
        return id == 0 ? null : app.Bul("vardiya", id);
    }
    /// <summary>Vardiyanın tahsilat, gider ve adisyon toplamları.</summary>
    public static Kayit VardiyaToplamlar(Uygulama app, long vid)
    {
        // Starts every bucket at zero, so methods with no payments still show 0.
        var t = new Kayit
        {
            ["nakit_tahsilat"] = 0m, ["kart_tahsilat"] = 0m, ["yemek_karti_tahsilat"] = 0m, ["diger_tahsilat"] = 0m,
            ["veresiye_satis"] = 0m, ["veresiye_tahsilat"] = 0m, ["bahsis_toplam"] = 0m
        };
        foreach (var s in app.Db.Satirlar("SELECT yontem, COALESCE(SUM(tutar),0) AS t, COALESCE(SUM(bahsis),0) AS b FROM odeme WHERE vardiya_id = ? GROUP BY yontem", vid))
        {
            // Bank transfer, online and platform payments all fall into diger_tahsilat.
            var alan = s.Metin("yontem") switch
            {
                "nakit" => "nakit_tahsilat",
                "kredi_karti" => "kart_tahsilat",
                "yemek_karti" => "yemek_karti_tahsilat",
                "veresiye" => "veresiye_satis",
                "veresiye_tahsilat" => "veresiye_tahsilat",
                _ => "diger_tahsilat"
            };
            t[alan] = t.Ondalik(alan) + s.Ondalik("t");
            t["bahsis_toplam"] = t.Ondalik("bahsis_toplam") + s.Ondalik("b");
        }
        // Only expenses paid in cash from the register count against the shift's cash.
        t["kasadan_gider"] = app.Db.DegerOndalik("SELECT COALESCE(SUM(tutar),0) FROM gider WHERE vardiya_id = ? AND odeme_yontemi = 'nakit_kasadan'", vid);
        // Revenue, comp totals and the order count use closed orders only. The void total adds
        // voided line amounts on every order to the subtotals of cancelled orders.
        var a = app.Db.Satir("SELECT COALESCE(SUM(CASE WHEN durum = 'kapandi' THEN toplam ELSE 0 END),0) AS ciro, COALESCE(SUM(CASE WHEN durum = 'kapandi' THEN ikram_tutari ELSE 0 END),0) AS ikram, COALESCE(SUM(iptal_tutari),0) + COALESCE(SUM(CASE WHEN durum = 'iptal' THEN ara_toplam ELSE 0 END),0) AS iptal, COALESCE(SUM(CASE WHEN durum = 'kapandi' THEN 1 ELSE 0 END),0) AS adet FROM adisyon WHERE vardiya_id = ?", vid);
        t["ciro"] = a?.Ondalik("ciro") ?? 0m;
        t["ikram_toplam"] = a?.Ondalik("ikram") ?? 0m;
        t["iptal_toplam"] = a?.Ondalik("iptal") ?? 0m;
        t["adisyon_sayisi"] = a?.Tam("adet") ?? 0L;
        // All amounts are rounded at the end, while the long order count is left as it is.
        foreach (var anahtar in t.Keys.ToList())
            if (t[anahtar] is decimal d) t[anahtar] = Yuvarla(d);
        return t;
    }
    public static void VardiyaYenile(Uygulama app, long vid)
    {
        // A zero id, or a shift that no longer exists, is skipped.
        if (vid == 0 || app.Bul("vardiya", vid) == null) return;
        app.Kaydet("vardiya", VardiyaToplamlar(app, vid), vid, null, new KaydetSecenek { Denetim = false, Sessiz = true });
    }
    public static Kayit VardiyaOnce(Kayit v, Kayit? eski, Uygulama app)
    {
        // A new shift is always opened as acik for the session user, unless a cashier is named.
        if (eski == null)
        {
            if (v.Bos("kasiyer_id")) v["kasiyer_id"] = app.Kimlik.KullaniciId;
            v["durum"] = "acik";
            v["kapanis"] = null;
            // Each cashier may have only one open shift.
            if (!v.Bos("kasiyer_id") && app.Db.DegerTam("SELECT COUNT(*) FROM vardiya WHERE durum = 'acik' AND kasiyer_id = ?", v.Tam("kasiyer_id")) > 0)
                throw new Hata("Bu kasiyerin zaten açık bir vardiyası var; önce onu kapatın.");
            if (v.Bos("acilis")) v["acilis"] = Tr.Simdi();
        }
        else if (eski.Metin("durum") == "kapandi")
        {
            // Changing or reopening a closed shift needs manager rights or approval; reopening
            // clears the closing time.
            if (!Yetkili(app)) throw new Hata("Kapanmış vardiya yalnızca yönetici tarafından değiştirilebilir ya da yeniden açılabilir.");
            if (v.Metin("durum") == "acik") v["kapanis"] = null;
        }
        else if (v.Metin("durum") == "kapandi")
        {
            // Closing requires the cash counted in the register.
            if (Cevir.NullVeyaBos(v["sayilan_nakit"])) throw new Hata("Vardiyayı kapatmak için kasada sayılan nakit tutarını girin.");
            // At closing the computed totals are merged in, so the closed shift keeps a snapshot
            // of its figures.
            v = v.Birlestir(VardiyaToplamlar(app, eski.Id));
            if (v.Bos("kapanis")) v["kapanis"] = Tr.Simdi();
        }
        // Formulas run before the differences below, which read beklenen_nakit and the collection
        // totals from v.
        app.Motor.FormulHesapla(app.Varlik("vardiya"), v);
        var sayilan = v["sayilan_nakit"];
        // The difference is counted cash minus expected cash, and stays null while nothing was
        // counted.
        v["fark"] = !Cevir.NullVeyaBos(sayilan) ? Yuvarla(Cevir.Ondalik(sayilan) - v.Ondalik("beklenen_nakit")) : null;
        var okc = v["okc_z_toplam"];
        // The fiscal Z total is compared with cash, card and meal-card collections. Z 5,000 with
        // 2,000 cash, 2,500 card and 400 meal card gives 100.
        v["okc_fark"] = !Cevir.NullVeyaBos(okc) ? Yuvarla(Cevir.Ondalik(okc) - v.Ondalik("nakit_tahsilat") - v.Ondalik("kart_tahsilat") - v.Ondalik("yemek_karti_tahsilat")) : null;
        return v;
    }
    public static void VardiyaSonra(Kayit v, Kayit? eski, Uygulama app)
    {
        // Acts only on the move into kapandi.
        if (v.Metin("durum") != "kapandi" || eski?.Metin("durum") == "kapandi") return;
        // Counts open orders without a shift; these are linked to a shift only when they close.
        var acikSayi = app.Db.DegerTam("SELECT COUNT(*) FROM adisyon WHERE vardiya_id IS NULL AND durum IN " + AcikSql);
        if (acikSayi > 0) Bildir(app, "uyari", acikSayi + " açık adisyon var; bunlar bir sonraki vardiyada kapanacak.");
        var esik = app.SektorAyarOndalik("kasa_fark_esigi", 100m);
        // A threshold of 0 turns the cash-difference alarm off. Otherwise the absolute difference
        // is compared, so shortages and overages both trigger.
        if (esik > 0 && Math.Abs(v.Ondalik("fark")) > esik)
        {
            var mesaj = v.Metin("no") + " vardiyasında kasa farkı " + Tr.ParaBicim(v["fark"]) + " (eşik " + Tr.ParaBicim(esik) + "). Beklenen " + Tr.ParaBicim(v["beklenen_nakit"]) + ", sayılan " + Tr.ParaBicim(v["sayilan_nakit"]) + ".";
            Bildir(app, "uyari", "Kasa farkı eşiği aşıldı: " + mesaj);
            // The mail goes out in the background and is skipped in silent mode and in test mode.
            if (!Bayrak("sessiz") && !app.TestKipi)
                app.Posta.GonderArkaPlanda(app.Posta.Alicilar(null), "Kasa farkı uyarısı — " + v.Metin("no"), "<p>" + Tr.H(mesaj) + "</p>", "kasa", null);
        }
    }

    // --- Gider ---
    public static Kayit GiderOnce(Kayit g, Kayit? eski, Uygulama app)
    {
        if (eski != null && !eski.Bos("vardiya_id"))
        {
            var vardiya = app.Bul("vardiya", eski.Tam("vardiya_id"));
            // Cash expenses of a closed shift can be changed only with manager rights or approval.
            if (vardiya != null && vardiya.Metin("durum") == "kapandi" && !Yetkili(app)) throw new Hata("Kapanmış vardiyada kasadan ödenen gider değiştirilemez.");
        }
        if (g.Metin("odeme_yontemi") == "nakit_kasadan")
        {
            // A cash expense is attached to the current open shift when it is new, newly paid in
            // cash, or has no shift yet. Otherwise it keeps its original shift.
            if (eski == null || eski.Metin("odeme_yontemi") != "nakit_kasadan" || eski.Bos("vardiya_id"))
            {
                var acikVardiya = AcikVardiya(app) ?? throw new Hata("Kasadan ödeme için açık kasa vardiyası gerekir.");
                g["vardiya_id"] = acikVardiya.Id;
            }
        }
        else g["vardiya_id"] = null;
        if (g.Metin("kategori") == "tedarikci_odeme" && !g.Bos("alis_id"))
        {
            var alis = app.Bul("alis", g.Tam("alis_id"));
            // A supplier payment takes its supplier from the linked purchase.
            if (alis != null) g["tedarikci_id"] = alis.Tam("tedarikci_id");
        }
        // Only supplier payments keep a link to a purchase.
        if (g.Metin("kategori") != "tedarikci_odeme") g["alis_id"] = null;
        if (!g.Bos("tekrarlayan"))
        {
            // A recurring expense gets its next date one month after its own date, unless one was
            // given.
            if (g.Bos("sonraki_tarih") && !g.Bos("tarih")) g["sonraki_tarih"] = Tr.TarihEkle(g.Metin("tarih"), 1, "month");
        }
        else g["sonraki_tarih"] = null;
        return g;
    }
    public static void GiderSonra(Kayit g, Kayit? eski, Uygulama app)
    {
        // Both the old and new shift and purchase are refreshed, so moving an expense updates
        // every total it touched.
        foreach (var vid in new[] { g.Tam("vardiya_id"), eski?.Tam("vardiya_id") ?? 0 }.Where(x => x != 0).Distinct()) VardiyaYenile(app, vid);
        foreach (var aid in new[] { g.Tam("alis_id"), eski?.Tam("alis_id") ?? 0 }.Where(x => x != 0).Distinct()) AlisOdemeYenile(app, aid);
    }
    public static void GiderSilOnce(Kayit g, Uygulama app)
    {
        var vardiya = !g.Bos("vardiya_id") ? app.Bul("vardiya", g.Tam("vardiya_id")) : null;
        // Cash expenses of a closed shift can be deleted only with manager rights or approval.
        if (vardiya != null && vardiya.Metin("durum") == "kapandi" && !Yetkili(app)) throw new Hata("Kapanmış vardiyada kasadan ödenen gider silinemez.");
    }
    public static void GiderSilSonra(Kayit g, Uygulama app)
    {
        if (!g.Bos("vardiya_id")) VardiyaYenile(app, g.Tam("vardiya_id"));
        if (!g.Bos("alis_id")) AlisOdemeYenile(app, g.Tam("alis_id"));
        // Orders whose courier settlement pointed at this expense are unlinked, so AdisyonOnce
        // recomputes their courier fee on their next save.
        app.Db.Sorgu("UPDATE adisyon SET hakedis_gider_id = NULL WHERE hakedis_gider_id = ?", g.Id);
    }

    // --- Personel ---
    /// <summary>Yeni PIN girildiyse denetler (4–6 hane, başkasında kullanılmıyor) ve özetini saklar.</summary>
    public static Kayit PersonelOnce(Kayit p, Kayit? eski, Uygulama app)
    {
        // pin_yeni is a form-only field; a blank value keeps the current PIN.
        var yeni = p["pin_yeni"];
        if (!Cevir.NullVeyaBos(yeni))
        {
            var pin = Cevir.Metin(yeni).Trim();
            // A PIN must be 4 to 6 ASCII digits.
            if (!pin.All(char.IsAsciiDigit) || pin.Length < 4 || pin.Length > 6) throw new Hata("PIN 4–6 haneli bir sayı olmalı.");
            // Uniqueness is checked by verifying the new PIN against every other staff member's
            // stored digest with Kimlik.SifreDogrula.
            foreach (var diger in app.Db.Satirlar("SELECT id, ad_soyad, pin_ozet FROM personel WHERE pin_ozet IS NOT NULL AND id <> ?", eski?.Id ?? 0L))
                if (Kimlik.SifreDogrula(pin, diger.MetinVeyaNull("pin_ozet"))) throw new Hata("Bu PIN başka bir personelde kullanılıyor; farklı bir PIN seçin.");
            // Only the digest is stored, and pin_yeni is cleared in every case.
            p["pin_ozet"] = Kimlik.SifreOzeti(pin);
        }
        p["pin_yeni"] = null;
        return p;
    }

    // --- Platform hakedişi oluşturma formu: seçilen dönemdeki kapanmış platform adisyonlarının özeti. ---
    public static Kayit PlatformDonem(Uygulama app, long kanalId, string bas, string bit)
    {
        // Sums closed orders of one channel in the period. Orders paid at the door are left out of
        // online_net, and their commission is summed apart as kapida_kom.
        var s = app.Db.Satir(
            "SELECT COUNT(*) AS n, COALESCE(SUM(toplam),0) AS brut, COALESCE(SUM(platform_komisyon),0) AS kom, " +
            "COALESCE(SUM(CASE WHEN paket_odeme_sekli IN ('kapida_nakit','kapida_kart','veresiye') THEN 0 ELSE net_gelir END),0) AS online_net, " +
            "COALESCE(SUM(CASE WHEN paket_odeme_sekli IN ('kapida_nakit','kapida_kart','veresiye') THEN platform_komisyon ELSE 0 END),0) AS kapida_kom " +
            "FROM adisyon WHERE kanal_id = ? AND durum = 'kapandi' AND kapanis_zamani >= ? AND kapanis_zamani <= ?", kanalId, bas + " 00:00:00", bit + " 23:59:59");
        // The aggregate always returns one row; the null checks only guard the call.
        return new Kayit
        {
            ["siparis_sayisi"] = s?.Tam("n") ?? 0L,
            ["brut_satis"] = Yuvarla(s?.Ondalik("brut") ?? 0),
            ["komisyon"] = Yuvarla(s?.Ondalik("kom") ?? 0),
            ["online_net"] = Yuvarla(s?.Ondalik("online_net") ?? 0),
            ["kapida_komisyon"] = Yuvarla(s?.Ondalik("kapida_kom") ?? 0)
        };
    }
    /// <summary>Hakediş kaydında dönem ve platform doluysa tutarlar otomatik hesaplanır, mükerrer hakediş engellenir.</summary>
    public static Kayit HakedisOnce(Kayit h, Kayit? eski, Uygulama app)
    {
        // Amounts are filled only when channel and both period dates are set.
        if (!h.Bos("kanal_id") && !h.Bos("donem_bas") && !h.Bos("donem_bit"))
        {
            var kanal = Kanal(app, h.Tam("kanal_id"));
            // The totals are pulled only while siparis_sayisi is still null, so amounts edited by
            // hand are kept on later saves.
            if (h["siparis_sayisi"] == null) h = h.Birlestir(PlatformDonem(app, h.Tam("kanal_id"), h.Metin("donem_bas"), h.Metin("donem_bit")));
            // The expected payout date is the period end plus the channel's payment term, 7 days
            // by default.
            if (h.Bos("beklenen_yatis")) h["beklenen_yatis"] = Tr.TarihEkle(h.Metin("donem_bit"), (int)(kanal?.TamVeyaNull("odeme_vadesi_gun") ?? 7), "day");
            // Only one settlement per channel and exact period is allowed, leaving out the record
            // itself.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ? AND id <> ?",
                    h.Tam("kanal_id"), h.Metin("donem_bas"), h.Metin("donem_bit"), eski?.Id ?? 0L) > 0)
                throw new Hata("Bu platform ve dönem için hakediş kaydı zaten var.");
        }
        // Expected payout is the online net minus the commission owed on door-paid orders.
        var net = Yuvarla(h.Ondalik("online_net") - h.Ondalik("kapida_komisyon"));
        if (h.Ondalik("yatan_tutar") > 0 && (h.MetinVeyaNull("durum") ?? "bekliyor") is "bekliyor" or "yatti" or "eksik")
        {
            // A deposit within 1 of the expected amount marks the settlement paid, otherwise
            // short. Net 4,200 with 4,199.50 deposited is paid; 4,150 is short. Other statuses are
            // left alone.
            h["durum"] = Math.Abs(h.Ondalik("yatan_tutar") - net) <= 1 ? "yatti" : "eksik";
            if (h.Bos("yatis_tarihi")) h["yatis_tarihi"] = Tr.Bugun();
        }
        return h;
    }

    // --- Ürün ---
    public static Kayit UrunOnce(Kayit u, Kayit? eski, Uygulama app)
    {
        // Names containing a banned charge word are rejected when the product is saved.
        if (YasakAd(u.Metin("ad"))) throw new Hata("Fiyat Etiketi Yönetmeliği gereği servis, kuver ya da masa ücreti adıyla ürün tanımlanamaz. Bahşiş yalnızca ödeme ekranında, isteğe bağlı alınır.");
        // An empty package price copies the counter price.
        if (Cevir.NullVeyaBos(u["paket_fiyati"])) u["paket_fiyati"] = u["satis_fiyati"];
        // A missing target cost ratio takes the sector default, which is 30%.
        if (u["hedef_maliyet_orani"] == null) u["hedef_maliyet_orani"] = app.SektorAyarOndalik("hedef_maliyet_orani", 30m);
        // The price-change date is set on creation and whenever either price changes.
        if (eski == null || Farkli(eski["satis_fiyati"], u["satis_fiyati"]) || Farkli(eski["paket_fiyati"], u["paket_fiyati"]))
            u["fiyat_degisim_tarihi"] = Tr.Simdi();
        // The suggestion is rebuilt on every save from the current recipe cost, the target ratio
        // and VAT, with defaults of 30 and 10 when the fields are missing.
        u["onerilen_fiyat"] = OnerilenFiyat(app, u.Ondalik("recete_maliyet"), u.Var("hedef_maliyet_orani") ? u.Ondalik("hedef_maliyet_orani") : 30, u.Var("kdv_orani") ? u.Ondalik("kdv_orani") : 10);
        return u;
    }
    /// <summary>Reçete maliyetini güncel hammadde maliyetlerinden yeniden hesaplar.</summary>
    public static void ReceteYenile(Uygulama app, long urunId)
    {
        var urun = app.Db.Satir("SELECT * FROM urun WHERE id = ?", urunId);
        if (urun == null) return;
        decimal toplam = 0;
        // Recipe lines are processed in id order.
        foreach (var r in app.Db.Satirlar("SELECT * FROM recete_kalem WHERE urun_id = ? ORDER BY id ASC", urunId))
        {
            var h = r.Bos("hammadde_id") ? null : app.Db.Satir("SELECT ortalama_maliyet FROM hammadde WHERE id = ?", r.Tam("hammadde_id"));
            // A linked material supplies its rounded average cost; a line without one keeps its
            // stored unit cost.
            var bm = h != null ? Yuvarla(h.Ondalik("ortalama_maliyet")) : r.Ondalik("birim_maliyet");
            // Waste inflates the quantity. 0.2 kg with 10% waste at 250 per kg gives 0.2 × 1.1 ×
            // 250 = 55.
            var m = Yuvarla(r.Ondalik("miktar") * (1 + r.Ondalik("fire_orani") / 100) * bm);
            // A recipe line is written only when its unit cost or cost changed by more than 0.001.
            if (Math.Abs(bm - r.Ondalik("birim_maliyet")) > 0.001m || Math.Abs(m - r.Ondalik("maliyet")) > 0.001m)
                app.Db.Guncelle("recete_kalem", new Kayit { ["birim_maliyet"] = bm, ["maliyet"] = m }, r.Id);
            toplam += m;
        }
        // The recipe total is set on the loaded row, so formulas can derive recete_maliyet and
        // maliyet_orani from it before they are saved.
        urun["recete_toplam"] = Yuvarla(toplam);
        app.Motor.FormulHesapla(app.Varlik("urun"), urun);
        app.Db.Guncelle("urun", new Kayit { ["recete_toplam"] = urun["recete_toplam"], ["recete_maliyet"] = urun["recete_maliyet"], ["maliyet_orani"] = urun["maliyet_orani"],
            ["onerilen_fiyat"] = OnerilenFiyat(app, urun.Ondalik("recete_maliyet"), urun.Ondalik("hedef_maliyet_orani"), urun.Ondalik("kdv_orani")) }, urunId);
        app.Motor.OnbellekTemizle();
    }
    public static void HammaddeReceteleri(Uygulama app, long hammaddeId)
    {
        // Every product whose recipe uses the material is recosted.
        foreach (var urunId in app.Db.KolonTam("SELECT DISTINCT urun_id FROM recete_kalem WHERE hammadde_id = ?", hammaddeId))
            ReceteYenile(app, urunId);
    }

    // --- Adisyon: alt yardımcılar ---
    /// <summary>Ürünün bağlı mutfak istasyonu (kategoriden; bilinmiyorsa varsayılan mutfak).</summary>
    public static string UrunIstasyon(Uygulama app, long urunId)
    {
        // The station comes from the product's category.
        var i = app.Db.DegerMetin("SELECT k.istasyon FROM urun u JOIN kategori k ON k.id = u.kategori_id WHERE u.id = ?", urunId);
        // A missing or unknown station code falls back to "mutfak".
        return string.IsNullOrEmpty(i) || !Istasyonlar.ContainsKey(i) ? "mutfak" : i;
    }
    /// <summary>Ürüne ya da kategorisine bağlı seçenekler; gruba göre sıralı (adisyon satış ekranı ve seçenek tablosu için).</summary>
    public static OrderedDictionary<string, List<Kayit>> UrunSecenekleri(Uygulama app, Kayit urun)
    {
        // Returns options bound to the product, plus category options bound to no product. Only
        // active options are included, ordered by group, then sira, then id.
        var liste = app.Db.Satirlar("SELECT * FROM secenek WHERE aktif = 1 AND (urun_id = ? OR (urun_id IS NULL AND kategori_id = ?)) ORDER BY grup ASC, sira ASC, id ASC", urun.Id, urun.Tam("kategori_id"));
        var d = new OrderedDictionary<string, List<Kayit>>(StringComparer.Ordinal);
        foreach (var s in liste)
        {
            var g = s.Metin("grup");
            // Groups appear in the order of their first row, so the dictionary follows the SQL
            // order.
            if (!d.TryGetValue(g, out var l)) d[g] = l = new List<Kayit>();
            l.Add(s);
        }
        return d;
    }
    /// <summary>Kalemin birim maliyeti: ürün reçete maliyeti + seçeneklerin bağlı hammaddelerinin güncel maliyeti.</summary>
    public static decimal KalemBirimMaliyet(Uygulama app, Kayit s)
    {
        // A line without a product costs nothing.
        if (s.Bos("urun_id")) return 0;
        // The base is the product's stored recipe cost per portion.
        decimal toplam = app.Db.DegerOndalik("SELECT recete_maliyet FROM urun WHERE id = ?", s.Tam("urun_id"));
        foreach (var sid in Idler(s["secenek_ids"]))
        {
            var m = app.Db.Satir("SELECT s.hammadde_miktari, h.ortalama_maliyet FROM secenek s LEFT JOIN hammadde h ON h.id = s.hammadde_id WHERE s.id = ?", sid);
            // Options with no linked material, or a material without an average cost, add nothing.
            if (m != null && m["ortalama_maliyet"] != null)
                toplam += m.Ondalik("hammadde_miktari") * m.Ondalik("ortalama_maliyet");
        }
        // The result is never negative and is rounded to two places.
        return Yuvarla(Math.Max(0m, toplam), 2);
    }
    /// <summary>Kalemin hammadde tüketimi (reçete + seçenekler, fire dahil; porsiyon verimi reçeteyi böler).</summary>
    public static OrderedDictionary<long, decimal> KalemTuketim(Uygulama app, Kayit s)
    {
        // Returns the quantity of each material one order line uses up.
        var t = new OrderedDictionary<long, decimal>();
        if (s.Bos("urun_id")) return t;
        var verim = app.Db.DegerOndalik("SELECT verim_porsiyon FROM urun WHERE id = ?", s.Tam("urun_id"));
        // A yield of zero or less is treated as one portion.
        if (verim <= 0) verim = 1m;
        var miktar = s.Ondalik("miktar");
        foreach (var r in app.Db.Satirlar("SELECT hammadde_id, miktar, fire_orani FROM recete_kalem WHERE urun_id = ?", s.Tam("urun_id")))
            if (!r.Bos("hammadde_id"))
            {
                var hid = r.Tam("hammadde_id");
                // A recipe line made for 4 portions using 1 kg with 5% waste, ordered twice, uses
                // 1 × 1.05 × 2 / 4 = 0.525 kg.
                t[hid] = (t.TryGetValue(hid, out var o) ? o : 0) + r.Ondalik("miktar") * (1 + r.Ondalik("fire_orani") / 100) * miktar / verim;
            }
        foreach (var sid in Idler(s["secenek_ids"]))
        {
            var m = app.Db.Satir("SELECT hammadde_id, hammadde_miktari FROM secenek WHERE id = ?", sid);
            if (m != null && !m.Bos("hammadde_id"))
            {
                var hid = m.Tam("hammadde_id");
                // Option materials are multiplied by the ordered quantity only, with no waste and
                // no yield.
                t[hid] = (t.TryGetValue(hid, out var o) ? o : 0) + m.Ondalik("hammadde_miktari") * miktar;
            }
        }
        var sonuc = new OrderedDictionary<long, decimal>();
        foreach (var (hid, m) in t)
            if (m > 0.00001m) sonuc[hid] = m;
        return sonuc;
    }

    // --- Stok ---
    /// <summary>Mevcut stoğu (istenirse ağırlıklı ortalama maliyeti de) hareketlerden yeniden hesaplar.</summary>
    public static void StokYenile(Uygulama app, long hid, bool ortalama = false)
    {
        var h = app.Db.Satir("SELECT * FROM hammadde WHERE id = ?", hid);
        if (h == null) return;
        var degisir = new Kayit();
        // The full replay runs only when average cost must also be recomputed. Otherwise only the
        // stock sum is taken.
        if (ortalama)
        {
            decimal stok = 0;
            decimal? ort = null;
            // Movements are replayed in date order, then id order, so the average reflects the
            // stock held at each purchase.
            foreach (var r in app.Db.Satirlar("SELECT tur, miktar, birim_maliyet FROM stok_hareket WHERE hammadde_id = ? ORDER BY tarih ASC, id ASC", hid))
            {
                var m = r.Ondalik("miktar");
                var bm = r.Ondalik("birim_maliyet");
                // Only positive opening and purchase entries with a cost change the average. With
                // 10 units at 20 and 5 bought at 26, the average becomes (200 + 130) / 15 = 22.
                if (m > 0 && r.Metin("tur") is "acilis" or "alis" && bm > 0)
                    ort = stok <= 0.0001m || ort == null ? bm : (stok * ort.Value + m * bm) / (stok + m);
                stok += m;
            }
            // A material with no priced purchases keeps its stored average.
            if (ort != null) degisir["ortalama_maliyet"] = Yuvarla(ort.Value);
            degisir["mevcut_stok"] = Yuvarla(stok, 3);
        }
        else degisir["mevcut_stok"] = Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(miktar),0) FROM stok_hareket WHERE hammadde_id = ?", hid), 3);
        app.Db.Guncelle("hammadde", degisir, hid);
        app.Motor.OnbellekTemizle();
        // Recipes are recosted only when the average moved by more than 0.001.
        if (degisir["ortalama_maliyet"] is decimal yeniOrt && Math.Abs(yeniOrt - h.Ondalik("ortalama_maliyet")) > 0.001m)
            HammaddeReceteleri(app, hid);
    }

    // --- Alış son/önceki fiyat ve enflasyon alarmı ---
    public static void FiyatYenile(Uygulama app, long hid, long haricAlis = 0)
    {
        // Takes the two latest purchase prices, by invoice date then id, leaving out the purchase
        // given in haricAlis.
        var s = app.Db.Satirlar("SELECT ak.birim_fiyat FROM alis_kalem ak JOIN alis a ON a.id = ak.alis_id WHERE ak.hammadde_id = ? AND a.id <> ? ORDER BY a.fatura_tarihi DESC, a.id DESC, ak.id DESC LIMIT 2", hid, haricAlis);
        decimal? son = s.Count > 0 ? s[0].Ondalik("birim_fiyat") : null;
        decimal? onceki = s.Count > 1 ? s[1].Ondalik("birim_fiyat") : null;
        // The change is a percentage of the previous price, so 80 to 92 gives 15. Without a
        // positive previous price it is 0.
        var degisim = onceki > 0 && son != null ? Yuvarla(((son.Value - onceki.Value) / onceki.Value) * 100) : 0;
        app.Db.Guncelle("hammadde", new Kayit { ["son_alis_fiyati"] = son, ["onceki_alis_fiyati"] = onceki, ["fiyat_degisim_yuzde"] = degisim }, hid);
        app.Motor.OnbellekTemizle();
    }

    public static Kayit AlisOnce(Kayit a, Kayit? eski, Uygulama app)
    {
        // A due date is derived from the invoice date and the supplier's payment term only when it
        // is missing.
        if (a.Bos("vade_tarihi") && !a.Bos("fatura_tarihi") && !a.Bos("tedarikci_id"))
        {
            var tedarikci = app.Bul("tedarikci", a.Tam("tedarikci_id"));
            a["vade_tarihi"] = Tr.TarihEkle(a.Metin("fatura_tarihi"), (int)(tedarikci?.Tam("odeme_vadesi_gun") ?? 0), "day");
        }
        var genel = a.Ondalik("genel_toplam");
        var odenen = a.Ondalik("odenen");
        // Within one cent of the total counts as paid. Any payment below that is partial, and no
        // payment is unpaid.
        a["odeme_durumu"] = genel > 0 && odenen >= genel - 0.009m ? "odendi" : odenen > 0 ? "kismi" : "odenmedi";
        return a;
    }
    public static void AlisSonra(Kayit alis, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // Stock is rebuilt only when lines are saved or the invoice date changed.
        if (kalemler == null && eski?.Metin("fatura_tarihi") == alis.Metin("fatura_tarihi")) return;
        var aid = alis.Id;
        var etkilenen = app.Db.KolonTam("SELECT DISTINCT hammadde_id FROM stok_hareket WHERE alis_id = ?", aid);
        // Old movements of the purchase are removed first, so the rebuild never duplicates them.
        app.Db.Sorgu("DELETE FROM stok_hareket WHERE alis_id = ?", aid);
        var simdi = Tr.Simdi();
        foreach (var s in app.Kalemler("alis", aid))
        {
            // Lines without a material or with zero quantity create no movement.
            if (s.Bos("hammadde_id") || s.Ondalik("miktar") == 0) continue;
            app.Db.Ekle("stok_hareket", new Kayit
            {
                ["hammadde_id"] = s.Tam("hammadde_id"),
                ["tarih"] = alis.Metin("fatura_tarihi") + " 08:00:00",
                ["tur"] = "alis",
                ["miktar"] = s.Ondalik("miktar"),
                ["birim_maliyet"] = s.Ondalik("birim_fiyat"),
                ["tutar"] = Yuvarla(s.Ondalik("miktar") * s.Ondalik("birim_fiyat")),
                ["alis_id"] = aid,
                ["aciklama"] = (alis.Metin("belge_no") + " " + alis.Metin("fatura_no")).Trim(),
                ["olusturma"] = simdi,
                ["guncelleme"] = simdi,
                ["olusturan_id"] = app.Kimlik.KullaniciId
            });
            etkilenen.Add(s.Tam("hammadde_id"));
        }
        var esik = app.SektorAyarOndalik("fiyat_artis_esigi", 5m);
        var alarm = new List<Kayit>();
        foreach (var hid in etkilenen.Distinct())
        {
            // The last price is read before FiyatYenile overwrites it, so the alarm fires only
            // when the latest price actually changed.
            var onceki = app.Db.Deger("SELECT son_alis_fiyati FROM hammadde WHERE id = ?", hid);
            FiyatYenile(app, hid);
            // The stock refresh includes the average cost, which may cascade into recipe costs.
            StokYenile(app, hid, true);
            var h = app.Db.Satir("SELECT * FROM hammadde WHERE id = ?", hid);
            // Alarms need a previous price and a rise at or above the threshold, 5% by default.
            if (h != null && h.Ondalik("onceki_alis_fiyati") > 0 && h.Ondalik("fiyat_degisim_yuzde") >= esik && Farkli(onceki, h["son_alis_fiyati"]))
                alarm.Add(h);
        }
        if (alarm.Count > 0) Bildir(app, "uyari", EnflasyonMesaji(app, alarm));
    }
    public static void AlisSil(Kayit alis, Uygulama app)
    {
        var aid = alis.Id;
        var hids = app.Db.KolonTam("SELECT DISTINCT hammadde_id FROM stok_hareket WHERE alis_id = ?", aid);
        app.Db.Sorgu("DELETE FROM stok_hareket WHERE alis_id = ?", aid);
        foreach (var hid in hids)
        {
            // This purchase is excluded from the price lookup, so its own lines cannot count as
            // the latest price.
            FiyatYenile(app, hid, aid);
            StokYenile(app, hid, true);
        }
    }
    public static void AlisOdemeYenile(Uygulama app, long alisId)
    {
        if (app.Bul("alis", alisId) == null) return;
        // A purchase's paid amount is the sum of expenses linked to it.
        var odenen = Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(tutar),0) FROM gider WHERE alis_id = ?", alisId));
        app.Kaydet("alis", new Kayit { ["odenen"] = odenen }, alisId, kimin: new KaydetSecenek { Denetim = false, Sessiz = true });
    }

    public static string EnflasyonMesaji(Uygulama app, IEnumerable<Kayit> hammaddeler)
    {
        var satirlar = new List<string>();
        foreach (var h in hammaddeler)
        {
            // Lists up to five active products using the material, with their cost ratios.
            var urunler = app.Db.Satirlar("SELECT DISTINCT u.ad, u.maliyet_orani FROM urun u JOIN recete_kalem r ON r.urun_id = u.id WHERE r.hammadde_id = ? AND u.aktif = 1 ORDER BY u.ad", h.Id)
                .Take(5).Select(u => u.Metin("ad") + " (maliyet %" + Tr.SayiKisa(u["maliyet_orani"], 1) + ")").ToList();
            satirlar.Add(h.Metin("ad") + " %" + Tr.SayiKisa(h["fiyat_degisim_yuzde"], 1) + " arttı" + (urunler.Count > 0 ? " → " + string.Join(", ", urunler) : string.Empty));
        }
        return "Enflasyon alarmı: " + string.Join("; ", satirlar) + ". Yeni fiyat önerileri için Menü › Maliyet ve fiyat önerisi ekranına bakın.";
    }

    // --- Stok hareket ---
    public static Kayit StokOnce(Kayit s, Kayit? eski, Uygulama app)
    {
        // Movements created from an order or a purchase can be changed only through that source.
        if (eski != null && (!eski.Bos("adisyon_id") || !eski.Bos("alis_id"))) throw new Hata("Bu hareket adisyondan ya da alış faturasından otomatik oluştu; kaynağından değiştirin.");
        // Manual entries can never carry a source link.
        if (eski == null) { s["adisyon_id"] = null; s["alis_id"] = null; }
        var tur = s.Metin("tur");
        // Only opening stock, waste, count differences, returns and other outflows may be entered
        // by hand.
        if (tur is "alis" or "satis_dusumu" or "ikram") throw new Hata("Alış, satış düşümü ve ikram hareketleri alış faturasından ve adisyondan otomatik oluşur. Elle yalnızca açılış, fire, sayım farkı, iade ve diğer çıkış girilebilir.");
        var miktar = s.Ondalik("miktar");
        // Outflow types are always stored as negative, so entering waste 3 stores −3. Opening
        // stock is always stored as positive.
        if (tur is "fire" or "tedarikci_iade" or "diger_cikis" && miktar > 0) s["miktar"] = -miktar;
        if (tur == "acilis" && miktar < 0) s["miktar"] = Math.Abs(miktar);
        // An empty unit cost takes the material's current average.
        if (Cevir.NullVeyaBos(s["birim_maliyet"]) && !s.Bos("hammadde_id")) s["birim_maliyet"] = app.Db.DegerOndalik("SELECT ortalama_maliyet FROM hammadde WHERE id = ?", s.Tam("hammadde_id"));
        if (s.Bos("tarih")) s["tarih"] = Tr.Simdi();
        return s;
    }
    public static void StokSonra(Kayit s, Kayit? eski, Uygulama app)
    {
        // The average cost is recomputed only when an opening entry is involved, before or after
        // the change.
        var acilis = s.Metin("tur") == "acilis" || eski?.Metin("tur") == "acilis";
        // Both the old and new material are refreshed when an entry moves to another material.
        foreach (var hid in new[] { s.Tam("hammadde_id"), eski?.Tam("hammadde_id") ?? 0 }.Where(x => x != 0).Distinct()) StokYenile(app, hid, acilis);
    }
    public static void StokSilOnce(Kayit s, Uygulama app)
    {
        // Movements created from an order or a purchase can be deleted only through that source.
        if (!s.Bos("adisyon_id") || !s.Bos("alis_id")) throw new Hata("Bu hareket adisyondan ya da alış faturasından otomatik oluştu; kaynağından silin.");
    }

    /// <summary>Ürüne bağlı seçeneğin kategorisini ürünün kategorisinden alır; ürün de kategori de yoksa hata verir.</summary>
    public static Kayit SecenekOnce(Kayit s, Kayit? eski, Uygulama app)
    {
        if (!s.Bos("urun_id"))
        {
            var urun = app.Bul("urun", s.Tam("urun_id"));
            // An option tied to a product follows that product's category. If the product is
            // missing, the given category is kept.
            s["kategori_id"] = urun != null ? urun.Tam("kategori_id") : s["kategori_id"];
        }
        else if (s.Bos("kategori_id")) throw new Hata("Seçeneğin geçerli olacağı ürünü ya da kategoriyi seçin.");
        return s;
    }

    public static void HammaddeSonra(Kayit h, Kayit? eski, Uygulama app)
    {
        // A change in average cost recosts every recipe that uses the material.
        if (eski != null && Farkli(eski["ortalama_maliyet"], h["ortalama_maliyet"])) HammaddeReceteleri(app, h.Id);
    }
}
