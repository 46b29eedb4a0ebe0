namespace Tallavel.Access.ControlLibrary.Themes
{
    /// <summary>Widths of page content, for {x:Static} use in views.</summary>
    public static class TallavelLayoutAspect
    {
        public static double ControlWidthM { get; } = 600;
    }
}
