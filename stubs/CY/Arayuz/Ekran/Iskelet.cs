// Üreticinin CY çatısının yerine geçen kod: CY.Arayuz'un WPF parçalarının iskeleti (ekran bölümünde doldurulur).
namespace CY.Arayuz;

using System.Windows;
using System.Windows.Controls;

public class Yigin : StackPanel { }
public class TabloGorunumu : Border { }
public class SecimAlani : StackPanel
{
    public string? SeciliDeger => throw new NotImplementedException();
    public event EventHandler? Degisti;
    internal void Bildir() => Degisti?.Invoke(this, EventArgs.Empty);
}
public class MetinAlani : StackPanel
{
    public TextBox Kutu { get; } = new();
    public string Deger => Kutu.Text;
    public void HataGoster(string? mesaj) => throw new NotImplementedException();
}
public class ParaAlani : StackPanel
{
    public TextBox Kutu { get; } = new();
    public decimal? Deger => throw new NotImplementedException();
    public void HataGoster(string mesaj) => throw new NotImplementedException();
}
public class TarihAlani : StackPanel
{
    public DateTime? Deger => throw new NotImplementedException();
}
public class OnayAlani : StackPanel
{
    public bool Deger => throw new NotImplementedException();
}
public class Simge : FrameworkElement
{
    public static readonly DependencyProperty RenkProperty = DependencyProperty.Register("Renk", typeof(System.Windows.Media.Brush), typeof(Simge));
    public string Ad { get; set; } = "";
    public double Boyut { get; set; } = 14;
}

public static class Ui
{
    public static Yigin Dikey(double aralik, params UIElement[] ogeler) => throw new NotImplementedException();
    public static Yigin Yatay(double aralik, params UIElement[] ogeler) => throw new NotImplementedException();
    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int kolon = 3, double aralik = 12, double minGenislik = 0) => throw new NotImplementedException();
    public static UIElement Istatistik(string baslik, string deger, string ikon, string? renk = null, string? alt = null) => throw new NotImplementedException();
    public static UIElement ListeOgesi(string baslik, string alt, string renk, UIElement sag) => throw new NotImplementedException();
    public static TextBlock Yazi(string metin, bool ikincil = false, double boyut = 13, bool kalin = false, bool kaydir = false) => throw new NotImplementedException();
    public static UIElement UstBaslik(string metin) => throw new NotImplementedException();
    public static UIElement Bolum(string baslik, UIElement icerik) => throw new NotImplementedException();
    public static TabloGorunumu Tablo(IReadOnlyList<TabloSutunu> sutunlar, IEnumerable<object?[]> satirlar, object?[]? toplam = null, Action<int>? secim = null, string? bosMesaj = null, bool baslikGoster = true) => throw new NotImplementedException();
    public static Button Buton(string metin, string stil, string? ikon, Action tikla, string? ipucu = null) => throw new NotImplementedException();
    public static Border Uyari(string metin, string tur = "uyari") => throw new NotImplementedException();
    public static TextBlock Ipucu(string metin) => throw new NotImplementedException();
    public static UIElement Rozet(string metin, string renk, bool notr = false) => throw new NotImplementedException();
    public static TarihAlani Tarih(string? etiket, DateTime? deger) => throw new NotImplementedException();
    public static UIElement Kart(UIElement icerik, string? baslik = null, UIElement? sagUst = null) => throw new NotImplementedException();
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> secenekler, string? secili = null, string? placeholder = null, bool bosSecilebilir = false, string? ipucu = null, Action<string?>? degisti = null) => throw new NotImplementedException();
    public static SecimAlani Secim(string? etiket, IReadOnlyList<KeyValuePair<string, string>> secenekler, string? secili = null) => throw new NotImplementedException();
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk) => throw new NotImplementedException();
    public static UIElement Bos(string mesaj, string ikon, UIElement? eylem = null) => throw new NotImplementedException();
    public static MetinAlani Metin(string? etiket = null, string? deger = null, string? placeholder = null, bool zorunlu = false) => throw new NotImplementedException();
    public static MetinAlani UzunMetin(string etiket) => throw new NotImplementedException();
    public static ParaAlani Para(string etiket, decimal? deger, bool zorunlu) => throw new NotImplementedException();
    public static OnayAlani Anahtar(string etiket) => throw new NotImplementedException();
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar) => throw new NotImplementedException();
    public static Button SimgeButon(string ikon, string ipucu, Action tikla) => throw new NotImplementedException();
    public static UIElement Kolonlar(double aralik, params (UIElement Oge, double Oran)[] kolonlar) => throw new NotImplementedException();
    public static Button Baglanti(string metin, Action tikla) => throw new NotImplementedException();
    public static UIElement Baslik(string metin, int seviye) => throw new NotImplementedException();
}

public static class Gezgin
{
    public static void Ac(string varlik, long id) => throw new NotImplementedException();
    public static void Sayfa(string sayfa, object? parametreler = null) => throw new NotImplementedException();
    public static long? YeniKayit(string varlik, object? degerler = null) => throw new NotImplementedException();
    public static void Yazdir(string varlik, long id, string belge) => throw new NotImplementedException();
    public static void Liste(string varlik) => throw new NotImplementedException();
    public static void Rapor(string ad) => throw new NotImplementedException();
}

public static class Ileti
{
    public static void Baglanti(string adres) => throw new NotImplementedException();
    public static bool Sor(string mesaj, string baslik, string evet, string hayir) => throw new NotImplementedException();
}

public static class RenkPaleti
{
    public static string Anahtar(string renk, string? tur = null) => throw new NotImplementedException();
}

public static partial class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args) => throw new NotImplementedException();
}
