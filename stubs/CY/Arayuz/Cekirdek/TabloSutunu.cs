// Üreticinin CY çatısının yerine geçen kod: tablo sütunu tanımı, seçim öğesi ve alan genişliği.
namespace CY.Arayuz;

/// <summary>Tablo sütunu: başlık, sağa yaslama, genişlik oranı ("*", "2*", "Auto", "46"), en küçük genişlik, satır kaydırma.</summary>
public class TabloSutunu
{
    public TabloSutunu(string baslik, bool sag = false, string oran = "*", double minGenislik = 0, bool kaydir = false)
    { Baslik = baslik; Sag = sag; Oran = oran; MinGenislik = minGenislik; Kaydir = kaydir; }
    public string Baslik { get; }
    public bool Sag { get; }
    public string Oran { get; }
    public double MinGenislik { get; }
    public bool Kaydir { get; }

    /// <summary>"Başlık" ya da "Başlık:sag" (sağa yaslı).</summary>
    public static implicit operator TabloSutunu(string tanim)
    {
        tanim ??= "";
        var i = tanim.LastIndexOf(':');
        if (i >= 0 && tanim[(i + 1)..].Trim() == "sag") return new TabloSutunu(tanim[..i], sag: true);
        return new TabloSutunu(tanim);
    }
}

/// <summary>Seçim kutusu öğesi: saklanan değer ve görünen metin.</summary>
public record SecimOgesi(string Deger, string Metin);

/// <summary>Form alanının genişliği.</summary>
public enum AlanGenisligi { Yarim, Tam }
