// Üreticinin CY çatısının yerine geçen kod: uygulama oturumu — kayıt okuma/yazma kuralları, ayarlar, kullanıcılar, iz kaydı.
namespace CY.Veri;

using System.Collections;
using System.Globalization;
using CY.Arayuz;

/// <summary>Uygulama oturumu: veritabanı, model, sektör davranışları ve oturumdaki kullanıcı.</summary>
public class Uygulama : IDisposable
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    internal Uygulama(string dosya, Tanim tanim, ArayuzSektoru sektor, Davranis davranis)
    {
        Db = new Db(dosya);
        Tanim = tanim;
        Sektor = sektor;
        Davranis = davranis;
        Kimlik = new Kimlik(tanim);
        Motor = new Motor(Db);
        Posta = new Posta(Db);
        Sema.Kur(Db, tanim);
    }

    public Db Db { get; }
    public Kimlik Kimlik { get; }
    public Motor Motor { get; }
    public Posta Posta { get; }
    public Tanim Tanim { get; }
    public bool TestKipi { get; set; }
    public Davranis Davranis { get; }
    public ArayuzSektoru Sektor { get; }

    /// <summary>Bildir ile yükselir: (tür, mesaj). Tür: hata, uyari, bilgi, basari.</summary>
    public event Action<string, string>? Bildirildi;
    public void Bildir(string tur, string mesaj) => Bildirildi?.Invoke(tur, mesaj);

    public void Dispose() => Db.Dispose();

    // ---------------- oturum ----------------

    /// <summary>E-posta ve parolayla oturum açar; yanlışsa false.</summary>
    public bool GirisYap(string eposta, string sifre)
    {
        var k = Db.Satir("SELECT * FROM sistem_kullanici WHERE lower(eposta) = lower(?) AND aktif = 1 ORDER BY id LIMIT 1", (eposta ?? "").Trim());
        if (k == null || !Kimlik.SifreDogrula(sifre ?? "", k.MetinVeyaNull("sifre_ozet"))) return false;
        OturumAc(k);
        KayitEkle("giris", "sistem_kullanici", k.Id, k.Metin("ad"));
        return true;
    }

    internal void OturumAc(Kayit kullanici)
    {
        kullanici.Remove("sifre_ozet");
        Kimlik.Kullanici = kullanici;
    }

    public void CikisYap() => Kimlik.Kullanici = null;

    /// <summary>Kullanıcıyı kullanıcı formunun kurallarıyla (şifre özeti, tekil e-posta, geçerli rol) sessizce ekler.</summary>
    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol, string? telefon = null)
        => Kaydet("sistem_kullanici", new Kayit
        {
            ["ad"] = (adSoyad ?? "").Trim(),
            ["eposta"] = eposta,
            ["sifre_ozet"] = sifre,
            ["rol"] = rol,
            ["telefon"] = telefon,
            ["aktif"] = 1L
        }, null, null, KaydetSecenek.SessizSecenek);

    public string KullaniciAdi(long? id)
        => id is null or 0 ? "" : Db.DegerMetin("SELECT ad FROM sistem_kullanici WHERE id = ?", id.Value) ?? "";

    // ---------------- ayarlar ----------------

    public string? Ayar(string anahtar, string? varsayilan = null)
        => Db.Satir("SELECT deger FROM sistem_ayar WHERE anahtar = ?", anahtar) is { } k ? k.MetinVeyaNull("deger") : varsayilan;

    public T? Ayar<T>(string anahtar, T varsayilan)
        => Ayar(anahtar) is { } s ? Donustur(s, varsayilan) : varsayilan;

    public void AyarYaz(string anahtar, string deger)
        => Db.Sorgu("INSERT INTO sistem_ayar (anahtar, deger) VALUES (?, ?) ON CONFLICT(anahtar) DO UPDATE SET deger = excluded.deger", anahtar, deger);

    /// <summary>Sektör ayarı: kayıtlı değer, yoksa verilen varsayılan.</summary>
    public T SektorAyar<T>(string anahtar, T varsayilan) => Ayar(anahtar, varsayilan)!;
    public long SektorAyarTam(string anahtar, long varsayilan) => Ayar(anahtar) is { } s && Cevir.SayisalMi(s) ? Cevir.Tam(s) : varsayilan;
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => Ayar(anahtar) is { } s && Cevir.SayisalMi(s) ? Cevir.Ondalik(s) : varsayilan;
    public string SektorAyarMetin(string anahtar, string varsayilan) => Ayar(anahtar) ?? varsayilan;
    public bool SektorAyarBool(string anahtar, bool varsayilan) => Ayar(anahtar) is { } s && s.Trim().Length > 0 ? Cevir.Bool(s) : varsayilan;

    private static T Donustur<T>(string s, T varsayilan)
    {
        var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        object? x;
        if (t == typeof(string)) x = s;
        else if (t == typeof(long)) x = Cevir.SayisalMi(s) ? Cevir.Tam(s) : null;
        else if (t == typeof(int)) x = Cevir.SayisalMi(s) ? (int)Cevir.Tam(s) : null;
        else if (t == typeof(decimal)) x = Cevir.SayisalMi(s) ? Cevir.Ondalik(s) : null;
        else if (t == typeof(double)) x = Cevir.SayisalMi(s) ? (double)Cevir.Ondalik(s) : null;
        else if (t == typeof(bool)) x = Cevir.Bool(s);
        else if (t == typeof(object)) x = s;
        else x = null;
        return x is T v ? v : varsayilan;
    }

    // ---------------- gösterim ----------------

    /// <summary>Seçim alanının etiketi (çoklu seçimde virgüllü); seçenek yoksa değerin kendisi.</summary>
    public string Goster(string varlik, string alan, object? deger)
    {
        var a = Tanim.VarlikBul(varlik)?.Alan(alan);
        var s = Cevir.Metin(deger);
        if (a?.Secenekler is { } sec)
        {
            if (a.Tur == "coklu_secim")
                return string.Join(", ", s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(x => sec.TryGetValue(x, out var e) ? e : x));
            if (sec.TryGetValue(s, out var etiket)) return etiket;
        }
        return s;
    }

    /// <summary>Kaydın görünen adı (modeldeki "gorunum" alanı); yoksa "#id"; id 0 ya da kayıt yoksa "".</summary>
    public string GorunumAdi(string varlik, long id)
    {
        if (id == 0) return "";
        if (varlik == "sistem_kullanici") return KullaniciAdi(id);
        var v = Varlik(varlik);
        if (v.GorunumAlani is { } g)
        {
            var k = Db.Satir("SELECT " + Db.Ad(g) + " FROM " + Db.Ad(varlik) + " WHERE id = ?", id);
            if (k == null) return "";
            var s = k.Metin(g);
            return s.Length > 0 ? s : "#" + id.ToString(Inv);
        }
        return Db.DegerTam("SELECT COUNT(*) FROM " + Db.Ad(varlik) + " WHERE id = ?", id) > 0 ? "#" + id.ToString(Inv) : "";
    }

    /// <summary>İz kaydı (sistem_kayit).</summary>
    public void KayitEkle(string islem, string varlik, long? id, string aciklama)
        => Db.Ekle("sistem_kayit", new Kayit
        {
            ["zaman"] = Tr.Simdi(),
            ["kullanici_id"] = Kimlik.KullaniciId,
            ["islem"] = islem,
            ["varlik"] = varlik,
            ["kayit_id"] = id,
            ["aciklama"] = aciklama
        });

    // ---------------- kayıtlar ----------------

    public VarlikTanim Varlik(string ad)
        => Tanim.VarlikBul(ad) ?? throw new Hata($"Veri modelinde «{ad}» tablosu yok.");

    public Kayit? Bul(string varlik, long id)
    {
        var v = Varlik(varlik);
        var k = Db.Satir("SELECT * FROM " + Db.Ad(varlik) + " WHERE id = ?", id);
        if (k != null) Duzelt(v, k);
        return k;
    }

    public List<Kayit> Listele(string varlik, Kosul? kosul = null, string? orderBy = null, int? limit = null)
    {
        var v = Varlik(varlik);
        var p = new List<object?>();
        var sql = "SELECT * FROM " + Db.Ad(varlik) + Sartlar(varlik, kosul, p)
            + " ORDER BY " + (string.IsNullOrWhiteSpace(orderBy) ? "id DESC" : orderBy) + (limit is > 0 ? " LIMIT " + limit.Value.ToString(Inv) : "");
        var l = Db.Satirlar(sql, p.ToArray());
        foreach (var k in l) Duzelt(v, k);
        return l;
    }

    /// <summary>Listele'nin göreceği kayıtların sayısı (aynı liste koşullarıyla).</summary>
    public long Say(string varlik, Kosul? kosul = null)
    {
        Varlik(varlik);
        var p = new List<object?>();
        return Db.DegerTam("SELECT COUNT(*) FROM " + Db.Ad(varlik) + Sartlar(varlik, kosul, p), p.ToArray());
    }

    /// <summary>Sektörün liste koşulları ve verilen koşul: " WHERE …" (yoksa "").</summary>
    private string Sartlar(string varlik, Kosul? kosul, List<object?> p)
    {
        var sartlar = new List<string>();
        foreach (var fn in Davranis.ListeKosullari(varlik))
            if (fn(this) is { } ek) sartlar.AddRange(Kosullar(ek, p));
        if (kosul != null) sartlar.AddRange(Kosullar(kosul, p));
        return sartlar.Count > 0 ? " WHERE " + string.Join(" AND ", sartlar) : "";
    }

    public List<Kayit> Kalemler(string varlik, long ustId)
    {
        var v = Varlik(varlik);
        if (v.KalemTablosu is not { } t || v.KalemBag is not { } bag) throw new Hata($"«{varlik}» tablosunun kalemleri yok.");
        var kv = Varlik(t);
        var l = Db.Satirlar("SELECT * FROM " + Db.Ad(t) + " WHERE " + Db.Ad(bag) + " = ? ORDER BY id ASC", ustId);
        foreach (var k in l) Duzelt(kv, k);
        return l;
    }

    /// <summary>Okunan satırın değerlerini alan türlerine getirir ve sanal alanlarını doldurur.</summary>
    private void Duzelt(VarlikTanim v, Kayit k)
    {
        Tiplendir(v, k);
        foreach (var (alan, hesap) in Davranis.SanalAlanlar(v.Ad)) k[alan] = hesap(k, this);
    }

    /// <summary>Satırdaki model alanlarını alan türlerine getirir.</summary>
    private static void Tiplendir(VarlikTanim v, Kayit k)
    {
        foreach (var a in v.Alanlar.Values)
            if (k.ContainsKey(a.Ad)) k[a.Ad] = Tipli(a, k[a.Ad]);
    }

    /// <summary>Değeri alan türünün C# karşılığına getirir: REAL → decimal, INTEGER → long, TEXT → string.</summary>
    internal static object? Tipli(AlanTanim a, object? d)
    {
        if (d is null || d is DBNull) return null;
        return a.SqlTur switch
        {
            "REAL" => d is string s && Tr.SayiCoz(s) == null ? s : Cevir.Ondalik(d),
            "INTEGER" => d is decimal m && m != Math.Truncate(m) ? m : d is string s2 && !Cevir.SayisalMi(s2) ? s2 : Cevir.Tam(d),
            _ => d is string ? d : Cevir.Metin(d)
        };
    }

    private static readonly string[] Islecler = [">=", "<=", "!=", "<>", ">", "<", "=", "LIKE", "like"];

    private static IEnumerable<string> Kosullar(Kosul kosul, List<object?> p)
    {
        foreach (var (anahtar, deger) in kosul)
        {
            var t = anahtar.Trim();
            var islec = "=";
            foreach (var i in Islecler)
                if (t.EndsWith(" " + i, StringComparison.Ordinal)) { islec = i.ToUpperInvariant(); t = t[..^i.Length].Trim(); break; }
            if (t.Length == 0 || !t.All(c => char.IsAsciiLetterOrDigit(c) || c is '_' or '.')) throw new Hata($"Geçersiz koşul alanı: {anahtar}");
            var sutun = string.Join(".", t.Split('.').Select(Db.Ad));
            var degil = islec is "!=" or "<>";
            if (deger is null) { yield return sutun + (degil ? " IS NOT NULL" : " IS NULL"); continue; }
            if (deger is IEnumerable e and not string)
            {
                var ogeler = e.Cast<object?>().ToList();
                if (ogeler.Count == 0) { yield return degil ? "1 = 1" : "1 = 0"; continue; }
                p.AddRange(ogeler);
                yield return sutun + (degil ? " NOT IN (" : " IN (") + string.Join(", ", ogeler.Select(_ => "?")) + ")";
                continue;
            }
            p.Add(deger);
            yield return sutun + " " + islec + " ?";
        }
    }

    /// <summary>Kaydı kuralları ile saklar ve id'sini döndürür (tek işlem içinde): birleştirme, kalemler, KaydetOnce, formüller,
    /// denetim, numara, yazma, kalemlerin yenilenmesi, KaydetSonra.</summary>
    public long Kaydet(string varlik, Kayit kayit, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? kimin = null)
    {
        var v = Varlik(varlik);
        kimin ??= new KaydetSecenek();
        var sonuc = Db.Islem(() => KaydetIcinde(v, kayit, id, kalemler, kimin));
        if (!kimin.Sessiz) KayitIslemleri.Duyur(varlik, sonuc);
        return sonuc;
    }

    private long KaydetIcinde(VarlikTanim v, Kayit kayit, long? id, IEnumerable<Kayit>? kalemler, KaydetSecenek kimin)
    {
        var tablo = v.Ad;
        Kayit? eski = null;
        if (id is > 0)
            eski = Bul(tablo, id.Value) ?? throw new Hata($"{v.Etiket} kaydı bulunamadı (#{id.Value.ToString(Inv)}).");

        // --- birleştir: saklı satır (ya da varsayılanlar) + değişiklik ---
        var k = eski != null ? eski.Kopya() : Varsayilanlar(v, kayit);
        foreach (var (a, d) in kayit) if (a != "id") k[a] = d;
        if (eski != null) k["id"] = eski.Id; else k.Remove("id");
        foreach (var a in v.Alanlar.Values)
            if (a.Tur == "telefon" && k[a.Ad] is string tel) k[a.Ad] = Alan.TelefonCoz(tel) is { Length: > 0 } r ? r : null;
        if (v == Tanim.Kullanicilar) KullaniciKurali(k, eski);

        // --- kalemler: saklı satırla birleştir, formüller, üst toplamlar ---
        List<Kayit>? liste = null;
        VarlikTanim? kv = null;
        Dictionary<long, Kayit>? mevcutKalemler = null;
        if (kalemler != null && v.KalemTablosu is { } kt && v.KalemBag is { } bag)
        {
            kv = Varlik(kt);
            liste = kalemler as List<Kayit> ?? kalemler.ToList();
            mevcutKalemler = new();
            if (eski != null)
                foreach (var s in Db.Satirlar("SELECT * FROM " + Db.Ad(kt) + " WHERE " + Db.Ad(bag) + " = ?", eski.Id))
                {
                    Tiplendir(kv, s);
                    mevcutKalemler[s.Id] = s;
                }
            foreach (var s in liste)
            {
                if (!s.Bos("id") && mevcutKalemler.TryGetValue(s.Tam("id"), out var m))
                {
                    foreach (var (a, d) in m) if (!s.ContainsKey(a)) s[a] = d;
                }
                else
                {
                    s.Remove("id");
                    foreach (var (a, d) in Varsayilanlar(kv, s)) if (!s.ContainsKey(a)) s[a] = d;
                }
                if (eski != null) s[bag] = eski.Id;
            }
            KalemHesapla(v, kv, k, liste);
        }

        // --- KaydetOnce kuralları (formüller önce güncellenir ki kurallar güncel değerleri görsün) ---
        var onceKurallari = Davranis.OnceKurallari(tablo);
        if (onceKurallari.Count > 0) Motor.FormulHesapla(v, k);
        foreach (var fn in onceKurallari) k = fn(k, eski, this, liste) ?? k;
        if (liste != null && kv != null) KalemHesapla(v, kv, k, liste);

        Motor.FormulHesapla(v, k);

        // --- numara ---
        if (eski == null && v.NumaraAlani is { } na && Cevir.NullVeyaBos(k[na]))
            k[na] = YeniNumara(v, na);

        // --- denetim ---
        if (kimin.Denetim)
        {
            var hatalar = new Dictionary<string, string>(StringComparer.Ordinal);
            Denetle(v.Alanlar.Values, k, hatalar, "");
            if (liste != null && kv != null)
                for (var i = 0; i < liste.Count; i++) Denetle(kv.Alanlar.Values, liste[i], hatalar, (i + 1).ToString(Inv) + ". satır: ");
            if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
        }

        // --- yaz ---
        var simdi = Tr.Simdi();
        long yeniId;
        if (eski == null) yeniId = SatirEkle(v, k, simdi);
        else
        {
            yeniId = eski.Id;
            DegisenleriYaz(v, k, eski, simdi);
        }

        // --- kalemleri yenile ---
        if (liste != null && kv != null && mevcutKalemler != null)
        {
            var bagAdi = v.KalemBag!;
            var kalanlar = new HashSet<long>();
            foreach (var s in liste)
            {
                s[bagAdi] = yeniId;
                if (!s.Bos("id") && mevcutKalemler.TryGetValue(s.Tam("id"), out var m))
                {
                    kalanlar.Add(m.Id);
                    DegisenleriYaz(kv, s, m, simdi);
                }
                else s["id"] = SatirEkle(kv, s, simdi);
            }
            foreach (var eskiKalem in mevcutKalemler.Keys.Where(x => !kalanlar.Contains(x)))
                Db.Sorgu("DELETE FROM " + Db.Ad(kv.Ad) + " WHERE id = ?", eskiKalem);
        }

        // --- KaydetSonra kuralları ---
        var sonra = Davranis.SonraKurallari(tablo);
        if (sonra.Count > 0)
        {
            var saklanan = Bul(tablo, yeniId)!;
            foreach (var fn in sonra) fn(saklanan, eski, this, liste);
        }
        if (!kimin.Sessiz) KayitEkle(eski == null ? "ekle" : "guncelle", tablo, yeniId, GorunumAdi(tablo, yeniId));
        return yeniId;
    }

    /// <summary>Yeni satırı çatının sütunlarıyla (olusturma, olusturan_id, guncelleme) ekler; id'sini döndürür.</summary>
    private long SatirEkle(VarlikTanim v, Kayit k, string simdi)
    {
        if (Cevir.NullVeyaBos(k["olusturma"])) k["olusturma"] = simdi;
        if (Cevir.Bos(k["olusturan_id"])) k["olusturan_id"] = Kimlik.KullaniciId;
        k["guncelleme"] = simdi;
        return Db.EkleId(v.Ad, SutunlarIle(v, k, null));
    }

    /// <summary>Saklı satırdan farklı sütunları yazar (bir şey değiştiyse guncelleme ile).</summary>
    private void DegisenleriYaz(VarlikTanim v, Kayit k, Kayit eski, string simdi)
    {
        var degisen = SutunlarIle(v, k, eski);
        if (degisen.Count == 0) return;
        degisen["guncelleme"] = simdi;
        Db.Guncelle(v.Ad, degisen, eski.Id);
    }

    /// <summary>Kalemlerin formülleri ve üst kaydın "toplam" alanları (kalem sütunlarının toplamı).</summary>
    private void KalemHesapla(VarlikTanim v, VarlikTanim kv, Kayit ust, List<Kayit> liste)
    {
        foreach (var s in liste) Motor.FormulHesapla(kv, s);
        foreach (var a in v.Alanlar.Values)
            if (a.Toplam is { } sutun)
            {
                decimal t = 0;
                foreach (var s in liste) t += s.Ondalik(sutun);
                ust[a.Ad] = a.SqlTur == "INTEGER" ? Cevir.Tam(t) : t;
            }
    }

    /// <summary>Yeni kayıt için model varsayılanları ve Varsayilan kuralları (çağıranın vermediği alanlar).</summary>
    private Kayit Varsayilanlar(VarlikTanim v, Kayit verilen)
    {
        var k = new Kayit();
        foreach (var a in v.Alanlar.Values)
            if (a.Varsayilan != null && !verilen.ContainsKey(a.Ad)) k[a.Ad] = Tipli(a, a.Varsayilan);
        foreach (var (alan, fn) in Davranis.VarsayilanKurallari(v.Ad))
            if (!verilen.ContainsKey(alan))
            {
                var d = fn(this);
                k[alan] = v.Alan(alan) is { } a ? Tipli(a, d) : d;
            }
        return k;
    }

    private static void Denetle(IEnumerable<AlanTanim> alanlar, Kayit k, Dictionary<string, string> hatalar, string onek)
    {
        foreach (var a in alanlar)
        {
            var d = k[a.Ad];
            if (a.Zorunlu && (Cevir.NullVeyaBos(d) || (a.Tur == "baglanti" && Cevir.Tam(d) == 0)))
                hatalar.TryAdd(onek + a.Ad, onek + $"«{a.Etiket}» girilmelidir.");
            else if (a.Secenekler is { } sec && !Cevir.NullVeyaBos(d))
            {
                var kodlar = a.Tur == "coklu_secim"
                    ? Cevir.Metin(d).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    : [Cevir.Metin(d)];
                foreach (var kod in kodlar)
                    if (!sec.ContainsKey(kod)) { hatalar.TryAdd(onek + a.Ad, onek + $"«{a.Etiket}» için geçersiz seçim: {kod}."); break; }
            }
        }
    }

    /// <summary>Kullanıcı kaydı: yazılan şifre yalnız özetiyle saklanır (boşsa eskisi kalır), e-posta tekildir, etkin bir yönetici kalır.</summary>
    private void KullaniciKurali(Kayit k, Kayit? eski)
    {
        var hatalar = new Dictionary<string, string>(StringComparer.Ordinal);
        var sifre = k.MetinVeyaNull("sifre_ozet");
        if (string.IsNullOrEmpty(sifre)) k["sifre_ozet"] = eski?["sifre_ozet"];
        else if (sifre != eski?.MetinVeyaNull("sifre_ozet"))
        {
            if (sifre.Length < 6) hatalar["sifre_ozet"] = "Şifre en az 6 karakter olmalı.";
            else k["sifre_ozet"] = Kimlik.SifreOzeti(sifre);
        }
        k["eposta"] = k.Metin("eposta").Trim();
        if (Db.DegerTam("SELECT COUNT(*) FROM sistem_kullanici WHERE lower(eposta) = lower(?) AND id <> ?", k.Metin("eposta"), eski?.Id ?? 0) > 0)
            hatalar["eposta"] = "Bu e-posta adresiyle kayıtlı bir kullanıcı var.";
        if (eski != null && SonYonetici(eski) && !(k.Metin("rol") == "yonetici" && Cevir.Bool(k["aktif"])))
            hatalar["rol"] = "En az bir etkin yönetici kalmalı.";
        if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
    }

    /// <summary>Kullanıcı, etkin yöneticilerin sonuncusu mu.</summary>
    private bool SonYonetici(Kayit kullanici) => kullanici.Metin("rol") == "yonetici" && Cevir.Bool(kullanici["aktif"])
        && Db.DegerTam("SELECT COUNT(*) FROM sistem_kullanici WHERE rol = 'yonetici' AND aktif = 1 AND id <> ?", kullanici.Id) == 0;

    /// <summary>Ayarlar görünümünün kaydı: modeldeki ayarlar zorunluluk ve seçeneklerine göre denetlenip metin olarak yazılır
    /// (boş değer varsayılana bırakır).</summary>
    public void AyarlariKaydet(Kayit degerler)
    {
        if (!Kimlik.Yonetici) throw new Hata("Ayarları yalnız yönetici değiştirebilir.");
        foreach (var ad in degerler.Keys)
            if (!Tanim.Ayarlar.ContainsKey(ad)) throw new Hata($"Veri modelinde «{ad}» ayarı yok.");
        var hatalar = new Dictionary<string, string>(StringComparer.Ordinal);
        Denetle(Tanim.Ayarlar.Values.Where(a => degerler.ContainsKey(a.Ad)), degerler, hatalar, "");
        if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
        var virgul = new NumberFormatInfo { NumberDecimalSeparator = "," };
        Db.Islem(() =>
        {
            foreach (var (ad, d) in degerler)
                if (Cevir.NullVeyaBos(d)) Db.Sorgu("DELETE FROM sistem_ayar WHERE anahtar = ?", ad);
                else AyarYaz(ad, d switch
                {
                    decimal m => m.ToString("0.##########", virgul), // "1.250" binlik sayılır; ondalık virgülle yazılır
                    string t when Tanim.Ayarlar[ad].Tur == "telefon" => Alan.TelefonCoz(t),
                    _ => Cevir.Metin(d)
                });
            KayitEkle("guncelle", "sistem_ayar", null, string.Join(", ", degerler.Keys));
        });
    }

    /// <summary>Yazılacak sütunlar: modeldeki alanlar + çatının sütunları; eski verilirse yalnız değişenler.</summary>
    private static Kayit SutunlarIle(VarlikTanim v, Kayit k, Kayit? eski)
    {
        var y = new Kayit();
        foreach (var (ad, d) in k)
        {
            var a = v.Alan(ad);
            if (a == null && ad is not ("olusturma" or "guncelleme" or "olusturan_id")) continue;
            if (eski != null && !Farkli(eski[ad], d)) continue;
            y[ad] = d;
        }
        return y;
    }

    private static bool Farkli(object? a, object? b)
    {
        if (a is null || b is null) return !(a is null && b is null);
        if (Cevir.SayisalMi(a) && Cevir.SayisalMi(b) && a is not string && b is not string) return Cevir.Ondalik(a) != Cevir.Ondalik(b);
        return Cevir.Metin(a) != Cevir.Metin(b);
    }

    private string YeniNumara(VarlikTanim v, string alan)
    {
        var onek = (v.NumaraOneki ?? "") + (string.IsNullOrEmpty(v.NumaraOneki) ? "" : "-");
        var son = Db.DegerTam("SELECT MAX(CAST(substr(" + Db.Ad(alan) + ", ?) AS INTEGER)) FROM " + Db.Ad(v.Ad) + " WHERE " + Db.Ad(alan) + " LIKE ?",
            onek.Length + 1, onek + "%");
        return onek + (son + 1).ToString("000000", Inv);
    }

    /// <summary>Kaydı siler: SilOnce kuralları, kalemleri ve kendisi, SilSonra kuralları (tek işlem).</summary>
    public void Sil(string varlik, long id)
    {
        var v = Varlik(varlik);
        Db.Islem(() =>
        {
            var k = Bul(varlik, id) ?? throw new Hata($"{v.Etiket} kaydı bulunamadı.");
            if (v == Tanim.Kullanicilar && SonYonetici(k)) throw new Hata("En az bir etkin yönetici kalmalı.");
            foreach (var fn in Davranis.SilOnceKurallari(varlik)) fn(k, this);
            if (v.KalemTablosu is { } kt && v.KalemBag is { } bag)
                Db.Sorgu("DELETE FROM " + Db.Ad(kt) + " WHERE " + Db.Ad(bag) + " = ?", id);
            Db.Sorgu("DELETE FROM " + Db.Ad(varlik) + " WHERE id = ?", id);
            foreach (var fn in Davranis.SilSonraKurallari(varlik)) fn(k, this);
            KayitEkle("sil", varlik, id, k.MetinVeyaNull(v.GorunumAlani ?? "id") ?? "");
        });
        KayitIslemleri.Duyur(varlik, id);
    }
}
