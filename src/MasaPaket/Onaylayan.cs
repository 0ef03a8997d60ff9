namespace MasaPaket;

/// <summary>
/// Onaylayan kişi kaydı: görev/makam adı ve kişinin adı.
/// </summary>
/// <param name="Id">Birincil anahtarı.</param>
/// <param name="Gorev">Görev/makam adı — ör. "Bakteriyoloji Uzmanı".</param>
/// <param name="Ad">Kişinin adı.</param>
public sealed record Onaylayan(long? Id, string Gorev, string Ad);
