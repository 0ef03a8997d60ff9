// Üreticinin CY çatısının yerine geçen kod: kullanıcıya gösterilen hatalar ve kaydetme seçenekleri.
namespace CY.Veri;

/// <summary>Kullanıcıya olduğu gibi gösterilecek iş kuralı hatası.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>Doğrulama hatası: alan → mesaj.</summary>
public class DogrulamaHatasi : Hata
{
    public DogrulamaHatasi(IReadOnlyDictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) => Hatalar = hatalar;
    public IReadOnlyDictionary<string, string> Hatalar { get; }
}

/// <summary>Kaydetme seçenekleri: Sessiz = bildirim ve iz kaydı yok; Denetim = zorunlu alan / seçenek denetimi.</summary>
public class KaydetSecenek
{
    public bool Sessiz { get; set; }
    public bool Denetim { get; set; } = true;
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
}
