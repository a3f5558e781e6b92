/*
 * Presents the content and image of a control reached through a RichBorder ancestor, copying that
 * control's alignment, image and spacing settings through one-way bindings. Once the parent
 * control is known, each relevant property here is bound to the matching property on it, and the
 * content source is chosen by the control's type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace EvveVex
{
    [DesignTimeVisible(false)]
    public class RichContent : ImageContentPresenter
    {
        public Control ParentControl
        {
            get { return _ParentControl; }
        }
        Control _ParentControl;
        public RichContent()
        {
        }
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            RichBorder findBorder = null;
            // Looked up again whenever the visual parent changes; without a RichBorder ancestor,
            // earlier bindings stay.
            if (VisualHelper.FindParent(this, ref findBorder)) SetParentControl(findBorder.ParentControl);
        }
        public void SetParentControl(Control parent)
        {
            // A null parent leaves ParentControl and the current bindings unchanged.
            if (parent == null) return;
            _ParentControl = parent;
            // The presenter's own alignment follows the parent's content alignment.
            MakeBinding(HorizontalAlignmentProperty, Control.HorizontalContentAlignmentProperty);
            MakeBinding(VerticalAlignmentProperty, Control.VerticalContentAlignmentProperty);
            MakeBinding(Control.HorizontalContentAlignmentProperty);
            MakeBinding(Control.VerticalContentAlignmentProperty);
            MakeBinding(HeaderedContentControl.HeaderProperty, Rich.ImageContentProperty);
            MakeBinding(ImageWidthProperty, Rich.ImageWidthProperty);
            MakeBinding(ImageHeightProperty, Rich.ImageHeightProperty);
            MakeBinding(ImagePlacementProperty, Rich.ImagePlacementProperty);
            MakeBinding(ImageMarginProperty, Rich.ImageMarginProperty);
            MakeBinding(SpacingProperty, Rich.SpacingProperty);
            MakeBinding(GrayDisabledImageProperty, Rich.GrayDisabledForegroundProperty);
            // HeaderedContentControl is tested before ContentControl because it derives from it;
            // otherwise headered controls would show Content instead of Header. Any other control
            // type supplies Rich.AltContent.
            if (ParentControl is HeaderedContentControl) MakeBinding(ContentControl.ContentProperty, HeaderedContentControl.HeaderProperty);
            else if (ParentControl is HeaderedItemsControl) MakeBinding(ContentControl.ContentProperty, HeaderedItemsControl.HeaderProperty);
            else if (ParentControl is ContentControl) MakeBinding(ContentControl.ContentProperty, ContentControl.ContentProperty);
            else MakeBinding(ContentControl.ContentProperty, Rich.AltContentProperty);
        }
        /// <summary>
        /// With no second argument the property is bound to the same property on the parent.
        /// </summary>
        private void MakeBinding(DependencyProperty that, DependencyProperty to = null)
        {
            SetBinding(that, new Binding
            {
                Source = ParentControl,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath(to ?? that)
            });
        }
    }
}
