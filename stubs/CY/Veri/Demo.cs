// Üreticinin CY çatısının yerine geçen kod: demo verisi için rastgele değerler.
namespace CY.Veri;

/// <summary>Demo verisi üreticileri (geçerli VKN/TCKN/IBAN denetim haneleriyle).</summary>
public static class Demo
{
    private const int Tohum = 20240601;
    [ThreadStatic] private static Random? r;

    /// <summary>Diziyi baştan başlatır: her demo yüklemesi (aynı iş parçacığında) aynı veriyi üretir.</summary>
    internal static void Sifirla() => r = new Random(Tohum);

    /// <summary>min ile max arası (ikisi dahil).</summary>
    public static int Sayi(int min, int max) => min >= max ? min : Rastgele(min, max + 1);
    public static T Sec<T>(IReadOnlyList<T> liste) => liste[Rastgele(0, liste.Count)];
    /// <summary>Yüzde yuzde olasılıkla true.</summary>
    public static bool Olasilik(int yuzde) => Rastgele(0, 100) < yuzde;

    private static int Rastgele(int min, int ustSinir) => (r ??= new Random(Tohum)).Next(min, ustSinir);

    public static string Telefon() => "05" + Sec<string>(["30", "32", "33", "35", "36", "42", "43", "44", "05", "06", "52", "53", "54"])
        + Rakamlar(7, ilkSifirOlmaz: true);

    /// <summary>10 haneli vergi kimlik numarası (GİB algoritması).</summary>
    public static string Vkn()
    {
        var h = Rakamlar(9, false);
        var t = 0;
        for (var i = 0; i < 9; i++)
        {
            var d = h[i] - '0';
            var tmp = (d + 9 - i) % 10;
            var p = tmp * (1 << (9 - i)) % 9;
            if (tmp != 0 && p == 0) p = 9;
            t += p;
        }
        return h + ((10 - t % 10) % 10);
    }

    /// <summary>11 haneli T.C. kimlik numarası.</summary>
    public static string Tckn()
    {
        var d = new int[11];
        d[0] = Rastgele(1, 10);
        for (var i = 1; i < 9; i++) d[i] = Rastgele(0, 10);
        var tek = d[0] + d[2] + d[4] + d[6] + d[8];
        var cift = d[1] + d[3] + d[5] + d[7];
        d[9] = ((tek * 7 - cift) % 10 + 10) % 10;
        d[10] = (tek + cift + d[9]) % 10;
        return string.Concat(d);
    }

    /// <summary>TR IBAN (26 karakter, mod-97 denetim haneleriyle).</summary>
    public static string Iban()
    {
        var bban = Sec<string>(["00010", "00012", "00015", "00046", "00062", "00064", "00067"]) + "0" + Rakamlar(16, false);
        var sayi = bban + "2927" + "00"; // T=29, R=27
        var kalan = 0;
        foreach (var c in sayi) kalan = (kalan * 10 + (c - '0')) % 97;
        return "TR" + (98 - kalan).ToString("00", System.Globalization.CultureInfo.InvariantCulture) + bban;
    }

    private static string Rakamlar(int n, bool ilkSifirOlmaz)
    {
        var c = new char[n];
        for (var i = 0; i < n; i++) c[i] = (char)('0' + (i == 0 && ilkSifirOlmaz ? Rastgele(1, 10) : Rastgele(0, 10)));
        return new string(c);
    }
}
