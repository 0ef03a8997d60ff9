// Üreticinin CY çatısının yerine geçen kod: kayıt (sütun adı → değer) ve liste koşulu.
namespace CY.Veri;

using System.Collections;

/// <summary>Bir satır: sütun adı → değer. Olmayan anahtar null okunur.</summary>
public class Kayit : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly Dictionary<string, object?> d = new(StringComparer.Ordinal);

    public object? this[string alan]
    {
        get => d.TryGetValue(alan, out var v) ? v : null;
        set => d[alan] = value;
    }
    public int Count => d.Count;
    public IEnumerable<string> Keys => d.Keys;
    public bool ContainsKey(string alan) => d.ContainsKey(alan);
    internal bool Remove(string alan) => d.Remove(alan);
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => d.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public long Id => Tam("id");
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => this[alan] is null ? null : Cevir.Metin(this[alan]);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public long? TamVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Cevir.Tam(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public decimal? OndalikVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Cevir.Ondalik(this[alan]);
    /// <summary>null, boş metin, 0 ya da false.</summary>
    public bool Bos(string alan) => Cevir.Bos(this[alan]);
    /// <summary>Değeri var (null ya da boş metin değil).</summary>
    public bool Var(string alan) => !Cevir.NullVeyaBos(this[alan]);

    /// <summary>Bu kaydın kopyası, üstüne diğerinin değerleri yazılmış olarak.</summary>
    public Kayit Birlestir(Kayit diger)
    {
        var k = Kopya();
        foreach (var (a, v) in diger) k[a] = v;
        return k;
    }
    internal Kayit Kopya()
    {
        var k = new Kayit();
        foreach (var (a, v) in d) k[a] = v;
        return k;
    }
}

/// <summary>Listele süzgeci: "alan" → eşit / IS NULL / IN (...); "alan &gt;", "&gt;=", "&lt;", "&lt;=", "!=" ekleri.</summary>
public class Kosul : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly List<KeyValuePair<string, object?>> l = [];
    public object? this[string alan] { set => l.Add(new(alan, value)); }
    public int Count => l.Count;
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => l.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
