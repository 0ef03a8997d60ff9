namespace MasaPaket.Tests;

using CY.Arayuz;

/// <summary>Sektörün MpTestler ile kaydettiği öz denetimler, çatının test kipinde (programın --test kipi) çalışır.</summary>
public class OzDenetimTestleri
{
    [Fact]
    public void Oz_denetimler_yeni_demo_veritabaninda_hatasiz_gecer()
    {
        var cikti = new StringWriter();
        int hata = Baslat.Testler(new MasaPaketSektoru(), Ortam.YeniYol(), cikti);
        // The output is the failure message, so a failing check shows by name.
        Assert.True(hata == 0, cikti.ToString());
        Assert.Contains("✓ Masa adisyonu açılır, ödenir, kapanır ve masa boşalır", cikti.ToString());
        // The count must match the number of registered self-checks.
        Assert.Contains("3 passed, 0 failed", cikti.ToString());
    }
}
