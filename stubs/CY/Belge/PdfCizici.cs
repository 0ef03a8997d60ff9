// Üreticinin CY çatısının yerine geçen kod: belge parçalarını A4 PDF sayfalarına dizip çizen çizici (PDFsharp).
namespace CY.Belge;

using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

/// <summary>
/// Parçalar önce verilen genişliğe göre "dilim"lere bölünür (her dilimin yüksekliği ve çizimi bellidir);
/// sonra dilimler sayfalara yerleştirilir, sayfa sonu yalnız dilimler arasında olur.
/// </summary>
internal sealed class PdfCizici
{
    const double SayfaGenisligi = 595.28, SayfaYuksekligi = 841.89;
    const double Kenar = 40, Ust = 40, Alt = SayfaYuksekligi - 52;
    const double IcGenislik = SayfaGenisligi - 2 * Kenar;
    const double ParcaAraligi = 9, SutunAraligi = 18, HucreBosluk = 3;

    static readonly XColor Koyu = XColor.FromArgb(30, 30, 30);
    static readonly XColor Soluk = XColor.FromArgb(105, 105, 105);
    static readonly XColor Cizgi = XColor.FromArgb(195, 195, 195);
    static readonly XColor Zemin = XColor.FromArgb(236, 239, 243);
    static readonly XColor NotZemini = XColor.FromArgb(249, 246, 234);
    static readonly XColor Vurgu = XColor.FromArgb(31, 58, 95);

    readonly Yazi govde = new(9), tablo = new(8.5), kucuk = new(8), altBilgi = new(7.5), bolum = new(10.5), firma = new(13), baslik = new(16);
    readonly XGraphics olcu = XGraphics.CreateMeasureContext(new XSize(SayfaGenisligi, SayfaYuksekligi), XGraphicsUnit.Point, XPageDirection.Downwards);

    PdfDocument belge = null!;
    XGraphics? gfx;
    double y;
    bool sayfaBos;

    /// <summary>Belgeyi PDF baytlarına çizer.</summary>
    public static byte[] Ciz(BelgeYazici b)
    {
        YaziTipleri.Kur();
        return new PdfCizici().Olustur(b);
    }

    byte[] Olustur(BelgeYazici b)
    {
        belge = new PdfDocument();
        belge.Info.Title = b.Baslik;
        belge.Info.Author = b.Firma;
        belge.Info.Creator = "CY Belge";
        YeniSayfa();
        var dilimler = Diz(b.Parcalar, IcGenislik);
        olcu.Dispose();
        Yerlestir(dilimler);
        gfx!.Dispose();
        AltBilgiler(b);
        using var akis = new MemoryStream();
        belge.Save(akis, false);
        return akis.ToArray();
    }

    // ── Sayfalara yerleştirme ──

    void YeniSayfa()
    {
        gfx?.Dispose();
        var sayfa = belge.AddPage();
        sayfa.Width = XUnit.FromPoint(SayfaGenisligi);
        sayfa.Height = XUnit.FromPoint(SayfaYuksekligi);
        gfx = XGraphics.FromPdfPage(sayfa);
        y = Ust;
        sayfaBos = true;
    }

    void Yerlestir(List<Dilim> dilimler)
    {
        for (var i = 0; i < dilimler.Count; i++)
        {
            var d = dilimler[i];
            if (d.Bosluk)
            {
                if (!sayfaBos) y += d.Yukseklik;
                continue;
            }
            if (d.Sol is not null && d.Sag is not null)
            {
                IkiSutunYerlestir(d.Sol, d.Sag);
                continue;
            }
            if (y + Gerek(dilimler, i) > Alt && !sayfaBos) YeniSayfa();
            Koy(d, Kenar, ref y, sayfaBos);
        }
    }

    /// Dilimin kendisi ve "birlikte" ise ardından gelen dilimler (başlık → tablo başlığı → ilk satır) için gereken yükseklik.
    static double Gerek(List<Dilim> dilimler, int i)
    {
        var gerek = dilimler[i].Grup <= Alt - Ust ? Math.Max(dilimler[i].Yukseklik, dilimler[i].Grup) : dilimler[i].Yukseklik;
        while (dilimler[i].Birlikte)
        {
            var j = i + 1;
            while (j < dilimler.Count && dilimler[j].Bosluk) gerek += dilimler[j++].Yukseklik;
            if (j >= dilimler.Count || dilimler[j].Sol is not null) break;
            gerek += dilimler[j].Yukseklik;
            i = j;
        }
        return gerek;
    }

    /// Dilimi çizer; yeni sayfanın başındaysa tablonun başlığını önce yeniden çizer.
    void Koy(Dilim d, double x, ref double yy, bool sayfaBasi)
    {
        if (sayfaBasi && d.Tekrar is not null)
        {
            d.Tekrar.Ciz?.Invoke(gfx!, x, yy);
            yy += d.Tekrar.Yukseklik;
        }
        d.Ciz?.Invoke(gfx!, x, yy);
        yy += d.Yukseklik;
        sayfaBos = false;
    }

    void IkiSutunYerlestir(List<Dilim> sol, List<Dilim> sag)
    {
        var genislik = (IcGenislik - SutunAraligi) / 2;
        int i = 0, j = 0;
        while (true)
        {
            var bas = y;
            var taze = sayfaBos;
            var ySol = Sutun(sol, ref i, Kenar, bas, taze);
            var ySag = Sutun(sag, ref j, Kenar + genislik + SutunAraligi, bas, taze);
            y = Math.Max(ySol, ySag);
            if (i >= sol.Count && j >= sag.Count) return;
            YeniSayfa();
        }
    }

    /// Sütuna sığan dilimleri çizer; sütunun vardığı y'yi döndürür.
    double Sutun(List<Dilim> dilimler, ref int i, double x, double bas, bool taze)
    {
        var yy = bas;
        var ilk = true;
        while (i < dilimler.Count)
        {
            var d = dilimler[i];
            if (d.Bosluk)
            {
                if (!ilk) yy += d.Yukseklik;
                i++;
                continue;
            }
            var tekrar = ilk && i > 0 && d.Tekrar is not null ? d.Tekrar.Yukseklik : 0;
            if (yy + tekrar + Gerek(dilimler, i) > Alt && !(ilk && taze)) break;
            Koy(d, x, ref yy, ilk && i > 0);
            ilk = false;
            i++;
        }
        return yy;
    }

    void AltBilgiler(BelgeYazici b)
    {
        var sol = string.Join(" · ", new[] { b.Firma, b.Baslik }.Where(s => !string.IsNullOrWhiteSpace(s)));
        for (var n = 0; n < belge.PageCount; n++)
        {
            using var g = XGraphics.FromPdfPage(belge.Pages[n], XGraphicsPdfPageOptions.Append);
            var yy = Alt + 16;
            g.DrawLine(new XPen(Cizgi, 0.5), Kenar, yy, Kenar + IcGenislik, yy);
            var sayfa = "Sayfa " + (n + 1) + " / " + belge.PageCount;
            g.DrawString(sol, altBilgi.Normal, new XSolidBrush(Soluk), Kenar, yy + 4, XStringFormats.TopLeft);
            g.DrawString(sayfa, altBilgi.Normal, new XSolidBrush(Soluk), Kenar + IcGenislik - g.MeasureString(sayfa, altBilgi.Normal).Width, yy + 4, XStringFormats.TopLeft);
        }
    }

    // ── Parçaları dilimlere bölme ──

    List<Dilim> Diz(IEnumerable<Parca> parcalar, double genislik)
    {
        var dilimler = new List<Dilim>();
        foreach (var parca in parcalar)
        {
            if (dilimler.Count > 0) dilimler.Add(new Dilim { Yukseklik = ParcaAraligi, Bosluk = true });
            dilimler.AddRange(Diz(parca, genislik));
        }
        return dilimler;
    }

    IEnumerable<Dilim> Diz(Parca parca, double g) => parca switch
    {
        UstParca u => [UstBilgi(u, g)],
        BolumParca b => [BolumBasligi(b.Baslik, g)],
        TanimParca t => TanimSatirlari(t, g),
        TabloParca t => TabloSatirlari(t, g),
        IkiSutunParca i => [new Dilim { Sol = Diz(i.Sol, (g - SutunAraligi) / 2), Sag = Diz(i.Sag, (g - SutunAraligi) / 2) }],
        KutuParca k => Kutu(k, g),
        SatirlarParca s => s.Satirlar.SelectMany(m => Satirlar(Sar(m, g, govde))),
        KutularParca k => [Kutular(k, g)],
        ToplamlarParca t => [Toplamlar(t, g)],
        NotParca n => NotSatirlari(n.Metin, g),
        ParagrafParca p => Satirlar(Sar(p.Metin, g, govde)),
        UzunMetinParca u => [BolumBasligi(u.Baslik, g), .. Satirlar(Sar(u.Metin, g, govde))],
        ImzalarParca i => [Imzalar(i, g)],
        _ => [],
    };

    Dilim UstBilgi(UstParca u, double g)
    {
        var solG = g * 0.55;
        var sagG = g - solG - 12;
        var sol = new List<Blok>
        {
            Sar("**" + u.Firma + "**", solG, firma),
            Sar(u.Adres ?? "", solG, kucuk, Soluk),
            Sar(u.Telefon is null ? "" : "Tel: " + u.Telefon, solG, kucuk, Soluk),
        };
        var sag = new List<Blok>
        {
            Sar("**" + u.Baslik + "**", sagG, baslik, Vurgu, Hiza.Sag),
            Sar(u.AltBaslik ?? "", sagG, govde, Soluk, Hiza.Sag),
            Sar(u.Tarih, sagG, kucuk, Soluk, Hiza.Sag),
        };
        var h = Math.Max(sol.Sum(b => b.Yukseklik), sag.Sum(b => b.Yukseklik)) + 8;
        return new Dilim
        {
            Yukseklik = h + 4,
            Ciz = (gfx, x, y) =>
            {
                BloklariCiz(gfx, sol, x, y);
                BloklariCiz(gfx, sag, x + solG + 12, y);
                gfx.DrawLine(new XPen(Vurgu, 1.2), x, y + h, x + g, y + h);
            },
        };
    }

    Dilim BolumBasligi(string metin, double g)
    {
        var b = Sar("**" + metin + "**", g, bolum, Vurgu);
        return new Dilim
        {
            Yukseklik = b.Yukseklik + 5,
            Birlikte = true,
            Ciz = (gfx, x, y) =>
            {
                b.Ciz(gfx, x, y);
                gfx.DrawLine(new XPen(Cizgi, 0.6), x, y + b.Yukseklik + 1.5, x + g, y + b.Yukseklik + 1.5);
            },
        };
    }

    IEnumerable<Dilim> TanimSatirlari(TanimParca t, double g)
    {
        var etiketG = g * 0.4;
        foreach (var (etiket, deger) in t.Satirlar)
        {
            var e = Sar(etiket, etiketG - 6, govde, Soluk);
            var d = Sar(deger, g - etiketG, govde);
            yield return new Dilim
            {
                Yukseklik = Math.Max(e.Yukseklik, d.Yukseklik) + 3,
                Ciz = (gfx, x, y) =>
                {
                    e.Ciz(gfx, x, y + 1.5);
                    d.Ciz(gfx, x + etiketG, y + 1.5);
                },
            };
        }
    }

    IEnumerable<Dilim> TabloSatirlari(TabloParca t, double g)
    {
        var n = new[] { t.Basliklar.Count, t.Toplam?.Count ?? 0 }.Concat(t.Satirlar.Select(s => s.Count)).Max();
        if (n == 0) yield break;
        var agirlik = t.Genislikler is { } gs && gs.Count == n && gs.All(a => a > 0)
            ? gs.Select(a => (double)a).ToArray()
            : Enumerable.Range(0, n).Select(c => KendiAgirligi(t, c)).ToArray();
        var toplamAgirlik = agirlik.Sum();
        var sutunlar = agirlik.Select(a => g * a / toplamAgirlik).ToArray();

        Dilim? baslikDilimi = null;
        if (t.Basliklar.Count > 0)
        {
            baslikDilimi = TabloSatiri(t.Basliklar, t, sutunlar, Hucre.Baslik);
            yield return baslikDilimi;
        }
        foreach (var satir in t.Satirlar)
        {
            var d = TabloSatiri(satir, t, sutunlar, Hucre.Govde);
            d.Tekrar = baslikDilimi;
            yield return d;
        }
        if (t.Toplam is not null)
        {
            var d = TabloSatiri(t.Toplam, t, sutunlar, Hucre.Toplam);
            d.Tekrar = baslikDilimi;
            yield return d;
        }
    }

    /// Sütun genişliği verilmediğinde en uzun satırın harf sayısına göre ağırlık.
    static double KendiAgirligi(TabloParca t, int c)
    {
        static int Uzunluk(IReadOnlyList<string>? s, int c) =>
            s is not null && c < s.Count ? DuzMetin.Sade(s[c]).Split('\n').Max(x => x.Length) : 0;
        var en = Math.Max(Uzunluk(t.Basliklar, c), Uzunluk(t.Toplam, c));
        foreach (var s in t.Satirlar) en = Math.Max(en, Uzunluk(s, c));
        return Math.Clamp(en, 4, 36);
    }

    enum Hucre { Baslik, Govde, Toplam }

    Dilim TabloSatiri(IReadOnlyList<string> hucreler, TabloParca t, double[] sutunlar, Hucre tur)
    {
        var bloklar = new List<Blok>();
        for (var c = 0; c < sutunlar.Length; c++)
        {
            var metin = c < hucreler.Count ? hucreler[c] ?? "" : "";
            bloklar.Add(Sar(tur == Hucre.Govde ? metin : "**" + metin.Replace("**", "") + "**", sutunlar[c] - 2 * HucreBosluk, tablo,
                            tur == Hucre.Baslik ? Vurgu : Koyu, t.Saglar.Contains(c) ? Hiza.Sag : Hiza.Sol));
        }
        var h = bloklar.Max(b => b.Yukseklik) + 2 * HucreBosluk;
        var g = sutunlar.Sum();
        return new Dilim
        {
            Yukseklik = h,
            Birlikte = tur == Hucre.Baslik,
            Ciz = (gfx, x, y) =>
            {
                if (tur != Hucre.Govde) gfx.DrawRectangle(new XSolidBrush(Zemin), x, y, g, h);
                if (tur == Hucre.Toplam) gfx.DrawLine(new XPen(Koyu, 0.8), x, y, x + g, y);
                var xx = x;
                for (var c = 0; c < sutunlar.Length; c++)
                {
                    bloklar[c].Ciz(gfx, xx + HucreBosluk, y + HucreBosluk);
                    xx += sutunlar[c];
                }
                gfx.DrawLine(new XPen(tur == Hucre.Baslik ? Vurgu : Cizgi, tur == Hucre.Baslik ? 0.8 : 0.4), x, y + h, x + g, y + h);
            },
        };
    }

    const double KutuIci = 6;

    /// Kutunun başlık bloğu, başlık şeridinin yüksekliği, içerik dilimleri ve bölünmemiş toplam yüksekliği.
    (Blok Baslik, double Serit, List<Dilim> Icerik, double Yukseklik) KutuOlcusu(KutuParca k, double g)
    {
        var baslikBlok = Sar("**" + k.Baslik + "**", g - 2 * KutuIci, govde, Vurgu);
        var serit = baslikBlok.Yukseklik + 6;
        var icerik = Diz(k.Icerik, g - 2 * KutuIci);
        return (baslikBlok, serit, icerik, serit + KutuIci + icerik.Sum(d => d.Yukseklik) + KutuIci - 2);
    }

    /// Başlık şeritli, çerçeveli kutu; yukseklik verilirse (yan yana kutular) o yüksekliğe uzar.
    (double Yukseklik, Action<XGraphics, double, double, double> Ciz) KutuCizimi(KutuParca k, double g)
    {
        const double ic = KutuIci;
        var (baslikBlok, serit, icerik, h) = KutuOlcusu(k, g);
        return (h, (gfx, x, y, yukseklik) =>
        {
            gfx.DrawRectangle(new XSolidBrush(Zemin), x, y, g, serit);
            gfx.DrawRectangle(new XPen(Cizgi, 0.7), x, y, g, yukseklik);
            baslikBlok.Ciz(gfx, x + ic, y + 3);
            var yy = y + serit + ic;
            foreach (var d in icerik)
            {
                d.Ciz?.Invoke(gfx, x + ic, yy);
                yy += d.Yukseklik;
            }
        });
    }

    /// Tek kutu: başlık şeridi, içerik dilimleri ve alt kenar; sayfaya sığıyorsa bölünmez, sığmıyorsa satır arasından bölünür.
    IEnumerable<Dilim> Kutu(KutuParca k, double g)
    {
        const double ic = KutuIci;
        var (baslikBlok, serit, icerik, grup) = KutuOlcusu(k, g);
        var kenar = new XPen(Cizgi, 0.7);
        void Yanlar(XGraphics gfx, double x, double y, double h)
        {
            gfx.DrawLine(kenar, x, y, x, y + h);
            gfx.DrawLine(kenar, x + g, y, x + g, y + h);
        }

        yield return new Dilim
        {
            Yukseklik = serit + ic,
            Grup = grup,
            Ciz = (gfx, x, y) =>
            {
                gfx.DrawRectangle(new XSolidBrush(Zemin), x, y, g, serit);
                gfx.DrawLine(kenar, x, y, x + g, y);
                Yanlar(gfx, x, y, serit + ic);
                baslikBlok.Ciz(gfx, x + ic, y + 3);
            },
        };
        foreach (var d in icerik)
        {
            yield return new Dilim
            {
                Yukseklik = d.Yukseklik,
                Birlikte = d.Birlikte,
                Ciz = (gfx, x, y) =>
                {
                    Yanlar(gfx, x, y, d.Yukseklik);
                    d.Ciz?.Invoke(gfx, x + ic, y);
                },
            };
        }
        yield return new Dilim
        {
            Yukseklik = ic - 2,
            Ciz = (gfx, x, y) =>
            {
                Yanlar(gfx, x, y, ic - 2);
                gfx.DrawLine(kenar, x, y + ic - 2, x + g, y + ic - 2);
            },
        };
    }

    Dilim Kutular(KutularParca k, double g)
    {
        const double ara = 10;
        var n = Math.Max(1, k.Kutular.Count);
        var kg = (g - ara * (n - 1)) / n;
        var kutular = k.Kutular.Select(x => KutuCizimi(x, kg)).ToList();
        var h = kutular.Count == 0 ? 0 : kutular.Max(x => x.Yukseklik);
        return new Dilim
        {
            Yukseklik = h,
            Ciz = (gfx, x, y) =>
            {
                for (var i = 0; i < kutular.Count; i++) kutular[i].Ciz(gfx, x + i * (kg + ara), y, h);
            },
        };
    }

    Dilim Toplamlar(ToplamlarParca t, double g)
    {
        var bg = Math.Min(g, Math.Max(230, g * 0.45));
        var satirlar = new List<(Blok Etiket, Blok Deger, bool Son)>();
        for (var i = 0; i < t.Satirlar.Count; i++)
        {
            var son = i == t.Satirlar.Count - 1;
            var (etiket, deger) = t.Satirlar[i];
            satirlar.Add((Sar(son ? "**" + etiket + "**" : etiket, bg * 0.62 - 4, govde, son ? Koyu : Soluk),
                          Sar(son ? "**" + deger.Replace("**", "") + "**" : deger, bg * 0.38, govde, Koyu, Hiza.Sag), son));
        }
        var h = satirlar.Sum(s => Math.Max(s.Etiket.Yukseklik, s.Deger.Yukseklik) + 4);
        return new Dilim
        {
            Yukseklik = h,
            Ciz = (gfx, x, y) =>
            {
                var sol = x + g - bg;
                foreach (var (etiket, deger, son) in satirlar)
                {
                    if (son && satirlar.Count > 1) gfx.DrawLine(new XPen(Koyu, 0.8), sol, y + 0.5, sol + bg, y + 0.5);
                    etiket.Ciz(gfx, sol, y + 2);
                    deger.Ciz(gfx, sol + bg * 0.62, y + 2);
                    y += Math.Max(etiket.Yukseklik, deger.Yukseklik) + 4;
                }
            },
        };
    }

    /// Not: zeminli, solunda vurgu çizgisi olan metin; satır satır dilimlenir, sayfa arasında bölünebilir.
    IEnumerable<Dilim> NotSatirlari(string metin, double g)
    {
        const double ic = 6;
        var blok = Sar(metin, g - 2 * ic - 2, kucuk);
        for (var i = 0; i < blok.Satirlar.Count; i++)
        {
            var tek = blok.Tek(i);
            var ust = i == 0 ? ic - 1 : 0;
            var alt = i == blok.Satirlar.Count - 1 ? ic - 1 : 0;
            yield return new Dilim
            {
                Yukseklik = ust + tek.Yukseklik + alt,
                Grup = i == 0 ? blok.Yukseklik + 2 * (ic - 1) : 0,
                Ciz = (gfx, x, y) =>
                {
                    gfx.DrawRectangle(new XSolidBrush(NotZemini), x, y, g, ust + tek.Yukseklik + alt);
                    gfx.DrawRectangle(new XSolidBrush(Vurgu), x, y, 2, ust + tek.Yukseklik + alt);
                    tek.Ciz(gfx, x + ic + 2, y + ust);
                },
            };
        }
    }

    static IEnumerable<Dilim> Satirlar(Blok blok)
    {
        for (var i = 0; i < blok.Satirlar.Count; i++)
        {
            var tek = blok.Tek(i);
            yield return new Dilim { Yukseklik = tek.Yukseklik, Ciz = tek.Ciz };
        }
    }

    Dilim Imzalar(ImzalarParca i, double g)
    {
        const double ara = 24, bos = 38;
        var n = Math.Max(1, i.Imzalar.Count);
        var ig = (g - ara * (n - 1)) / n;
        var bloklar = i.Imzalar.Select(m => (Baslik: Sar("**" + m.Baslik + "**", ig, kucuk, Koyu, Hiza.Orta),
                                              Ad: Sar(m.Ad ?? "", ig, kucuk, Soluk, Hiza.Orta))).ToList();
        var h = bos + 3 + (bloklar.Count == 0 ? 0 : bloklar.Max(b => b.Baslik.Yukseklik + b.Ad.Yukseklik));
        return new Dilim
        {
            Yukseklik = h + 6,
            Ciz = (gfx, x, y) =>
            {
                for (var k = 0; k < bloklar.Count; k++)
                {
                    var xx = x + k * (ig + ara);
                    gfx.DrawLine(new XPen(Soluk, 0.6), xx + 8, y + bos, xx + ig - 8, y + bos);
                    bloklar[k].Baslik.Ciz(gfx, xx, y + bos + 3);
                    bloklar[k].Ad.Ciz(gfx, xx, y + bos + 3 + bloklar[k].Baslik.Yukseklik);
                }
            },
        };
    }

    static void BloklariCiz(XGraphics gfx, List<Blok> bloklar, double x, double y)
    {
        foreach (var b in bloklar)
        {
            b.Ciz(gfx, x, y);
            y += b.Yukseklik;
        }
    }

    // ── Metin: **kalın** parçalar, \n satır sonları, sözcük kaydırma ──

    Blok Sar(string? metin, double genislik, Yazi yazi, XColor? renk = null, Hiza hiza = Hiza.Sol)
    {
        var satirlar = new List<Satir>();
        if (string.IsNullOrEmpty(metin)) return new Blok(satirlar, yazi, renk ?? Koyu, hiza, genislik);
        genislik = Math.Max(genislik, 10);
        var kalin = false;
        foreach (var sert in metin.Replace("\r", "").Split('\n'))
        {
            var satir = new Satir();
            satirlar.Add(satir);
            var bosluk = false;
            var parcalar = sert.Split("**");
            for (var p = 0; p < parcalar.Length; p++)
            {
                if (p > 0) kalin = !kalin;
                var sozcukler = parcalar[p].Split(' ');
                for (var s = 0; s < sozcukler.Length; s++)
                {
                    if (s > 0) bosluk = true;
                    if (sozcukler[s].Length == 0) continue;
                    satir = SozcukEkle(satirlar, satir, sozcukler[s], kalin, bosluk, genislik, yazi);
                    bosluk = false;
                }
            }
        }
        return new Blok(satirlar, yazi, renk ?? Koyu, hiza, genislik);
    }

    Satir SozcukEkle(List<Satir> satirlar, Satir satir, string sozcuk, bool kalin, bool bosluk, double genislik, Yazi yazi)
    {
        var font = yazi.Sec(kalin);
        var ek = (satir.Parcalar.Count > 0 && bosluk ? " " : "") + sozcuk;
        var en = olcu.MeasureString(ek, font).Width;
        // "₺", "%" gibi tek işaretler önceki sözcükten ayrılmaz.
        var isaret = sozcuk.Length == 1 && !char.IsLetterOrDigit(sozcuk[0]);
        if (satir.Parcalar.Count > 0 && satir.Genislik + en > genislik && !isaret)
        {
            satir = new Satir();
            satirlar.Add(satir);
            ek = sozcuk;
            en = olcu.MeasureString(ek, font).Width;
        }
        // Tek başına sığmayan sözcük harf harf bölünür.
        while (satir.Parcalar.Count == 0 && en > genislik && ek.Length > 1)
        {
            var n = ek.Length - 1;
            while (n > 1 && olcu.MeasureString(ek[..n], font).Width > genislik) n--;
            satir.Ekle(ek[..n], kalin, olcu.MeasureString(ek[..n], font).Width);
            satir = new Satir();
            satirlar.Add(satir);
            ek = ek[n..];
            en = olcu.MeasureString(ek, font).Width;
        }
        satir.Ekle(ek, kalin, en);
        return satir;
    }

    enum Hiza { Sol, Sag, Orta }

    sealed class Satir
    {
        public List<(string Metin, bool Kalin)> Parcalar { get; } = [];
        public double Genislik { get; private set; }

        public void Ekle(string metin, bool kalin, double en)
        {
            if (Parcalar.Count > 0 && Parcalar[^1].Kalin == kalin) Parcalar[^1] = (Parcalar[^1].Metin + metin, kalin);
            else Parcalar.Add((metin, kalin));
            Genislik += en;
        }
    }

    /// Kaydırılmış satırlar; Ciz sol üst köşeden çizer.
    sealed record Blok(List<Satir> Satirlar, Yazi Yazi, XColor Renk, Hiza Hiza, double Genislik)
    {
        public double Yukseklik => Satirlar.Count * Yazi.SatirYuksekligi;

        public Blok Tek(int i) => this with { Satirlar = [Satirlar[i]] };

        public void Ciz(XGraphics gfx, double x, double y)
        {
            var firca = new XSolidBrush(Renk);
            foreach (var satir in Satirlar)
            {
                var xx = Hiza switch
                {
                    Hiza.Sag => x + Genislik - satir.Genislik,
                    Hiza.Orta => x + (Genislik - satir.Genislik) / 2,
                    _ => x,
                };
                foreach (var (metin, kalin) in satir.Parcalar)
                {
                    var font = Yazi.Sec(kalin);
                    gfx.DrawString(metin, font, firca, xx, y, XStringFormats.TopLeft);
                    xx += gfx.MeasureString(metin, font).Width;
                }
                y += Yazi.SatirYuksekligi;
            }
        }
    }

    /// Bir puntoda normal ve kalın yazı tipi.
    sealed class Yazi(double punto)
    {
        static readonly XPdfFontOptions Secenek = new(PdfFontEncoding.Unicode);
        public XFont Normal { get; } = new(YaziTipleri.Aile, punto, XFontStyleEx.Regular, Secenek);
        public XFont Kalin { get; } = new(YaziTipleri.Aile, punto, XFontStyleEx.Bold, Secenek);
        public double SatirYuksekligi { get; } = Math.Round(punto * 1.32, 2);
        public XFont Sec(bool kalin) => kalin ? Kalin : Normal;
    }

    /// Sayfaya yerleştirilen en küçük parça: yüksekliği ve çizimi belli.
    sealed class Dilim
    {
        public double Yukseklik { get; init; }
        public Action<XGraphics, double, double>? Ciz { get; init; }
        /// Parçalar arası boşluk: sayfa (ya da sütun) başında atlanır.
        public bool Bosluk { get; init; }
        /// Bu dilimle başlayan ve sayfaya sığıyorsa bölünmeyecek grubun (kutu, not) toplam yüksekliği.
        public double Grup { get; init; }
        /// Sonraki dilimle aynı sayfada kalmalı (başlıklar).
        public bool Birlikte { get; init; }
        /// Yeni sayfanın başına gelirse önce çizilecek dilim (tablo başlığı).
        public Dilim? Tekrar { get; set; }
        /// İki sütunlu blok: sütunlar sayfalara birlikte yerleştirilir.
        public List<Dilim>? Sol { get; init; }
        public List<Dilim>? Sag { get; init; }
    }
}
