using System.Collections.ObjectModel;

namespace Tallavel.Access.ControlLibrary.Collections
{
    /// <summary>Names of the groups a <see cref="Controls.TallavelMenuItem"/> belongs to (filled from XAML).</summary>
    public class GroupNameCollection : Collection<string>
    {
    }
}
