using System;
using ALMERO.Arayuz;
using ALMERO.Veri;

namespace MasaPaket;

/// <summary>
/// Masa Paket — İhale Günlüklerinin Tutulması Ve Takibi.
/// </summary>
public static class Giris
{
    [STAThread]
    public static int Main(string[] args)
        => Baslat.Calistir(new MasaPaketSektoru(), args);
}
