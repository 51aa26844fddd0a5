// Stand-in for ZenraRo.AbsoluteLayout (assembly AbsoluteLayout), which ucPage.xaml names and which
// is not to be had: the Xamarin.Forms AbsoluteLayout, except that a proportional position is the
// share of the layout's size where the child starts (0.5 starts it in the middle), as the pages
// that fill it in shares expect.
using Xamarin.Forms;

namespace ZenraRo
{
    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout
    {
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
            foreach (View child in Children)
            {
                Rectangle bounds = GetLayoutBounds(child);
                AbsoluteLayoutFlags flags = GetLayoutFlags(child);
                double left = flags.HasFlag(AbsoluteLayoutFlags.XProportional) ? x + bounds.X * width : child.X;
                double top = flags.HasFlag(AbsoluteLayoutFlags.YProportional) ? y + bounds.Y * height : child.Y;
                child.Layout(new Rectangle(left, top, child.Width, child.Height));
            }
        }
    }
}
