// Stand-in for the maker's shared WPF UI library: covering a window's content while a dialog
// is over it.
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CommonStylesLib.Common
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Lays (true) or lifts (false) a half-transparent cover over the window's content; the
        /// cover also takes the mouse, so the content cannot be clicked. Does nothing for a null
        /// window or one whose content is not an element in an adorner layer.
        /// </summary>
        public static void ShowContentCoverBorder(this Window window, bool show)
        {
            var content = window?.Content as UIElement;
            if (content == null)
            {
                return;
            }
            var layer = AdornerLayer.GetAdornerLayer(content);
            if (layer == null)
            {
                return;
            }
            var covers = (layer.GetAdorners(content) ?? new Adorner[0]).OfType<ContentCover>().ToList();
            if (show)
            {
                if (covers.Count == 0)
                {
                    layer.Add(new ContentCover(content));
                }
            }
            else
            {
                foreach (var cover in covers)
                {
                    layer.Remove(cover);
                }
            }
        }

        /// <summary>
        /// The cover: a half-transparent black rectangle over the whole adorned element.
        /// </summary>
        private sealed class ContentCover : Adorner
        {
            private static readonly Brush CoverBrush = CreateCoverBrush();

            public ContentCover(UIElement adornedElement) : base(adornedElement)
            {
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                drawingContext.DrawRectangle(CoverBrush, null, new Rect(AdornedElement.RenderSize));
            }

            private static Brush CreateCoverBrush()
            {
                var brush = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00));
                brush.Freeze();
                return brush;
            }
        }
    }
}
