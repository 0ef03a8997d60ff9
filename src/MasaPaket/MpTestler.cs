namespace MasaPaket;

using CY.Arayuz;

/// <summary>Sektörün öz denetimleri: çatının test kipinde demo veri üzerinde çalışır.</summary>
public static class MpTestler
{
    public static void Kaydet(Davranis d)
    {
    }
}
