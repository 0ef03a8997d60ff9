/*
 * Checks how Mp.Komut reads an operation and its arguments from a record.
 */
namespace MasaPaket.Tests;

using CY.Veri;

/// <summary>Mp'nin yalnız kayıt üzerinde çalışan kuralları.</summary>
public class MpKurallariTestleri
{
    [Fact]
    public void Komut_islem_ve_argumanlari_ayirir_komut_yoksa_islem_alanini_okur()
    {
        Assert.Equal(("adet", "12", "-1"), Mp.Komut(new Kayit { ["komut"] = "adet:12:-1" }));
        // With no komut, islem supplies the operation and both arguments are null.
        Assert.Equal(("gonder", (string?)null, (string?)null), Mp.Komut(new Kayit { ["islem"] = "gonder" }));
    }
}
