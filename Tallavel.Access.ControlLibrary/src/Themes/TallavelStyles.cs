/*
 * Builds three shared Label styles that differ only in font size and weight. All of them use the
 * TallavelForeAccentBrush foreground and centred vertical content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Themes
{
    /// <summary>Label styles of the library (body text, sub title, page title), for {x:Static} use in views.</summary>
    public static class TallavelStyles
    {
        public static Style LabelStyle { get; } = Create(12, FontWeights.Normal);
        public static Style SubTitleLabelStyle { get; } = Create(16, FontWeights.SemiBold);
        public static Style TitleLabelStyle { get; } = Create(22, FontWeights.Bold);

        private static Style Create(double fontSize, FontWeight fontWeight)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter(Control.FontSizeProperty, fontSize));
            style.Setters.Add(new Setter(Control.FontWeightProperty, fontWeight));
            // Reading TallavelBrushes here runs that class's initializer first, so the frozen
            // brush exists before any style is built.
            style.Setters.Add(new Setter(Control.ForegroundProperty, TallavelBrushes.TallavelForeAccentBrush));
            style.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // Sealing makes later setter changes throw, so TitleLabelStyle, for example, stays at
            // size 22 and bold for every label sharing it.
            style.Seal();
            return style;
        }
    }
}
