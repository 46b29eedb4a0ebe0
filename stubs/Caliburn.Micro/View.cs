// Stand-in for the View.Model attached property of Caliburn.Micro (not served by NuGet), written for this project
// from its XAML: a content control shows the view of the model it is given, found by Caliburn's naming
// convention (the view of "XyzViewModel" is the class "XyzView"). An implicit DataTemplate found for the model's
// type wins over that lookup: the host then shows the model itself and WPF applies the template.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ContentControl host)
            {
                return;
            }

            var model = e.NewValue;
            if (model is not UIElement && HasDataTemplate(host, model))
            {
                host.Content = model;
                return;
            }

            var view = model as UIElement ?? LocateView(model);
            if (view is FrameworkElement element && !ReferenceEquals(view, model))
            {
                element.DataContext = model;
            }

            host.Content = view ?? model;
        }

        /// <summary>True if an implicit DataTemplate for the model's type (or a base type) is found from the host.</summary>
        private static bool HasDataTemplate(FrameworkElement host, object model)
        {
            for (var type = model?.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (host.TryFindResource(new DataTemplateKey(type)) is DataTemplate)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the view of <paramref name="model"/>: a UI element class with a parameterless constructor named
        /// after the model class (or one of its base classes) without the trailing "Model"; null if there is none.
        /// </summary>
        private static UIElement LocateView(object model)
        {
            for (var type = model?.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (!type.Name.EndsWith("ViewModel", StringComparison.Ordinal))
                {
                    continue;
                }

                var viewName = type.Name.Substring(0, type.Name.Length - "Model".Length);
                var viewType = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(assembly => !assembly.IsDynamic)
                    .SelectMany(TypesOf)
                    .FirstOrDefault(t => t.Name == viewName && typeof(UIElement).IsAssignableFrom(t) && !t.IsAbstract
                                         && t.GetConstructor(Type.EmptyTypes) != null);
                if (viewType != null)
                {
                    return (UIElement)Activator.CreateInstance(viewType);
                }
            }

            return null;
        }

        private static Type[] TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
