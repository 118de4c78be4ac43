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
            var top = Canvas.GetTop(thumb) + e.VerticalChange;
            var left = Canvas.GetLeft(thumb) + e.HorizontalChange;
            // Clamp runs before SetTop/SetLeft so the handle never leaves the area, even for one
            // frame.
            if (top <= 0)
            {
                top = 0;
            }

            // Bottom clamp against the grid g; g and thumb have no explicit Height in XAML, so
            // their laid-out sizes are used.
            if (top >= g.ActualHeight - thumb.ActualHeight)
            {
                top = g.ActualHeight - thumb.ActualHeight;
            }

            if (left <= 0)
            {
                left = 0;
            }

            if (left >= g.ActualWidth - thumb.ActualWidth)
            {
                left = g.ActualWidth - thumb.ActualWidth;
            }

            Canvas.SetTop(thumb, top);
            Canvas.SetLeft(thumb, left);
        }
    }

    public class MyThumb:Thumb
    {
    }
}
