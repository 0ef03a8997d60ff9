// Üreticinin CY çatısının yerine geçen kod: SQLite veritabanı erişimi (? yer tutuculu SQL, işlem/transaction).
namespace CY.Veri;

using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

/// <summary>Tek SQLite dosyası üzerinde, kodun yazdığı SQL'i (? yer tutucularıyla) çalıştırır.</summary>
public class Db : IDisposable
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly SqliteConnection baglanti;
    private readonly Dictionary<string, (SqliteCommand Komut, int Sayi)> komutlar = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Dictionary<string, string>> sutunlar = new(StringComparer.OrdinalIgnoreCase);
    private readonly object kilit = new();
    private SqliteTransaction? islem;
    private int derinlik;

    internal Db(string dosya)
    {
        Dosya = dosya;
        baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false }.ToString());
        baglanti.Open();
        // Günlük kipi DELETE (varsayılan): işlem bitince her şey ana dosyadadır; açık uygulamanın dosyası kopyalanabilir.
        Calistir("PRAGMA synchronous = NORMAL");
        Calistir("PRAGMA foreign_keys = OFF");
    }

    internal string Dosya { get; }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } d ? Cevir.Metin(d) : null;

    /// <summary>İlk satırın ilk sütunu; satır yoksa null.</summary>
    public object? Deger(string sql, params object?[] p)
    {
        lock (kilit)
        {
            using var r = Komut(sql, p).ExecuteReader();
            return r.Read() && r.FieldCount > 0 ? Oku(r, 0) : null;
        }
    }

    public Kayit? Satir(string sql, params object?[] p)
    {
        lock (kilit)
        {
            using var r = Komut(sql, p).ExecuteReader();
            return r.Read() ? SatirOku(r) : null;
        }
    }

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        lock (kilit)
        {
            var l = new List<Kayit>();
            using var r = Komut(sql, p).ExecuteReader();
            while (r.Read()) l.Add(SatirOku(r));
            return l;
        }
    }

    public List<long> KolonTam(string sql, params object?[] p)
    {
        lock (kilit)
        {
            var l = new List<long>();
            using var r = Komut(sql, p).ExecuteReader();
            while (r.Read()) l.Add(Cevir.Tam(Oku(r, 0)));
            return l;
        }
    }

    /// <summary>INSERT / UPDATE / DELETE gibi sonuç döndürmeyen SQL.</summary>
    public void Sorgu(string sql, params object?[] p) => Calistir(sql, p);

    /// <summary>Verilen sütunları ham olarak günceller (kural / formül çalışmaz). Tabloda olmayan anahtarlar atlanır.</summary>
    public void Guncelle(string tablo, Kayit degerler, long id)
    {
        var s = Sutunlar(tablo);
        var adlar = degerler.Keys.Where(a => a != "id" && (s.Count == 0 || s.ContainsKey(a))).ToList();
        if (adlar.Count == 0) return;
        var sql = "UPDATE " + Ad(tablo) + " SET " + string.Join(", ", adlar.Select(a => Ad(a) + " = ?")) + " WHERE id = ?";
        var p = adlar.Select(a => (object?)SutunDegeri(degerler[a], s.GetValueOrDefault(a))).Append(id).ToArray();
        Calistir(sql, p);
    }

    /// <summary>Ham satır ekler (kural / formül çalışmaz). Tabloda olmayan anahtarlar atlanır.</summary>
    public void Ekle(string tablo, Kayit degerler) => EkleId(tablo, degerler);

    internal long EkleId(string tablo, Kayit degerler)
    {
        var s = Sutunlar(tablo);
        var adlar = degerler.Keys.Where(a => s.Count == 0 || s.ContainsKey(a)).ToList();
        var sql = adlar.Count == 0 ? "INSERT INTO " + Ad(tablo) + " DEFAULT VALUES"
            : "INSERT INTO " + Ad(tablo) + " (" + string.Join(", ", adlar.Select(Ad)) + ") VALUES (" + string.Join(", ", adlar.Select(_ => "?")) + ")";
        lock (kilit)
        {
            Calistir(sql, adlar.Select(a => (object?)SutunDegeri(degerler[a], s.GetValueOrDefault(a))).ToArray());
            return Cevir.Tam(Komut("SELECT last_insert_rowid()", []).ExecuteScalar());
        }
    }

    /// <summary>İşlem (transaction): iç içe çağrılar dıştakine katılır (savepoint ile); hata olursa geri alınır.</summary>
    public T Islem<T>(Func<T> fn)
    {
        lock (kilit)
        {
            if (islem == null)
            {
                islem = baglanti.BeginTransaction();
                try
                {
                    var sonuc = fn();
                    islem.Commit();
                    return sonuc;
                }
                catch
                {
                    try { islem.Rollback(); } catch { /* bağlantı zaten geri aldıysa */ }
                    throw;
                }
                finally
                {
                    islem.Dispose();
                    islem = null;
                    derinlik = 0;
                }
            }
            var dis = islem!;
            var ad = "sp" + (++derinlik).ToString(Inv);
            dis.Save(ad);
            try
            {
                var sonuc = fn();
                dis.Release(ad);
                return sonuc;
            }
            catch
            {
                try { dis.Rollback(ad); dis.Release(ad); } catch { /* dış işlem geri alır */ }
                throw;
            }
            finally { derinlik--; }
        }
    }

    internal void Islem(Action fn) => Islem<bool>(() => { fn(); return true; });

    /// <summary>Bir sütunun yyyy-MM kısmını veren SQL ifadesi.</summary>
    public string AyIfadesi(string kolon) => "substr(" + kolon + ",1,7)";

    // ---------------- iç yardımcılar ----------------

    internal void Calistir(string sql, params object?[] p)
    {
        lock (kilit) Komut(sql, p).ExecuteNonQuery();
    }

    /// <summary>Tablonun sütunları (ad → SQL türü); tablo yoksa boş.</summary>
    internal Dictionary<string, string> Sutunlar(string tablo)
    {
        lock (kilit)
        {
            if (sutunlar.TryGetValue(tablo, out var s)) return s;
            s = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var r = Komut("SELECT name, type FROM pragma_table_info(?)", [tablo]).ExecuteReader())
                while (r.Read()) s[r.GetString(0)] = r.IsDBNull(1) ? "" : r.GetString(1).ToUpperInvariant();
            if (s.Count > 0) sutunlar[tablo] = s;
            return s;
        }
    }

    internal void SemaDegisti() { lock (kilit) { sutunlar.Clear(); foreach (var k in komutlar.Values) k.Komut.Dispose(); komutlar.Clear(); } }

    internal static string Ad(string ad) => "\"" + ad.Replace("\"", "\"\"") + "\"";

    /// <summary>Değeri sütun türüne uygun biçime getirir (REAL → double, INTEGER → long, TEXT → metin).</summary>
    internal static object? SutunDegeri(object? d, string? sqlTur)
    {
        if (d is null || d is DBNull) return null;
        switch (sqlTur)
        {
            case "REAL":
                if (d is string s1) { if (s1.Trim().Length == 0) return null; return Tr.SayiCoz(s1) is decimal m1 ? (double)m1 : s1; }
                return d is bool or long or int or decimal or double or float or short or byte ? (double)Cevir.Ondalik(d) : d;
            case "INTEGER":
                if (d is string s2) { if (s2.Trim().Length == 0) return null; return Tr.SayiCoz(s2) is decimal m2 && m2 == Math.Truncate(m2) ? (long)m2 : s2; }
                if (d is decimal or double or float) { var m = Cevir.Ondalik(d); return m == Math.Truncate(m) ? (long)m : (double)m; }
                return d is bool or long or int or short or byte ? Cevir.Tam(d) : d;
            case "TEXT":
                return d is string ? d : d is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss", Inv) : d is IEnumerable e and not string ? string.Join(",", e.Cast<object?>().Select(Cevir.Metin)) : Cevir.Metin(d);
            default:
                return d;
        }
    }

    private SqliteCommand Komut(string sql, object?[]? p)
    {
        p ??= [];
        if (!komutlar.TryGetValue(sql, out var k))
        {
            var (metin, sayi) = Cevirici(sql);
            var c = baglanti.CreateCommand();
            c.CommandText = metin;
            for (var i = 0; i < sayi; i++) c.Parameters.Add(new SqliteParameter("$p" + i.ToString(Inv), DBNull.Value));
            k = (c, sayi);
            if (komutlar.Count > 2000) { foreach (var x in komutlar.Values) x.Komut.Dispose(); komutlar.Clear(); }
            komutlar[sql] = k;
        }
        if (p.Length != k.Sayi) throw new Hata($"SQL parametre sayısı uyuşmuyor ({k.Sayi} yer tutucu, {p.Length} değer): {sql}");
        for (var i = 0; i < p.Length; i++) k.Komut.Parameters[i].Value = Baglanacak(p[i]);
        k.Komut.Transaction = islem;
        return k.Komut;
    }

    private static object Baglanacak(object? d) => d switch
    {
        null or DBNull => DBNull.Value,
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        int i => (long)i,
        long or double or string or byte[] => d,
        float f => (double)f,
        short or byte or uint => Convert.ToInt64(d, Inv),
        DateTime t => t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        Enum e => e.ToString(),
        IEnumerable e => string.Join(",", e.Cast<object?>().Select(Cevir.Metin)),
        _ => Cevir.Metin(d)
    };

    /// <summary>? yer tutucularını $p0, $p1… adlarına çevirir (metin, tırnaklı ad ve yorumların içindekilere dokunmaz).</summary>
    private static (string, int) Cevirici(string sql)
    {
        var sb = new StringBuilder(sql.Length + 16);
        var n = 0;
        for (var i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            if (c is '\'' or '"' or '`' or '[')
            {
                var son = c == '[' ? ']' : c;
                var j = sql.IndexOf(son, i + 1);
                while (j >= 0 && c != '[' && j + 1 < sql.Length && sql[j + 1] == son) j = sql.IndexOf(son, j + 2);
                if (j < 0) j = sql.Length - 1;
                sb.Append(sql, i, j - i + 1);
                i = j;
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                var j = sql.IndexOf('\n', i);
                if (j < 0) j = sql.Length - 1;
                sb.Append(sql, i, j - i + 1);
                i = j;
            }
            else if (c == '?' && !(i + 1 < sql.Length && char.IsAsciiDigit(sql[i + 1])))
                sb.Append("$p").Append(n++.ToString(Inv));
            else sb.Append(c);
        }
        return (sb.ToString(), n);
    }

    private static object? Oku(SqliteDataReader r, int i)
    {
        if (r.IsDBNull(i)) return null;
        var d = r.GetValue(i);
        return d is double x ? (double.IsFinite(x) ? (decimal)x : 0m) : d;
    }

    private static Kayit SatirOku(SqliteDataReader r)
    {
        var k = new Kayit();
        for (var i = 0; i < r.FieldCount; i++) k[r.GetName(i)] = Oku(r, i);
        return k;
    }

    public void Dispose()
    {
        lock (kilit)
        {
            foreach (var k in komutlar.Values) k.Komut.Dispose();
            komutlar.Clear();
            baglanti.Dispose();
        }
    }
}
