/*
 * Freezable subclass exposing one object-typed Data dependency property; CreateInstanceCore
 * returns a fresh BindingProxy, as Freezable requires for cloning.
 */
using System.Windows;

namespace Tallavel.Access.Commons.Other
{
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get
            {
                return GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
