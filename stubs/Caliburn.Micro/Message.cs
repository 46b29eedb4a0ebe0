// Stand-in for the Message.Attach attached property of Caliburn.Micro (not served by NuGet), written for this
// project from its XAML: "[Event E] = [Action M(args)]" (several separated by ';') calls the method M when the
// element raises E. M is looked up on the data contexts from the element upwards; the arguments "$datacontext",
// "$eventargs" and "$source" stand for the element's data context, the event data and the element, other
// arguments are literal values converted to the parameter type.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly Regex MessagePattern =
            new Regex(@"\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>\w+)\s*(\((?<args>[^)]*)\))?\s*\]", RegexOptions.Compiled);

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var message in ((string)e.NewValue ?? string.Empty).Split(';'))
            {
                var match = MessagePattern.Match(message);
                // A message not in the full "[Event E] = [Action M]" form is skipped here, whereas
                // Caliburn.Micro also accepts a bare method name on the element's default event.
                if (!match.Success)
                {
                    continue;
                }

                var eventInfo = d.GetType().GetEvent(match.Groups["event"].Value);
                if (eventInfo == null)
                {
                    Trace.WriteLine($"No event '{match.Groups["event"].Value}' on {d.GetType().Name}.", nameof(Message));
                    continue;
                }

                var arguments = match.Groups["args"].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var action = new ActionMessage(d, match.Groups["action"].Value, arguments);
                eventInfo.AddEventHandler(d, Delegate.CreateDelegate(eventInfo.EventHandlerType, action, nameof(ActionMessage.Invoke)));
            }
        }

        private sealed class ActionMessage
        {
            private readonly DependencyObject source_;
            private readonly string methodName_;
            private readonly string[] arguments_;

            public ActionMessage(DependencyObject source, string methodName, string[] arguments)
            {
                source_ = source;
                methodName_ = methodName;
                arguments_ = arguments;
            }

            public void Invoke(object sender, EventArgs eventArgs)
            {
                for (var current = source_; current != null; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
                {
                    var target = (current as FrameworkElement)?.DataContext;
                    var method = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == methodName_ && m.GetParameters().Length == arguments_.Length);
                    // Unlike Caliburn.Micro, no "Can" guard of the method is consulted before the
                    // call.
                    if (method != null)
                    {
                        method.Invoke(target, method.GetParameters().Select((p, i) => Resolve(arguments_[i], p.ParameterType, eventArgs)).ToArray());
                        return;
                    }
                }

                Trace.WriteLine($"No target found for method '{methodName_}'.", nameof(Message));
            }

            private object Resolve(string argument, Type type, EventArgs eventArgs)
            {
                // Only these three are recognised; Caliburn.Micro also resolves others such as
                // "$this", which here pass as literal text.
                switch (argument.ToLowerInvariant())
                {
                    case "$datacontext":
                        return (source_ as FrameworkElement)?.DataContext;
                    case "$eventargs":
                        return eventArgs;
                    case "$source":
                        return source_;
                    default:
                        var text = argument.Trim('\'', '"');
                        return type.IsInstanceOfType(text) ? text : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
                }
            }
        }
    }
}
