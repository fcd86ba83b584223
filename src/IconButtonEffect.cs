using System;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Dorvoza
{
    /// <summary>
    /// A short glow on a clicked icon text.
    /// </summary>
    public static class IconButtonEffect
    {
        /// <summary>
        /// Puts a glow into the text block's BitmapEffect and removes it after the given time.
        /// </summary>
        public static void Shine(TextBlock icon, int milliseconds)
        {
#pragma warning disable 618
            // Of the bitmap effects, net40 and later still render only the drop shadow and blur;
            // a shadow without depth is a glow.
            icon.BitmapEffect = new DropShadowBitmapEffect() { ShadowDepth = 0, Softness = 0.5, Color = System.Windows.Media.Colors.DeepSkyBlue };
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                icon.BitmapEffect = null;
            };
#pragma warning restore 618
            timer.Start();
        }
    }
}
