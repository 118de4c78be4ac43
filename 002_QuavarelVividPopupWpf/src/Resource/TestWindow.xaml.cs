using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Quavarel.VividPopup.Wpf.Resource
{
    /// <summary>
    /// TestWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TestWindow
    {
        public TestWindow()
        {
            InitializeComponent();
            thumb.DragDelta += ThumbOnDragDelta;
        }

        private void ThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb) sender;
            // New position is the current attached offset plus this drag step, so offsets must
            // start as numbers; XAML sets both to 0.
            var t = Canvas.GetTop(thumb) + e.VerticalChange;
            var l = Canvas.GetLeft(thumb) + e.HorizontalChange;
            // Clamp runs before SetTop/SetLeft so the handle never leaves the area, even for one
            // frame.
            if (t <= 0)
            {
                t = 0;
            }

            // Bottom clamp against the grid g; g and thumb have no explicit Height in XAML, so
            // their laid-out sizes are used.
            if (t >= g.ActualHeight - thumb.ActualHeight)
            {
                t = g.ActualHeight - thumb.ActualHeight;
            }

            if (l <= 0)
            {
                l = 0;
            }

            if (l >= g.ActualWidth - thumb.ActualWidth)
            {
                l = g.ActualWidth - thumb.ActualWidth;
            }

            Canvas.SetTop(thumb, t);
            Canvas.SetLeft(thumb, l);
        }
    }

    public class MyThumb:Thumb
    {
    }
}
