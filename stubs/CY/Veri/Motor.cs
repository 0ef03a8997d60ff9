// Üreticinin CY çatısının yerine geçen kod: model formüllerini SQLite ile hesaplayan motor.
namespace CY.Veri;

using System.Text;

/// <summary>Formül alanlarını hesaplar: her formül, kaydın değerleri üzerinde SQLite ifadesi olarak, model sırasıyla çalışır.</summary>
public class Motor
{
    private readonly Db db;
    private readonly Dictionary<string, (string Sql, List<string> Girdiler, string[] Turler, List<AlanTanim> Formuller)> sorgular = new(StringComparer.Ordinal);

    internal Motor(Db db) => this.db = db;

    /// <summary>Kaydın formül alanlarını yerinde doldurur.</summary>
    public void FormulHesapla(VarlikTanim varlik, Kayit kayit)
    {
        var s = Sorgu(varlik);
        if (s.Formuller.Count == 0) return;
        var p = new object?[s.Girdiler.Count];
        for (var i = 0; i < p.Length; i++) p[i] = Db.SutunDegeri(kayit[s.Girdiler[i]], s.Turler[i]);
        Kayit? sonuc;
        try { sonuc = db.Satir(s.Sql, p); }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new Hata($"«{varlik.Ad}» formülleri hesaplanamadı: {e.Message}");
        }
        if (sonuc == null) return;
        foreach (var f in s.Formuller) kayit[f.Ad] = Uygulama.Tipli(f, sonuc[f.Ad]);
    }

    /// <summary>Önbelleği temizler (ham Db yazımlarından sonra çağrılır).</summary>
    public void OnbellekTemizle() { }

    /// <summary>Tek sorgu: en içte kaydın değerleri, her katmanda bir formül alanı ifadesiyle yeniden tanımlanır.</summary>
    private (string Sql, List<string> Girdiler, string[] Turler, List<AlanTanim> Formuller) Sorgu(VarlikTanim v)
    {
        lock (sorgular)
        {
            if (sorgular.TryGetValue(v.Ad, out var s)) return s;
            var girdiler = new List<string> { "id" };
            girdiler.AddRange(v.Alanlar.Keys);
            girdiler.AddRange(["olusturma", "guncelleme", "olusturan_id"]);
            var turler = girdiler.Select(g => v.Alan(g)?.SqlTur ?? (g is "id" or "olusturan_id" ? "INTEGER" : "TEXT")).ToArray();
            var formuller = v.Alanlar.Values.Where(a => a.Formul != null).ToList();
            var sql = "SELECT " + string.Join(", ", girdiler.Select(g => "? AS " + Db.Ad(g)));
            foreach (var f in formuller)
                sql = "SELECT " + string.Join(", ", girdiler.Select(g => g == f.Ad ? "(" + f.Formul + ") AS " + Db.Ad(g) : Db.Ad(g))) + " FROM (" + sql + ")";
            if (formuller.Count > 0)
                sql = "SELECT " + string.Join(", ", formuller.Select(f => Db.Ad(f.Ad))) + " FROM (" + sql + ")";
            s = (sql, girdiler, turler, formuller);
            sorgular[v.Ad] = s;
            return s;
        }
    }
}
