// Üreticinin CY çatısının yerine geçen kod: "bu tablonun kayıtları değişti" duyurusu.
namespace CY.Arayuz;

/// <summary>Kayıt değişikliği duyurusu; açık ekranlar Duyuruldu olayıyla kendini yeniler.</summary>
public static class KayitIslemleri
{
    /// <summary>true iken otomatik yenileme yapılmaz (ekran görüntüsü / başsız çalışma).</summary>
    public static bool Sessiz { get; set; }
    public static event Action<string, long>? Duyuruldu;
    public static void Duyur(string varlik, long id = 0) => Duyuruldu?.Invoke(varlik, id);
}
