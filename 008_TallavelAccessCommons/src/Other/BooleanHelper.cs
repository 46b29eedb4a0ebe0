namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Exposes constant bool values as static properties, usable from XAML via x:Static.
    /// </summary>
    public static class BooleanHelper
    {
        /// <summary>Simple accessor to the boolean false type.</summary>
        public static bool False => false;

        /// <summary>Simple accessor to the boolean true type.</summary>
        public static bool True => true;
    }
}
