using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Themes
{
    /// <summary>Sizes of list columns, list text and header icons, for {x:Static} use in views.</summary>
    public static class TallavelResizeableHelperSizes
    {
        /// <summary>Column that takes its share of the remaining width.</summary>
        public static DataGridLength GridColumnAspect { get; } = new DataGridLength(1, DataGridLengthUnitType.Star);

        public static DataGridLength GridColumnM { get; } = new DataGridLength(140);

        public static DataGridLength GridColumnXS { get; } = new DataGridLength(50);

        public static double GridElementFontSize { get; } = 24;

        public static double TallavelHeaderIconSize { get; } = 34;
    }
}
