/*
 * Hosts one child element with an invisible six-pixel drag handle along its right edge; dragging
 * the handle sets Width, so the user can resize the site horizontally. Content assigned to the
 * control becomes the child, inserted ahead of the Thumb in Visuals.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveVex
{
    public class ResizableSite : ComplexControl
    {
        private const double ThumbWidth = 6;
        public ResizableSite()
        {
            Thumb = new Thumb()
            {
                Template = TransparentThumbTemplate.Instance,
                Width = ThumbWidth,
                Cursor = Cursors.SizeWE
            };
            Thumb.DragDelta += Thumb_DragDelta;
            Visuals.Add(Thumb);
        }
        /// <summary>
        /// Adds the drag distance to the current width, passed through Maxv(0): at ActualWidth 200,
        /// dragging 30 px left gives 170.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var newValue = (ActualWidth + e.HorizontalChange).Maxv(0);
            Width = newValue;
        }
        public Thumb Thumb;
        FrameworkElement _Child;
        public FrameworkElement Child
        {
            get { return _Child; }
            set
            {
                if (_Child != null) Visuals.Remove(_Child);
                _Child = value;
                if (_Child != null)
                {
                    Visuals.Insert(0, (Visual)_Child);
                }
            }
        }
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            Child = newContent as FrameworkElement;
        }
        /// <summary>
        /// Once Width is set, by a drag or otherwise, it replaces the measured width while the
        /// height still comes from the thumb and child.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Thumb.Measure(availableSize);
            var size = Thumb.DesiredSize;
            if (_Child != null)
            {
                _Child.Measure(availableSize);
                size = size.Maxv(_Child.DesiredSize);
            }
            if (!double.IsNaN(Width)) size.Width = Width;
            return size;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The handle spans the full height at the right edge, over the child's area, which is
            // given the whole final rectangle.
            Thumb.Arrange(new Rect(finalSize.Width - ThumbWidth, 0, ThumbWidth, finalSize.Height));
            var rendered = Thumb.RenderSize;
            if (_Child != null)
            {
                _Child.Arrange(new Rect(finalSize));
                rendered = rendered.Maxv(_Child.RenderSize);
            }
            return rendered;
        }
    }

    /// <summary>
    /// Thumb template holding only a Border with a Transparent background, so the handle draws
    /// nothing but still receives the mouse; one shared Instance serves every ResizableSite.
    /// </summary>
    public class TransparentThumbTemplate : ControlTemplate
    {
        public static TransparentThumbTemplate Instance = new TransparentThumbTemplate();
        public TransparentThumbTemplate()
            : base(typeof(Thumb))
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            VisualTree = border;
        }

    }
}
