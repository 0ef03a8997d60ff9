// Üreticinin CY çatısının yerine geçen kod: e-posta (sunucu yok; iletiler giden kutusu tablosunda tutulur).
namespace CY.Veri;

/// <summary>E-posta: ileti sunucusu olmadığından iletiler sistem_posta tablosuna (giden kutusu) yazılır.</summary>
public class Posta
{
    private readonly Db db;
    internal Posta(Db db) => this.db = db;

    /// <summary>Roldeki aktif kullanıcıların e-postaları (rol null ise yöneticiler).</summary>
    public IReadOnlyList<string> Alicilar(string? rol)
        => db.Satirlar("SELECT eposta FROM sistem_kullanici WHERE aktif = 1 AND rol = ? AND eposta IS NOT NULL AND eposta <> '' ORDER BY id", rol ?? "yonetici")
            .Select(k => k.Metin("eposta")).ToList();

    /// <summary>İletiyi giden kutusuna koyar.</summary>
    public void GonderArkaPlanda(IReadOnlyList<string> alicilar, string konu, string html, string kategori, object? ek)
    {
        if (alicilar.Count == 0) return;
        db.Ekle("sistem_posta", new Kayit
        {
            ["zaman"] = Tr.Simdi(),
            ["alicilar"] = string.Join(",", alicilar),
            ["konu"] = konu,
            ["html"] = html,
            ["kategori"] = kategori
        });
    }
}
