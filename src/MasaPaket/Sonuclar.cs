/*
 * Declares result and context types for reports and POS operations. These are channel summaries,
 * commission-shift totals, product sales rows with their two thresholds, POS input context and POS
 * outcomes. Most members are init-only or positional record values. Only `UrunSatisSatiri.Pay`,
 * `UrunSatisSatiri.Sinif` and the `PosSonucu` properties can be assigned after construction.
 */
using System;
using System.Collections.Generic;
using CY.Veri;

namespace MasaPaket;

/// <summary>Tek raporda gosterilen kanal ozeti — net, maliyet, kurye, kar + kanalin
/// kendi goruntu bilgileri (<c>Ad</c>, <c>Tur</c>).</summary>
public sealed class KanalOzeti
{
    /// <summary>
    /// `null!` only silences the nullable warning, so this stays null if an initializer omits it.
    /// </summary>
    public Kayit Kanal { get; init; } = null!;
    public string Ad { get; init; } = "—";
    public string Tur { get; init; } = "salon";
    public long Adet { get; init; }
    public decimal Brut { get; init; }
    public decimal Kdv { get; init; }
    public decimal Komisyon { get; init; }
    public decimal Net { get; init; }
    public decimal Maliyet { get; init; }
    public decimal Kurye { get; init; }
    public decimal Kar { get; init; }
}

/// <summary>Platform komisyon kaymasi toplami.</summary>
public sealed record KaymaSonucu(
    decimal Komisyon,
    long PlatformAdet,
    long KendiAdet,
    decimal KendiPay,
    decimal OrtKurye,
    decimal Kazanc,
    decimal Oran);

/// <summary>Urun satis raporunun bir satiri: ciro, maliyet ve
/// Yildiz/At/Bulmaca/Kopek siniflandirmasi.</summary>
public sealed class UrunSatisSatiri
{
    public long UrunId { get; init; }
    public string Ad { get; init; } = string.Empty;
    public decimal Adet { get; init; }
    public decimal IkramAdet { get; init; }
    public decimal Ciro { get; init; }
    public decimal Net { get; init; }
    public decimal Maliyet { get; init; }
    public decimal Katki { get; init; }
    public decimal BirimKatki { get; init; }
    public decimal MaliyetOrani { get; init; }
    /// <summary>
    /// Unlike the init-only members above, `Pay` and `Sinif` are settable, so they can be filled in
    /// after the row exists.
    /// </summary>
    public decimal Pay { get; set; }
    /// <summary>Siniflandirma: "yildiz" | "at" | "bulmaca" | "kopek".</summary>
    public string Sinif { get; set; } = "kopek";
}

public sealed record UrunSatisSonucu(
    List<UrunSatisSatiri> Liste,
    decimal PopEsik,
    decimal KatkiEsik);

/// <summary>
/// Every parameter has a default, so `new PosBaglami()` gives zeros and an empty platform string.
/// </summary>
public sealed record PosBaglami(long Masa = 0, long YeniKanal = 0, long Musteri = 0,
                                string PlatformNo = "");

public sealed record PaketSonucu(string Mesaj, string? GitSayfa = null,
                                 Dictionary<string, string?>? GitParametre = null);

public sealed class PosSonucu
{
    public long? Adisyon { get; set; }
    public string? Mesaj { get; set; }
    public bool Plan { get; set; }
    public string? Fis { get; set; }
    /// <summary>
    /// The property is get-only, but the dictionary itself stays mutable. The ordinal comparer
    /// makes keys case-sensitive, so "Not" and "not" are separate entries.
    /// </summary>
    public Dictionary<string, string> Ek { get; } =
        new(StringComparer.Ordinal);
}
