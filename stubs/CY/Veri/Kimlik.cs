// Üreticinin CY çatısının yerine geçen kod: oturumdaki kullanıcı, rol izinleri ve parola özetleri.
namespace CY.Veri;

using System.Security.Cryptography;

/// <summary>Oturumdaki kullanıcı. Kimse oturum açmamışsa (arka plan işleri, demo yükleyici) her işe yetkilidir.</summary>
public class Kimlik
{
    private readonly Tanim tanim;
    internal Kimlik(Tanim tanim) => this.tanim = tanim;

    /// <summary>Oturumdaki kullanıcının sistem_kullanici satırı (parola özeti hariç); yoksa null.</summary>
    public Kayit? Kullanici { get; internal set; }
    public string Rol => Kullanici?.Metin("rol") ?? "";
    public bool Yonetici => Kullanici == null || Rol == "yonetici";
    public long? KullaniciId => Kullanici?.Id;

    /// <summary>Rol verilenlerden biri mi (yönetici ve oturumsuz çalışma her zaman izinli).</summary>
    public bool RolIzinli(params string[] roller) => Yonetici || roller.Contains(Rol, StringComparer.Ordinal);

    /// <summary>Rolün tabloda izni: islem "oku" ya da "yaz"; "yaz" izni okumayı da kapsar.</summary>
    public bool Izin(string varlik, string islem)
    {
        if (Yonetici) return true;
        if (!tanim.Roller.TryGetValue(Rol, out var izinler)) return false;
        if (!izinler.TryGetValue(varlik, out var izin) && !izinler.TryGetValue("*", out izin)) return false;
        return izin == "yaz" || (islem == "oku" && izin == "oku");
    }

    private const int Tur = 10000;

    /// <summary>PBKDF2 (SHA-256, tuzlu) özet: "tuz:özet" (base64).</summary>
    public static string SifreOzeti(string sifre)
    {
        var tuz = RandomNumberGenerator.GetBytes(16);
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre ?? "", tuz, Tur, HashAlgorithmName.SHA256, 32);
        return Convert.ToBase64String(tuz) + ":" + Convert.ToBase64String(ozet);
    }

    public static bool SifreDogrula(string sifre, string? ozet)
    {
        if (string.IsNullOrEmpty(ozet)) return false;
        var p = ozet.Split(':');
        if (p.Length != 2) return false;
        try
        {
            var tuz = Convert.FromBase64String(p[0]);
            var beklenen = Convert.FromBase64String(p[1]);
            var ozet2 = Rfc2898DeriveBytes.Pbkdf2(sifre ?? "", tuz, Tur, HashAlgorithmName.SHA256, beklenen.Length);
            return CryptographicOperations.FixedTimeEquals(ozet2, beklenen);
        }
        catch (FormatException) { return false; }
    }
}
