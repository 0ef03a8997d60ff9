// Üreticinin CY çatısının yerine geçen kod: belge parçalarının iç modeli ve düz metin hâli.
namespace CY.Belge;

using System.Text;

internal abstract record Parca;

internal sealed record UstParca(string Firma, string? Adres, string? Telefon, string Baslik, string? AltBaslik, string Tarih) : Parca;

internal sealed record BolumParca(string Baslik) : Parca;

internal sealed record TanimParca(IReadOnlyList<(string Etiket, string Deger)> Satirlar) : Parca;

internal sealed record TabloParca(IReadOnlyList<string> Basliklar, IReadOnlyList<IReadOnlyList<string>> Satirlar, IReadOnlySet<int> Saglar,
                                  IReadOnlyList<string>? Toplam, IReadOnlyList<float>? Genislikler) : Parca;

internal sealed record IkiSutunParca(IReadOnlyList<Parca> Sol, IReadOnlyList<Parca> Sag) : Parca;

internal sealed record KutuParca(string Baslik, IReadOnlyList<Parca> Icerik) : Parca
{
    public static KutuParca Satirlardan(string? baslik, IReadOnlyList<string>? satirlar) =>
        new(baslik ?? "", [new SatirlarParca((satirlar ?? []).Select(s => s ?? "").ToList())]);
}

/// <summary>Kutu içindeki düz satırlar.</summary>
internal sealed record SatirlarParca(IReadOnlyList<string> Satirlar) : Parca;

internal sealed record KutularParca(IReadOnlyList<KutuParca> Kutular) : Parca;

internal sealed record ToplamlarParca(IReadOnlyList<(string Etiket, string Deger)> Satirlar) : Parca;

internal sealed record NotParca(string Metin) : Parca;

internal sealed record ParagrafParca(string Metin) : Parca;

internal sealed record UzunMetinParca(string Baslik, string Metin) : Parca;

internal sealed record ImzalarParca(IReadOnlyList<Imza> Imzalar) : Parca;

/// <summary>Parçaların düz metin yazımı.</summary>
internal static class DuzMetin
{
    public static string Sade(string? metin) => (metin ?? "").Replace("**", "").Replace("\r", "");

    static string Hucre(string? metin) => Sade(metin).Replace("\n", " / ");

    public static void Yaz(StringBuilder sb, IEnumerable<Parca> parcalar, string girinti)
    {
        void Satir(string metin)
        {
            foreach (var s in Sade(metin).Split('\n')) sb.Append(girinti).Append(s).Append('\n');
        }

        foreach (var parca in parcalar)
        {
            switch (parca)
            {
                case UstParca u:
                    Satir(u.Firma);
                    var iletisim = string.Join(" · ", new[] { u.Adres, u.Telefon }.Where(s => !string.IsNullOrWhiteSpace(s)));
                    if (iletisim.Length > 0) Satir(iletisim);
                    Satir("== " + u.Baslik + " ==");
                    if (!string.IsNullOrWhiteSpace(u.AltBaslik)) Satir(u.AltBaslik!);
                    if (u.Tarih.Length > 0) Satir(u.Tarih);
                    break;
                case BolumParca b:
                    Satir("## " + b.Baslik);
                    break;
                case TanimParca t:
                    foreach (var (e, d) in t.Satirlar) Satir(e + ": " + Hucre(d));
                    break;
                case TabloParca t:
                    if (t.Basliklar.Count > 0) Satir(string.Join(" | ", t.Basliklar.Select(Hucre)));
                    foreach (var s in t.Satirlar) Satir(string.Join(" | ", s.Select(Hucre)));
                    if (t.Toplam is not null) Satir("= " + string.Join(" | ", t.Toplam.Select(Hucre)));
                    break;
                case IkiSutunParca i:
                    Yaz(sb, i.Sol, girinti);
                    Yaz(sb, i.Sag, girinti);
                    break;
                case KutuParca k:
                    Satir("[" + k.Baslik + "]");
                    Yaz(sb, k.Icerik, girinti + "  ");
                    break;
                case SatirlarParca s:
                    foreach (var m in s.Satirlar) Satir(m);
                    break;
                case KutularParca k:
                    Yaz(sb, k.Kutular, girinti);
                    break;
                case ToplamlarParca t:
                    foreach (var (e, d) in t.Satirlar) Satir(e + ": " + Hucre(d));
                    break;
                case NotParca n:
                    Satir(n.Metin);
                    break;
                case ParagrafParca p:
                    Satir(p.Metin);
                    break;
                case UzunMetinParca u:
                    Satir(u.Baslik + ":");
                    Satir(u.Metin);
                    break;
                case ImzalarParca i:
                    Satir("İmza: " + string.Join(" | ", i.Imzalar.Select(m => m.Baslik + (string.IsNullOrWhiteSpace(m.Ad) ? "" : " (" + m.Ad + ")"))));
                    break;
            }
        }
    }
}
