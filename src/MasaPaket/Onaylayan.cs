namespace MasaPaket;

/// <summary>
/// İkram ve iptali onaylayan kişi: görevi ve adı.
/// </summary>
/// <param name="Id">Personel kimliği (yoksa null).</param>
/// <param name="Gorev">Görev — ör. "yonetici", "kasiyer".</param>
/// <param name="Ad">Kişinin adı.</param>
public sealed record Onaylayan(long? Id, string Gorev, string Ad);
