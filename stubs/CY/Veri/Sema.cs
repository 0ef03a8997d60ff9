// Üreticinin CY çatısının yerine geçen kod: veritabanı şemasını modelden kurar (eksik tablo ve sütunları ekler).
namespace CY.Veri;

using System.Globalization;

/// <summary>Modeldeki tabloları ve çatının tablolarını kurar; eksik sütunları ALTER TABLE ile ekler.</summary>
internal static class Sema
{
    private static readonly (string Tablo, string[] Sutunlar)[] Cati =
    [
        ("sistem_kullanici", ["ad TEXT", "eposta TEXT", "sifre_ozet TEXT", "rol TEXT", "telefon TEXT", "aktif INTEGER DEFAULT 1", "olusturma TEXT", "guncelleme TEXT", "olusturan_id INTEGER"]),
        ("sistem_kayit", ["zaman TEXT", "kullanici_id INTEGER", "islem TEXT", "varlik TEXT", "kayit_id INTEGER", "aciklama TEXT"]),
        ("sistem_posta", ["zaman TEXT", "alicilar TEXT", "konu TEXT", "html TEXT", "kategori TEXT"]),
    ];

    public static void Kur(Db db, Tanim tanim)
    {
        db.Islem(() =>
        {
            db.Calistir("CREATE TABLE IF NOT EXISTS sistem_ayar (anahtar TEXT PRIMARY KEY, deger TEXT)");
            foreach (var (t, s) in Cati) TabloKur(db, t, s.Select(x => (x.Split(' ')[0], x)).ToList());
            foreach (var v in tanim.Varliklar.Values)
            {
                var sutunlar = new List<(string Ad, string Tanim)>();
                foreach (var a in v.Alanlar.Values)
                    sutunlar.Add((a.Ad, Db.Ad(a.Ad) + " " + a.SqlTur + Varsayilan(a)));
                foreach (var u in tanim.Varliklar.Values)
                    if (u.KalemTablosu == v.Ad && u.KalemBag is { } b && v.Alan(b) == null && sutunlar.All(x => x.Ad != b))
                        sutunlar.Add((b, Db.Ad(b) + " INTEGER")); // kalem bağı modelde yazılmamışsa
                sutunlar.Add(("olusturma", "olusturma TEXT"));
                sutunlar.Add(("guncelleme", "guncelleme TEXT"));
                sutunlar.Add(("olusturan_id", "olusturan_id INTEGER"));
                TabloKur(db, v.Ad, sutunlar);
                foreach (var a in v.Alanlar.Values.Where(a => a.Tur == "baglanti"))
                    db.Calistir($"CREATE INDEX IF NOT EXISTS {Db.Ad("ix_" + v.Ad + "_" + a.Ad)} ON {Db.Ad(v.Ad)} ({Db.Ad(a.Ad)})");
                foreach (var u in tanim.Varliklar.Values.Where(u => u.KalemTablosu == v.Ad && u.KalemBag != null))
                    db.Calistir($"CREATE INDEX IF NOT EXISTS {Db.Ad("ix_" + v.Ad + "_" + u.KalemBag)} ON {Db.Ad(v.Ad)} ({Db.Ad(u.KalemBag!)})");
            }
        });
        db.SemaDegisti();
    }

    private static void TabloKur(Db db, string tablo, List<(string Ad, string Tanim)> sutunlar)
    {
        db.Calistir($"CREATE TABLE IF NOT EXISTS {Db.Ad(tablo)} (id INTEGER PRIMARY KEY AUTOINCREMENT, {string.Join(", ", sutunlar.Select(s => s.Tanim))})");
        db.SemaDegisti();
        var var = db.Sutunlar(tablo);
        foreach (var (ad, t) in sutunlar)
            if (!var.ContainsKey(ad)) db.Calistir($"ALTER TABLE {Db.Ad(tablo)} ADD COLUMN {t}");
    }

    private static string Varsayilan(AlanTanim a) => a.Varsayilan switch
    {
        null => "",
        long l => " DEFAULT " + l.ToString(CultureInfo.InvariantCulture),
        decimal m when a.SqlTur != "TEXT" => " DEFAULT " + m.ToString(CultureInfo.InvariantCulture),
        var d when a.SqlTur == "INTEGER" && Cevir.SayisalMi(d) => " DEFAULT " + Cevir.Tam(d).ToString(CultureInfo.InvariantCulture),
        var d when a.SqlTur == "REAL" && Cevir.SayisalMi(d) => " DEFAULT " + Cevir.Ondalik(d).ToString(CultureInfo.InvariantCulture),
        var d => " DEFAULT '" + Cevir.Metin(d).Replace("'", "''") + "'"
    };
}
