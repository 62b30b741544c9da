/*
 * Holds stateless color and drawing helpers. DeltaColor shifts each channel through Clamp, and
 * DrawButtonBorder uses it to derive its light and dark edge colors. Both drawing helpers create
 * their own brushes or pens and dispose them before returning.
 */
using System;
using System.Drawing;

namespace Pelravik.Windows.Forms
{
    public static class VirtualsUtils
    {
        /// <summary>
        /// Compares against max first, so if min exceeds max, values above max give max and all
        /// others give min.
        /// </summary>
        public static T Clamp<T>(T val, T min, T max) where T : IComparable
        {
            if (val.CompareTo(max) > 0)
                return max;
            if (val.CompareTo(min) < 0)
                return min;
            return val;
        }

        public static Color DeltaColor(Color clr, int delta)
        {
            // Example: R=230 with delta 50 gives 280, clamped to 255. Alpha is set to 255, so any
            // transparency in clr is dropped.
            int R = Clamp(clr.R + delta, 0, 255);
            int G = Clamp(clr.G + delta, 0, 255);
            int B = Clamp(clr.B + delta, 0, 255);
            return Color.FromArgb(255, R, G, B);
        }

        public static int GetGrayColor(Color c)
        {
            // A weighted sum of the channels truncated to int; pure red gives 76.5, which becomes
            // 76.
            return (int)(0.3 * c.R + 0.59 * c.G + 0.11 * c.B);
        }

        public static Color ContrastColor(Color c)
        {
            int a = c.A;
            // Adding 127 mod 255 shifts the gray level: gray 0 becomes 127, gray 128 becomes 0,
            // and gray 200 becomes 327 % 255 = 72.
            int col = (GetGrayColor(c) + 127) % 255;
            return Color.FromArgb(a, col, col, col);
        }

        public static void DrawTextWithBorder(Graphics g, string Text, Font Font, Color cText, Color cBorder, int X, int Y)
        {
            Brush Bru = new SolidBrush(cText);
            Brush BruBorder = new SolidBrush(cBorder);

            // Eight copies offset by one pixel in each direction form the outline before the text
            // is drawn on top at X,Y.
            g.DrawString(Text, Font, BruBorder, X - 1, Y - 1);
            g.DrawString(Text, Font, BruBorder, X, Y - 1);
            g.DrawString(Text, Font, BruBorder, X + 1, Y - 1);
            g.DrawString(Text, Font, BruBorder, X - 1, Y);
            g.DrawString(Text, Font, BruBorder, X + 1, Y);
            g.DrawString(Text, Font, BruBorder, X - 1, Y + 1);
            g.DrawString(Text, Font, BruBorder, X, Y + 1);
            g.DrawString(Text, Font, BruBorder, X + 1, Y + 1);

            g.DrawString(Text, Font, Bru, X, Y);

            Bru.Dispose();
            BruBorder.Dispose();
        }

        public static void DrawButtonBorder(Graphics g, Color cBorder, int Width, int Height, bool Pressed)
        {
            Color Hi = VirtualsUtils.DeltaColor(cBorder, 50);
            Color Lo = VirtualsUtils.DeltaColor(cBorder, -50);
            Pen penBorder = new Pen(cBorder);
            // Pressed swaps the highlight and shadow colors, so the bevel is lit from the opposite
            // side.
            Pen penHi = new Pen(Pressed ? Lo : Hi);
            Pen penLo = new Pen(Pressed ? Hi : Lo);

            // The outer left and top edges use the base color, and each line stops short of the
            // corner pixels.
            g.DrawLine(penBorder, 0, +1, 0, Height - 2);
            g.DrawLine(penBorder, 1, 0, Width - 2, 0);

            g.DrawLine(penHi, 1, 1, 1, Height - 2);
            g.DrawLine(penHi, 1, 1, Width - 2, 1);

            // Shadow lines go on the outermost bottom and right edges, with a base-color line just
            // inside them.
            g.DrawLine(penLo, 1, Height - 1, Width - 2, Height - 1);
            g.DrawLine(penLo, Width - 1, Height - 2, Width - 1, 1);

            g.DrawLine(penBorder, 1, Height - 2, Width - 2, Height - 2);
            g.DrawLine(penBorder, Width - 2, Height - 2, Width - 2, 1);

            penBorder.Dispose();
            penHi.Dispose();
            penLo.Dispose();
        }

    }
}
