// Üreticinin CY çatısının yerine geçen kod: CY.Belge iskeleti (gövdeler belge bölümünde doldurulur).
namespace CY.Belge
{
    using CY.Veri;

    public class BelgeIcerigi
    {
        public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> satirlar) => throw new NotImplementedException();
        public void Bolum(string baslik) => throw new NotImplementedException();
        public void Tablo(IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IReadOnlyCollection<int>? saglar = null, IReadOnlyList<string>? toplamSatiri = null, IReadOnlyList<float>? genislikler = null) => throw new NotImplementedException();
    }

    public class BelgeYazici : BelgeIcerigi
    {
        public void IkiSutun(Action<BelgeIcerigi> sol, Action<BelgeIcerigi> sag) => throw new NotImplementedException();
        public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar) => throw new NotImplementedException();
        public void Not(string metin) => throw new NotImplementedException();
        public void Paragraf(string metin) => throw new NotImplementedException();
        public void UzunMetin(string baslik, string metin) => throw new NotImplementedException();
        public void Kutu(string baslik, Action<BelgeIcerigi> icerik) => throw new NotImplementedException();
        public void Kutu(string baslik, IReadOnlyList<string> satirlar) => throw new NotImplementedException();
        public void Kutular(params KutuIcerigi[] kutular) => throw new NotImplementedException();
        public void Imzalar(params Imza[] imzalar) => throw new NotImplementedException();
    }

    public record KutuIcerigi(string Baslik, IReadOnlyList<string> Satirlar);

    public record Imza(string Baslik, string? Ad = null)
    {
        public static implicit operator Imza(string baslik) => new(baslik);
    }
}

namespace CY.Arayuz
{
    using CY.Belge;
    using CY.Veri;

    public static class BelgeServisi
    {
        public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik, object? ek, DateTime tarih) => throw new NotImplementedException();
        public static void TabloYaz(BelgeYazici y, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IReadOnlyCollection<int>? enSaglar = null, IReadOnlyList<string>? toplamSatiri = null) => throw new NotImplementedException();
        public static BelgeYazici Olustur(Uygulama app, string varlik, long id, string belge) => throw new NotImplementedException();
    }

    public static class DisaAktar
    {
        public static void Tablo(Uygulama app, string dosyaAdi, string sayfaAdi, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar) => throw new NotImplementedException();
        public static string? Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi) => throw new NotImplementedException();
    }
}
