// Üreticinin CY çatısının yerine geçen kod: sektör eklentisinin taban sınıfı, marka bilgisi ve ekran senaryoları.
namespace CY.Arayuz;

using CY.Veri;

/// <summary>Sektör eklentisi: marka, giriş metinleri, davranışlar ve ekran senaryoları.</summary>
public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public abstract string GirisBasligi { get; }
    public abstract string SektorSatiri { get; }
    public abstract string FirmaEtiketi { get; }
    public abstract string FirmaOrnegi { get; }
    public abstract string DemoFirmaAdi { get; }
    public abstract void Davranislar(Davranis d);
    public abstract IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app);
    /// <summary>Sektör derlemesindeki gömülü veri modeli kaynağının adı.</summary>
    public virtual string ModelKaynagi => Marka.AsciiAd + ".model.json";
}

/// <summary>Ürün markası (giriş ekranı, pencere başlığı).</summary>
public class Marka
{
    public string Ad { get; init; } = "";
    public string AsciiAd { get; init; } = "";
    public string UrunKodu { get; init; } = "";
    public string Sektor { get; init; } = "";
    public string Slogan { get; init; } = "";
    public string Renk { get; init; } = "";
    public string Ikon { get; init; } = "";
    public string Surum { get; init; } = "";
    /// <summary>"ikon|metin" maddeleri.</summary>
    public IReadOnlyList<string> GirisMaddeleri { get; init; } = [];
}

/// <summary>Ekran görüntüsü senaryosu: hedef "s:sayfa", parametreler anonim nesne.</summary>
public record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);
