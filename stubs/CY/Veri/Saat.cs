// Üreticinin CY çatısının yerine geçen kod: dondurulabilen saat.
namespace CY.Veri;

/// <summary>Programın saati; Sabitle ile (iç içe de) dondurulabilir.</summary>
public static class Saat
{
    private static readonly AsyncLocal<DateTime?> sabit = new();

    public static DateTime Simdi => sabit.Value ?? DateTime.Now;
    public static DateTime Bugun => Simdi.Date;

    /// <summary>Dispose edilene dek Simdi/Bugun verilen ana sabitlenir; bırakılınca önceki hale döner.</summary>
    public static IDisposable Sabitle(DateTime an)
    {
        var onceki = sabit.Value;
        sabit.Value = an;
        return new Birak(() => sabit.Value = onceki);
    }

    private sealed class Birak(Action a) : IDisposable
    {
        private Action? a = a;
        public void Dispose() { a?.Invoke(); a = null; }
    }
}
