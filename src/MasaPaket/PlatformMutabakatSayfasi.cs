/*
 * Builds a platform reconciliation page for a date period and provides the two write actions it
 * triggers. Ciz resolves the period from the page context, summarises each platform channel
 * through Mp.PlatformDonem, and lists hakedis rows still awaiting or disputing payment. Its
 * buttons call Olustur to create or update a hakedis row from the summary, or Yatti to record a
 * received payment. Both actions return a success message or null, and the local Sonuc helper
 * redraws the page only on a message.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static CY.Arayuz.Ui;

namespace MasaPaket;

/// <summary>
/// Platform mutabakatı: platform ciroları, kesilen komisyon ve beklenen net ödeme. Her platformun kendi raporu
/// (hakediş tablosu) ile ekrandaki karşılaştırılır — platformun verdiği rapora göre. Platform sistemine bir bağlantı
/// kurulmaz.
/// </summary>
public static class PlatformMutabakatSayfasi
{
	/// <summary>
	/// Invariant culture keeps the yyyy-MM-dd strings and counts independent of the user's locale,
	/// since these strings are used as query keys.
	/// </summary>
	private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

	public static object Ciz(Uygulama app, SayfaBaglami b)
	{
		// When no bas/bit values are in the context, the defaults are seven days and one day
		// before Mp.HaftaninPazartesi().
		var (bas, bit) = Mp.Donem(b.Al("bas"), b.Al("bit"),
			Mp.HaftaninPazartesi().AddDays(-7).ToString("yyyy-MM-dd", Inv), Mp.HaftaninPazartesi().AddDays(-1).ToString("yyyy-MM-dd", Inv));
		// Captured once, so every write button on the page depends on this single permission
		// check.
		bool yazar = app.Kimlik.Izin("hakedis", "yaz");

		// A null message means the action failed or was refused. It was already reported, so
		// nothing is announced and the page is not redrawn.
		void Sonuc(string? mesaj)
		{
			if (mesaj == null) return;
			app.Bildir("basari", mesaj);
			KayitIslemleri.Duyur("hakedis", 0);
			// Navigates back to this page with the same period, so both tables are rebuilt from
			// fresh data.
			MpArayuz.Git(b, ("bas", bas), ("bit", bit));
		}

		var platformlar = app.Listele("kanal", new Kosul { ["tur"] = "platform" }, "id ASC");
		var satirlar = new List<object[]>();
		foreach (var kanal in platformlar)
		{
			var ozet = Mp.PlatformDonem(app, kanal.Id, bas, bit);
			// The payout is what the platform owes after keeping commission on cash-on-delivery
			// orders. For example, online_net 10,000 and kapida_komisyon 1,200 give 8,800.
			decimal beklenen = ozet.Ondalik("online_net") - ozet.Ondalik("kapida_komisyon");
			// A hakedis row is matched by channel plus the exact bas/bit pair, so a differently
			// bounded period counts as having no row.
			var hakedis = app.Db.Satir("SELECT * FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanal.Id, bas, bit);
			var islemler = MpArayuz.Dugmeler();
			if (hakedis != null)
			{
				long hid = hakedis.Id;
				MpArayuz.Ekle(islemler, MpArayuz.Kucuk(Buton(app.Goster("hakedis", "durum", hakedis["durum"]), "baglanti", null, () => Gezgin.Ac("hakedis", hid))));
			}
			if (yazar)
			{
				long kid = kanal.Id;
				// The same button either creates or updates, depending on whether the row above
				// was found. Olustur looks the row up again itself.
				MpArayuz.Ekle(islemler, MpArayuz.Kucuk(Buton(hakedis != null ? "Güncelle" : "Hakediş kaydı oluştur", hakedis != null ? "hayalet" : "ikincil", "kaydet",
					() => Sonuc(Olustur(app, kid, bas, bit)))));
			}
			// The platform cell sums the commission and payment-service rates, so 15 and 2.5 show
			// as 17.5. The expected deposit date is bit plus odeme_vadesi_gun days.
			satirlar.Add(new object[]
			{
				MpArayuz.IkiSatir(kanal.Metin("ad"), $"%{Tr.SayiKisa(kanal.Ondalik("komisyon_orani") + kanal.Ondalik("odeme_hizmet_orani"), 1)} + {Tr.ParaBicim(kanal["sabit_islem_ucreti"], "₺")} · vade {kanal.Tam("odeme_vadesi_gun")} gün", true),
				ozet.Tam("siparis_sayisi").ToString(Inv), Tr.ParaBicim(ozet["brut_satis"], "₺"), Tr.ParaBicim(ozet["komisyon"], "₺"), Tr.ParaBicim(ozet["online_net"], "₺"), Tr.ParaBicim(ozet["kapida_komisyon"], "₺"), MpArayuz.Kalin(Tr.ParaBicim(beklenen, "₺")), Tr.TarihBicim(Tr.TarihEkle(bit, (int)kanal.Tam("odeme_vadesi_gun"), "day")), islemler,
			});
		}

		// Bekleyen/eksik ödemeler
		var bekleyenler = app.Listele("hakedis", new Kosul { ["durum"] = new[] { "bekliyor", "eksik", "itiraz" } }, "beklenen_yatis ASC", 50);
		var odemeSatirlari = new List<object[]>();
		foreach (var h in bekleyenler)
		{
			// A row is late only while its status is bekliyor. Dates are compared ordinally as
			// stored text, which follows date order for fixed-width year-first strings.
			bool gecikti = !h.Bos("beklenen_yatis") && string.CompareOrdinal(h.Metin("beklenen_yatis"), Tr.Bugun()) < 0 && h.Metin("durum") == "bekliyor";
			object odemeAlani = string.Empty;
			if (yazar && h.Metin("durum") == "bekliyor")
			{
				long hid = h.Id;
				var tutar = Metin(null, null, "Yatan tutar");
				tutar.Width = 120;
				var tarih = Tarih(null, Saat.Bugun);
				tarih.Width = 140;
				// An empty date picker passes null, and Yatti then falls back to today.
				odemeAlani = MpArayuz.Dugmeler(tutar, tarih, MpArayuz.Kucuk(Buton("Yattı", "basari", "tik",
					() => Sonuc(Yatti(app, hid, tutar.Deger, tarih.Deger?.ToString("yyyy-MM-dd", Inv))))));
			}
			var ilerleme = Yatay(6); ilerleme.Children.Add(MpArayuz.SecimRozeti(app, "hakedis", "durum", h["durum"]));
			// Any non-zero fark, positive or negative, is shown in red next to the status badge.
			if (h.Ondalik("fark") != 0m) ilerleme.Children.Add(MpArayuz.RenkliMetin(Tr.ParaBicim(h["fark"], "₺"), "kirmizi", false));
			odemeSatirlari.Add(new object[]
			{
				MpArayuz.Kalin(app.GorunumAdi("kanal", h.Tam("kanal_id"))), Tr.TarihBicim(h["donem_bas"]) + " – " + Tr.TarihBicim(h["donem_bit"]), MpArayuz.Kalin(Tr.ParaBicim(h["beklenen_odeme"], "₺")),
				MpArayuz.RenkliMetin(Tr.TarihBicim(h["beklenen_yatis"]) + (gecikti ? $" ({Tr.GunFarki(h.Metin("beklenen_yatis"), Tr.Bugun())} gün gecikti)" : string.Empty), gecikti ? "kirmizi" : null, false),
				ilerleme, odemeAlani,
			});
		}

		var donem = MpArayuz.DonemCubugu(bas, bit, (s1, s2) => MpArayuz.Git(b, ("bas", s1), ("bit", s2)));
		var tablo = Tablo(new TabloSutunu[]
		{
			new("Platform", false, "2*", 170, false), "Sipariş:sag", "Brüt:sag", "Komisyon:sag", "Platformda ödenen net:sag", "Kapıda tahsil komisyonu:sag", "Beklenen ödeme:sag", new("Beklenen yatış", false, "Auto", 0, false), new(string.Empty, false, "Auto", 0, false),
		}, satirlar, null, null, "Platform kanalı tanımlı değil.");
		var odemeTablosu = Tablo(new TabloSutunu[]
		{
			new("Platform", false, "*", 0, false), new("Dönem", false, "Auto", 0, false), "Beklenen:sag", new("Beklenen yatış", false, "Auto", 0, false), new("Durum", false, "Auto", 0, false), new(string.Empty, false, "Auto", 0, false),
		}, odemeSatirlari, null, satir => Gezgin.Ac("hakedis", bekleyenler[satir].Id), "Bekleyen hakediş yok.");

		return Dikey(16, donem,
			Kart(tablo, $"Dönem hesabı: {Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}"),
			Kart(odemeTablosu, "Bekleyen ve eksik ödemeler"),
			MpArayuz.Not("Beklenen ödeme = platformda (online) ödenen siparişlerin komisyon sonrası neti − kapıda sizin tahsil ettiğiniz platform siparişlerinin komisyonu. Platformların resmi hakediş raporuyla karşılaştırarak kontrol edin; bu ekran platform sistemine bağlanmaz."));
	}

	/// <summary>Platform kanalı için hakediş kaydı oluştur/güncelle.</summary>
	public static string? Olustur(Uygulama app, long kanalId, string bas, string bit)
	{
		// The permission is checked again here because this public method can be called without
		// going through the page's button visibility.
		if (!app.Kimlik.Izin("hakedis", "yaz"))
		{
			app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.");
			return null;
		}
		string? mesaj = null;
		// mesaj is set only when the transaction body returns. If Dene handles an exception, null
		// is returned.
		MpArayuz.Dene(app, () => mesaj = app.Db.Islem(() =>
		{
			var kanal = Mp.Kanal(app, kanalId) ?? throw new Hata("Platform kanalı seçin.");
			if (kanal.Metin("tur") != "platform") throw new Hata("Platform kanalı seçin.");
			var ozet = Mp.PlatformDonem(app, kanalId, bas, bit);
			// A result of 0 is treated as no existing row, so Kaydet receives null and inserts
			// instead of updating.
			long mevcut = app.Db.DegerTam("SELECT id FROM hakedis WHERE kanal_id = ? AND donem_bas = ? AND donem_bit = ?", kanalId, bas, bit);
			var kayit = new Kayit { ["kanal_id"] = kanalId, ["donem_bas"] = bas, ["donem_bit"] = bit };
			// Summary fields are copied only where the key is absent, so the channel and period
			// keys set above always win.
			foreach (var (k, v) in ozet) if (!kayit.ContainsKey(k)) kayit[k] = v;
			app.Kaydet("hakedis", kayit, mevcut != 0 ? mevcut : null);
			return kanal.Metin("ad") + " hakediş kaydı " + (mevcut != 0 ? "güncellendi" : "oluşturuldu") + ".";
		}));
		return mesaj;
	}

	/// <summary>Yatan tutarı işler.</summary>
	public static string? Yatti(Uygulama app, long hakedisId, string? tutarMetni, string? tarih)
	{
		if (!app.Kimlik.Izin("hakedis", "yaz"))
		{
			app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.");
			return null;
		}
		string? mesaj = null;
		MpArayuz.Dene(app, () => mesaj = app.Db.Islem(() =>
		{
			decimal yatan = Mp.Sayi(tutarMetni);
			// Amounts of zero or below stop the operation with a Hata before anything is saved.
			if (yatan <= 0) throw new Hata("Yatan tutarı girin.");
			app.Kaydet("hakedis", new Kayit
			{
				["yatan_tutar"] = yatan,
				["yatis_tarihi"] = Alan.TarihCoz(tarih ?? string.Empty) ?? Tr.Bugun(),
				["durum"] = "bekliyor",
			}, hakedisId);
			// The row is reread after saving, and the message reports the stored durum and fark
			// rather than values computed here.
			var hakedis = app.Bul("hakedis", hakedisId);
			return "Ödeme işlendi: " + (hakedis?.Metin("durum") == "yatti" ? "tutar beklenenle uyumlu." : $"fark {Tr.ParaBicim(hakedis?["fark"], "₺")} — platforma itiraz edebilirsiniz.");
		}));
		return mesaj;
	}
}
