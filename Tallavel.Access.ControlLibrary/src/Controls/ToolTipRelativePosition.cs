namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Side of the control on which its tool tip opens.</summary>
    public enum ToolTipRelativePosition
    {
        Left,
        Right
    }
}
