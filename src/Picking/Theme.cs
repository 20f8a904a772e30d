/*
 * Fonts are built new on each call from the system default or bold family at the given size.
 * FillRoundRect fills the rounded path first and outlines it only when a border colour is given.
 */
using Eto.Drawing;

#nullable disable

namespace App.Picking
{
    /// <summary>
    /// Shared colours, fonts and the rounded-rectangle helper that the map control draws with.
    /// </summary>
    internal static class Theme
    {
        public static readonly Color DangerColor = Color.FromArgb(225, 29, 72);
        public static readonly Color InkColor = Color.FromArgb(24, 24, 27);
        public static readonly Color LightBorder = Color.FromArgb(228, 228, 231);
        public static readonly Color MutedText = Color.FromArgb(113, 113, 122);

        public static Font DefaultFont(float size) => new Font(SystemFont.Default, size);

        public static Font BoldFont(float size) => new Font(SystemFont.Bold, size);

        public static void FillRoundRect(Graphics g, RectangleF rect, float radius, Color fill, Color? border)
        {
            IGraphicsPath path = GraphicsPath.GetRoundRect(rect, radius);
            g.FillPath(fill, path);
            // The outline is drawn after the fill so it stays on top; a null border draws no
            // outline at all.
            if (border.HasValue) g.DrawPath(new Pen(border.Value, 1), path);
        }
    }
}
