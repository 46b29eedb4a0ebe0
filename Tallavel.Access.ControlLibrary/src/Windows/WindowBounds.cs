namespace Tallavel.Access.ControlLibrary.Windows
{
    /// <summary>Position and size of a window as saved by <see cref="Controls.TallavelWindow"/>.</summary>
    public readonly record struct WindowBounds(double Left, double Top, double Width, double Height);
}
