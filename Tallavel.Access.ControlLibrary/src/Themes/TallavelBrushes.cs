/*
 * Builds each library colour once, when the class is first used, as an opaque brush that is frozen
 * and shared by every view that references it.
 */
using System.Windows.Media;

namespace Tallavel.Access.ControlLibrary.Themes
{
    /// <summary>The colours of the library as frozen brushes, for {x:Static} use in views.</summary>
    public static class TallavelBrushes
    {
        public static Brush TallavelAccentBrush { get; } = Create(0x00, 0x8C, 0xC8);
        public static Brush TallavelAccentCustomBrush { get; } = Create(0x4C, 0xAF, 0xDC);
        public static Brush TallavelBackAccentBrush { get; } = Create(0x3A, 0x3F, 0x46);
        public static Brush TallavelBackgroundBrush { get; } = Create(0x2B, 0x2F, 0x35);
        public static Brush TallavelBlackAccentBrush { get; } = Create(0x1C, 0x1E, 0x22);
        public static Brush TallavelForeAccentBrush { get; } = Create(0xF2, 0xF2, 0xF2);
        public static Brush TallavelNeutralAccentBrush { get; } = Create(0x8A, 0x90, 0x99);
        public static Brush TallavelNeutralForeBrush { get; } = Create(0xC8, 0xCC, 0xD2);

        private static Brush Create(byte r, byte g, byte b)
        {
            // Color.FromRgb sets alpha to 255, so every brush here is fully opaque.
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            // Freezing makes the brush read-only and usable from any thread, so no view can change
            // the colour for the others.
            brush.Freeze();
            return brush;
        }
    }
}
