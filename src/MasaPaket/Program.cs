using System;
using CY.Arayuz;
using CY.Veri;

namespace MasaPaket;

/// <summary>
/// Masa Paket — restoran, kafe ve paket servis programı; giriş noktası.
/// </summary>
public static class Giris
{
    /// <summary>
    /// Main runs in a single-threaded apartment, which COM-based UI needs; the result becomes the
    /// exit code.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
        => Baslat.Calistir(new MasaPaketSektoru(), args);
}
