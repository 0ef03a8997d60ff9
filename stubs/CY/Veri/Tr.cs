// Üreticinin CY çatısının yerine geçen kod: Türkçe biçimlendirme (para, sayı, tarih, telefon, harf, yazıyla tutar).
namespace CY.Veri;

using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

/// <summary>Türkçe biçimlendirme yardımcıları. Mp'deki adlarla çakışan üye içermez.</summary>
public static class Tr
{
    private static readonly string[] Aylar = ["Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"];
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly NumberFormatInfo Nf = new() { NumberDecimalSeparator = ",", NumberGroupSeparator = ".", NegativeSign = "-" };

    /// <summary>"1.234,50 ₺" (sembol verilmezse ₺; "" ise sembolsüz).</summary>
    public static string ParaBicim(this object? deger, string? sembol = null)
    {
        var m = Math.Round(Cevir.Ondalik(deger), 2, MidpointRounding.AwayFromZero);
        var s = m.ToString("#,##0.00", Nf);
        sembol ??= "₺";
        return sembol.Length == 0 ? s : s + " " + sembol;
    }

    /// <summary>En çok verilen ondalık hane, sondaki sıfırlar atılmış, binlik ayraçlı: 1.234,5</summary>
    public static string SayiKisa(this object? deger, int basamak = 2)
    {
        var m = Math.Round(Cevir.Ondalik(deger), Math.Clamp(basamak, 0, 10), MidpointRounding.AwayFromZero);
        return m.ToString("#,##0." + new string('#', Math.Clamp(basamak, 0, 10)), Nf).TrimEnd(',');
    }

    /// <summary>Tam sayı, binlik ayraçlı: 1.234</summary>
    public static string SayiBicim(object? deger) => Math.Round(Cevir.Ondalik(deger), 0, MidpointRounding.AwayFromZero).ToString("#,##0", Nf);

    /// <summary>dd.MM.yyyy; okunamazsa "".</summary>
    public static string TarihBicim(this object? deger) => Cevir.Tarih(deger)?.ToString("dd.MM.yyyy", Inv) ?? "";
    /// <summary>dd.MM.yyyy HH:mm; saatsiz değer yalnız tarih.</summary>
    public static string TarihSaatBicim(this object? deger)
    {
        var t = Cevir.Tarih(deger);
        if (t == null) return "";
        var saatsiz = deger is string s && s.Trim().Length <= 10;
        return t.Value.ToString(saatsiz ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm", Inv);
    }

    /// <summary>"0532 111 22 33"; tanınmayan biçim olduğu gibi.</summary>
    public static string TelefonBicim(this string? telefon)
    {
        if (string.IsNullOrWhiteSpace(telefon)) return "";
        var t = Alan.TelefonCoz(telefon);
        return t.Length == 11 && t[0] == '0' ? $"{t[..4]} {t[4..7]} {t[7..9]} {t[9..]}" : telefon.Trim();
    }

    /// <summary>Ülke kodlu rakamlar: 905321112233 (okunamazsa kısa metin döner).</summary>
    public static string TelefonUluslararasi(string telefon)
    {
        var t = Alan.TelefonCoz(telefon ?? "");
        return t.Length == 11 && t[0] == '0' ? "90" + t[1..] : t;
    }

    public static string Kisalt(this string metin, int uzunluk)
    {
        metin ??= "";
        if (metin.Length <= uzunluk) return metin;
        return uzunluk <= 1 ? "…" : metin[..(uzunluk - 1)].TrimEnd() + "…";
    }

    /// <summary>Tutar yazıyla: "bin iki yüz otuz dört lira elli kuruş".</summary>
    public static string Yaziyla(this decimal tutar)
    {
        var eksi = tutar < 0;
        tutar = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        var lira = (long)Math.Floor(tutar);
        var kurus = (int)Math.Round((tutar - lira) * 100);
        var s = Sayiyla(lira) + " lira";
        if (kurus > 0) s += " " + Sayiyla(kurus) + " kuruş";
        return (eksi ? "eksi " : "") + s;
    }

    private static string Sayiyla(long n)
    {
        if (n == 0) return "sıfır";
        string[] birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
        string[] onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
        string[] gruplar = ["", "bin", "milyon", "milyar", "trilyon", "katrilyon"];
        var parcalar = new List<string>();
        var g = 0;
        while (n > 0)
        {
            var uc = (int)(n % 1000);
            n /= 1000;
            if (uc > 0)
            {
                var k = new List<string>();
                var y = uc / 100; var o = uc / 10 % 10; var b = uc % 10;
                if (y > 0) k.Add(y == 1 ? "yüz" : birler[y] + " yüz");
                if (o > 0) k.Add(onlar[o]);
                if (b > 0 && !(g == 1 && uc == 1)) k.Add(birler[b]);
                if (g > 0) k.Add(gruplar[g]);
                parcalar.Insert(0, string.Join(" ", k));
            }
            g++;
        }
        return string.Join(" ", parcalar);
    }

    /// <summary>yyyy-MM-dd (Saat'e göre).</summary>
    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    /// <summary>yyyy-MM-dd HH:mm:ss (Saat'e göre).</summary>
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    /// <summary>Ayın ilk günü, yyyy-MM-dd (verilmezse bu ay).</summary>
    public static string AyBasi(DateTime? tarih = null)
    {
        var t = tarih ?? Saat.Bugun;
        return new DateTime(t.Year, t.Month, 1).ToString("yyyy-MM-dd", Inv);
    }
    public static string AyAdi(int ay) => ay is >= 1 and <= 12 ? Aylar[ay - 1] : "";
    /// <summary>bit − bas (gün); okunamazsa 0.</summary>
    public static int GunFarki(string bas, string bit)
    {
        var a = Cevir.Tarih(bas); var b = Cevir.Tarih(bit);
        return a == null || b == null ? 0 : (int)(b.Value.Date - a.Value.Date).TotalDays;
    }
    /// <summary>Taşmayan alt metin.</summary>
    public static string AltMetin(string metin, int bas, int uzunluk)
    {
        metin ??= "";
        if (bas < 0) bas = 0;
        if (bas >= metin.Length || uzunluk <= 0) return "";
        return metin.Substring(bas, Math.Min(uzunluk, metin.Length - bas));
    }
    /// <summary>Tarihe gün/ay/yıl ekler ("day", "month", "year"); sonuç yyyy-MM-dd. Okunamazsa olduğu gibi döner.</summary>
    public static string TarihEkle(string tarih, int miktar, string birim)
    {
        var t = Cevir.Tarih(tarih);
        if (t == null) return tarih;
        var s = birim switch
        {
            "month" or "ay" => t.Value.AddMonths(miktar),
            "year" or "yil" => t.Value.AddYears(miktar),
            _ => t.Value.AddDays(miktar)
        };
        return s.ToString("yyyy-MM-dd", Inv);
    }
    /// <summary>1 = Pazartesi … 7 = Pazar.</summary>
    public static int IsoGun(DateTime tarih) => tarih.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)tarih.DayOfWeek;

    /// <summary>"1.234,5", "1234.5", "1234,5", "₺ 12" gibi metinleri sayıya çevirir; okunamazsa null.
    /// Tek nokta, 0 ile başlamayan 1–3 haneli tam kısım ve ardında tam üç haneyle ("4.300") binlik ayraçtır; böylece
    /// SayiKisa / ParaBicim'in yazdığı aynı sayı olarak geri okunur. "0.500", "12.5", "1234.5" ondalıktır.</summary>
    public static decimal? SayiCoz(object? deger)
    {
        switch (deger)
        {
            case null: return null;
            case decimal m: return m;
            case long or int or double or float or short or byte: return Cevir.Ondalik(deger);
            case bool: return null;
        }
        var s = new string(Cevir.Metin(deger).Where(c => char.IsAsciiDigit(c) || c is ',' or '.' or '-' or '+').ToArray());
        if (s.Length == 0) return null;
        var virgul = s.LastIndexOf(','); var nokta = s.LastIndexOf('.');
        if (virgul >= 0 && nokta >= 0)
            s = virgul > nokta ? s.Replace(".", "").Replace(',', '.') : s.Replace(",", "");
        else if (virgul >= 0)
            s = s.Count(c => c == ',') > 1 ? s.Replace(",", "") : s.Replace(',', '.');
        else if (nokta >= 0 && (s.Count(c => c == '.') > 1 || Regex.IsMatch(s, @"^[-+]?[1-9][0-9]{0,2}\.[0-9]{3}$")))
            s = s.Replace(".", "");
        return decimal.TryParse(s, NumberStyles.Float, Inv, out var x) ? x : null;
    }

    /// <summary>Türkçe küçük harf (I → ı, İ → i); kültür verisine bağlı değildir.</summary>
    public static string TrKucuk(string metin) => (metin ?? "").Replace('I', 'ı').Replace('İ', 'i').ToLowerInvariant();
    /// <summary>Türkçe büyük harf (i → İ, ı → I).</summary>
    public static string TrBuyuk(string metin) => (metin ?? "").Replace('i', 'İ').Replace('ı', 'I').ToUpperInvariant();
    /// <summary>HTML kodlama.</summary>
    public static string H(string metin) => WebUtility.HtmlEncode(metin ?? "");
}
