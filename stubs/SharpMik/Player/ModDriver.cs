// Stand-in for SharpMik's ModDriver: holds the driver that MikMod.Init made.
using System;

namespace SharpMik.Player
{
    public static class ModDriver
    {
        public static Object Driver { get; internal set; }
    }
}
