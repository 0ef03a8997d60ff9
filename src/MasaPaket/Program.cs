using System;
using CY.Arayuz;
using CY.Veri;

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
