/*
 * Parses each icon outline from WPF path markup into a frozen geometry once, when the class is
 * first used, and views share those instances through {x:Static}. All properties are set together
 * in the static initializer. A malformed string in any one of them therefore throws there, and
 * every property of the class then fails with a TypeInitializationException.
 */
using System.Windows.Media;

namespace Tallavel.Access.ControlLibrary.Themes
{
    /// <summary>Icon outlines of the library as frozen geometries (drawn on a 24x24 grid, stretched by the views).</summary>
    public static class TallavelPathData
    {
        public static Geometry AllListEntryPath { get; } = Create("M2,4 H22 V7 H2 Z M2,10.5 H22 V13.5 H2 Z M2,17 H22 V20 H2 Z");
        public static Geometry CallPath { get; } = Create("M6,2 L10,2 L11,8 L8,10 C9,13 11,15 14,16 L16,13 L22,14 L22,18 C22,20 20,22 18,22 C9,22 2,15 2,6 C2,4 4,2 6,2 Z");
        public static Geometry CommunicationPath { get; } = Create("M2,3 H22 V16 H9 L4,21 V16 H2 Z");
        public static Geometry CommunityPath { get; } = Create("M12,2 L22,10 H19 V22 H5 V10 H2 Z");
        /// <summary>
        /// An arc that ends on its own start point draws nothing. These circles therefore end 0.01
        /// past the start and set the large-arc flag (the 1), which traces nearly the whole circle
        /// of radius 3.
        /// </summary>
        public static Geometry ContactsPath { get; } = Create("M4,2 H20 V22 H4 Z M12,6 A3,3 0 1 0 12.01,6 Z M7,17 C7,13 17,13 17,17 Z");
        public static Geometry DeletePath { get; } = Create("M3,5 H21 V7 H3 Z M9,2 H15 V5 H9 Z M5,8 H19 L18,22 H6 Z");
        public static Geometry DirectDialPath { get; } = Create("M4,4 H8 V8 H4 Z M10,4 H14 V8 H10 Z M16,4 H20 V8 H16 Z M4,10 H8 V14 H4 Z M10,10 H14 V14 H10 Z M16,10 H20 V14 H16 Z M10,16 H14 V20 H10 Z");
        public static Geometry ExternalContactPath { get; } = Create("M9,3 A4,4 0 1 0 9.01,3 Z M2,20 C2,13 16,13 16,20 Z M17,6 H23 L20,9 Z M19,9 H21 V14 H19 Z");
        public static Geometry FavoritePath { get; } = Create("M12,2 L15,9 L22,9 L16.5,13.5 L18.5,21 L12,16.5 L5.5,21 L7.5,13.5 L2,9 L9,9 Z");
        public static Geometry GroupPath { get; } = Create("M8,3 A3,3 0 1 0 8.01,3 Z M16,3 A3,3 0 1 0 16.01,3 Z M2,16 C2,10 14,10 14,16 Z M10,16 C10,10 22,10 22,16 Z");
        public static Geometry GuestPath { get; } = Create("M12,2 A4,4 0 1 0 12.01,2 Z M4,22 C4,13 20,13 20,22 Z");
        public static Geometry InboxPath { get; } = Create("M2,4 H22 V20 H2 Z M4,6 V13 H8 L10,16 H14 L16,13 H20 V6 Z");
        public static Geometry InternalContactPath { get; } = Create("M12,2 A4,4 0 1 0 12.01,2 Z M4,20 C4,12 20,12 20,20 Z");
        public static Geometry JournalPath { get; } = Create("M4,2 H18 L20,4 V22 H4 Z M7,7 H17 V9 H7 Z M7,11 H17 V13 H7 Z M7,15 H14 V17 H7 Z");
        public static Geometry NewContactPath { get; } = Create("M9,2 A4,4 0 1 0 9.01,2 Z M2,20 C2,12 16,12 16,20 Z M19,6 H21 V9 H24 V11 H21 V14 H19 V11 H16 V9 H19 Z");
        public static Geometry QRPath { get; } = Create("M2,2 H10 V10 H2 Z M14,2 H22 V10 H14 Z M2,14 H10 V22 H2 Z M14,14 H17 V17 H14 Z M19,19 H22 V22 H19 Z M14,19 H17 V22 H14 Z M19,14 H22 V17 H19 Z");
        public static Geometry RingingUpPath { get; } = Create("M12,2 L22,12 H16 V22 H8 V12 H2 Z");
        public static Geometry StatusOfflinePath { get; } = Create("M12,2 A10,10 0 1 0 12.01,2 Z");
        public static Geometry VideoconciergePath { get; } = Create("M2,6 H16 V18 H2 Z M17,10 L22,7 V17 L17,14 Z");
        public static Geometry VideodoorPath { get; } = Create("M5,2 H19 V22 H5 Z M12,5 A3,3 0 1 0 12.01,5 Z M15,13 H17 V15 H15 Z");

        private static Geometry Create(string data)
        {
            // Each M starts a new figure in the same geometry, so one property can hold several
            // separate shapes, such as the three closed rectangles of AllListEntryPath.
            var geometry = Geometry.Parse(data);
            // A frozen geometry is read-only and usable from any thread, so one instance can back
            // many Path elements at once.
            geometry.Freeze();
            return geometry;
        }
    }
}
