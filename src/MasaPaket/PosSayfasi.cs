namespace MasaPaket;

using CY.Arayuz;
using CY.Veri;

/// <summary>Masa planı ve adisyon ekranı.</summary>
public static class PosSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b) => Ui.Bos("Adisyon ekranı hazırlanıyor.", "izgara");
}
