/*
 * A Border that, whenever a new non-null child is assigned, gives it a scale-then-translate render
 * transform anchored at the top-left corner. The scale stays at identity, and the translate is set
 * to fixed negative offsets that shift the child left and up.
 */
using System.Windows;
using System.Windows.Media;

namespace Tallavel.Access.VideoReceiverModule.Controls;

internal class ZoomBorder : System.Windows.Controls.Border
{
    private UIElement? child_;

    public override UIElement? Child
    {
        get => base.Child;
        set
        {
            if (value is not null && value != Child)
                Initialize(value);

            base.Child = value;
        }
    }

    public void Initialize(UIElement element)
    {
        child_ = element;
        if (child_ == null)
            return;

        var group = new TransformGroup();
        var st = new ScaleTransform();
        group.Children.Add(st);
        var tt = new TranslateTransform();
        group.Children.Add(tt);
        child_.RenderTransform = group;
        child_.RenderTransformOrigin = new Point(0.0, 0.0);

        tt.X = -7.615;
        tt.Y = -4.5424;
    }
}
