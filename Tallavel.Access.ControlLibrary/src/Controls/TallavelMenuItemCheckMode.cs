namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>How a click changes a <see cref="TallavelMenuItem"/>.</summary>
    public enum TallavelMenuItemCheckMode
    {
        /// <summary>A click toggles the item on and off.</summary>
        Checked,

        /// <summary>A click only checks the item; it is unchecked when another item of its group is checked.</summary>
        CheckedOnly
    }
}
