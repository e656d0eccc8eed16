using System.Windows.Media;

namespace ColorBlending
{
    public static class AlphaBlending
    {
        // Lays the overlay over the background at the given alpha (0: background only, 255: overlay only).
        public static Color Blend(Color background, Color overlay, byte alpha)
        {
            return Color.FromArgb(
                Mix(background.A, overlay.A, alpha),
                Mix(background.R, overlay.R, alpha),
                Mix(background.G, overlay.G, alpha),
                Mix(background.B, overlay.B, alpha));
        }

        private static byte Mix(byte background, byte overlay, byte alpha)
        {
            return (byte)((overlay * alpha + background * (255 - alpha) + 127) / 255);
        }
    }
}
