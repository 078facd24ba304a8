/*
 * Converts colors between RGB bytes and HSL, with hue in degrees and saturation and lightness as
 * fractions from 0 to 1. FromRgb scales the channels to 0–1, takes lightness from the extremes,
 * and takes hue from whichever channel is largest. ToRgb clamps S and L but not H. It then
 * rebuilds the channels through hue_2_rgb at hue offsets of +1/3, 0 and −1/3.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// HSL color object with conversions to and from RGB color.
    /// </summary>
    public class HslColor
    {
        public double H { get; set; }
        public double S { get; set; }
        public double L { get; set; }

        public HslColor() { }

        public HslColor(double h, double s, double l)
        {
            this.H = h;
            this.S = s;
            this.L = l;
        }

        public Color ToRgb()
        {
            return ToRgb(H, S, L);
        }

        public static HslColor FromRgb(Color rgb)
        {
            return FromRgb(rgb.R, rgb.G, rgb.B);
        }

        public static HslColor FromRgb(int r, int g, int b)
        {
            HslColor result = new HslColor();

            double var_r = ((double)r / 255);
            double var_g = ((double)g / 255);
            double var_b = ((double)b / 255);

            double var_Min = Math.Min(var_r, Math.Min(var_g, var_b));    //Min. value of RGB
            double var_Max = Math.Max(var_r, Math.Max(var_g, var_b));    //Max. value of RGB
            double del_Max = var_Max - var_Min;                          //Delta RGB value

            // Lightness is the midpoint of the largest and smallest channel, e.g. (255, 0, 0)
            // gives (1 + 0) / 2 = 0.5.
            result.L = (var_Max + var_Min) / 2;

            // Equal channels mean a gray, so saturation is 0 and hue is set to 0.
            if (var_Max == var_Min)
            {
                result.S = 0;
                result.H = 0;
            }
            else
            {
                if (result.L <= 0.5) result.S = (var_Max - var_Min) / (var_Max + var_Min);
                else result.S = (var_Max - var_Min) / (2 - var_Max - var_Min);

                // Example for (255, 0, 0): del_Max = 1, and del_G = del_B = (1/6 + 0.5) / 1 =
                // 0.667, so the red branch gives hue = del_B − del_G = 0 and H = 0.
                double del_R = (((var_Max - var_r) / 6.0) + (del_Max / 2.0)) / del_Max;
                double del_G = (((var_Max - var_g) / 6.0) + (del_Max / 2.0)) / del_Max;
                double del_B = (((var_Max - var_b) / 6.0) + (del_Max / 2.0)) / del_Max;

                double hue = 0;

                if (var_r == var_Max) hue = del_B - del_G;
                else if (var_g == var_Max) hue = (1.0 / 3) + del_R - del_B;
                else if (var_b == var_Max) hue = (2.0 / 3) + del_G - del_R;
                // Wraps hue into 0..1 before scaling it to degrees.
                if (hue < 0) hue += 1;
                if (hue > 1) hue -= 1;

                result.H = 360 * hue;
            }

            return result;
        }

        public static Color ToRgb(double h, double s, double l)
        {
            // Make sure these are all in range, and if not adjust them.
            if (l < 0.0) l = 0.0;
            else if (l > 1.0) l = 1.0;
            if (s < 0.0) s = 0.0;
            else if (s > 1.0) s = 1.0;

            double r, g, b;

            // With zero saturation every channel equals the lightness, e.g. l = 0.5 gives
            // (byte)127.5 = 127.
            if (s == 0)
            {
                r = (byte)(l * 255);
                g = (byte)(l * 255);
                b = (byte)(l * 255);
            }
            else
            {
                // Alternate calculations
                double var_2, var_1;
                if (l < 0.5)
                {
                    var_2 = l * (1 + s);
                }
                else
                {
                    var_2 = (l + s) - (s * l);
                }

                // var_1 and var_2 are the low and high channel bounds, e.g. l = 0.5 and s = 1 give
                // var_2 = 1 and var_1 = 0.
                double hue = h / 360.0;
                var_1 = 2 * l - var_2;
                r = 255.0 * hue_2_rgb(var_1, var_2, hue + (1.0 / 3.0));
                g = 255.0 * hue_2_rgb(var_1, var_2, hue);
                b = 255.0 * hue_2_rgb(var_1, var_2, hue - (1.0 / 3.0));
            }

            return Color.FromRgb((byte)Math.Round(r), (byte)Math.Round(g), (byte)Math.Round(b));
        }

        private static double hue_2_rgb(double v1, double v2, double vh)
        {
            // The shifted hue is wrapped once into 0..1, and then a piecewise-linear segment is
            // chosen: rising over the first sixth, flat at v2 up to one half, falling until two
            // thirds, and otherwise v1. For h = 0, l = 0.5, s = 1, red gets 1/3 and returns 1,
            // while blue gets −1/3, wraps to 2/3 and returns about 0.
            if (vh < 0.0) vh++;
            if (vh > 1.0) vh--;
            if (6.0 * vh < 1.0) return v1 + (v2 - v1) * 6.0 * vh;
            if (2.0 * vh < 1.0) return v2;
            if (3.0 * vh < 2.0) return v1 + (v2 - v1) * (((2.0 / 3.0) - vh) * 6.0);
            return v1;
        }
    }
}
