/*
 * Provides the attached settings that a RichContent template reads, a border that tracks its
 * control's interaction state, and a presenter that turns several kinds of content into one image.
 * While loaded, RichBorder subscribes to value changes of the control's mouse-over, enabled,
 * pressed, checked and selected properties. It folds these into one RichBorderState, and only when
 * that state changes does it redraw and raise StateChange. ImagePresenter uses no template and
 * hosts a single Image as its only visual child. It sets the image source from the content and can
 * grey the image when disabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvveVex
{
    /// <summary>
    /// Attached settings that a RichContent inside a control's template reads from that control:
    /// an image beside the content, its size, place and margin, the spacing, a content for controls
    /// that have none, and a key gesture shown in the tooltip.
    /// </summary>
    public static class Rich
    {
        /// <summary>
        /// When unset, ImageContent, AltContent and KeyGesture are null. The other defaults are
        /// image size 0, placement Left, margin 2, spacing 4, and GrayDisabledForeground true.
        /// </summary>
        public static readonly DependencyProperty ImageContentProperty = DependencyProperty.RegisterAttached("ImageContent", typeof(object), typeof(Rich));
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.RegisterAttached("ImageWidth", typeof(double), typeof(Rich), new FrameworkPropertyMetadata(0d));
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.RegisterAttached("ImageHeight", typeof(double), typeof(Rich), new FrameworkPropertyMetadata(0d));
        public static readonly DependencyProperty ImagePlacementProperty = DependencyProperty.RegisterAttached("ImagePlacement", typeof(Dock), typeof(Rich), new FrameworkPropertyMetadata(Dock.Left));
        public static readonly DependencyProperty ImageMarginProperty = DependencyProperty.RegisterAttached("ImageMargin", typeof(Thickness), typeof(Rich), new FrameworkPropertyMetadata(new Thickness(2)));
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.RegisterAttached("Spacing", typeof(double), typeof(Rich), new FrameworkPropertyMetadata(4d));
        public static readonly DependencyProperty GrayDisabledForegroundProperty = DependencyProperty.RegisterAttached("GrayDisabledForeground", typeof(bool), typeof(Rich), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty AltContentProperty = DependencyProperty.RegisterAttached("AltContent", typeof(object), typeof(Rich));
        public static readonly DependencyProperty KeyGestureProperty = DependencyProperty.RegisterAttached("KeyGesture", typeof(KeyGesture), typeof(Rich));

        public static object GetImageContent(DependencyObject obj) { return obj.GetValue(ImageContentProperty); }
        public static void SetImageContent(DependencyObject obj, object value) { obj.SetValue(ImageContentProperty, value); }
        public static double GetImageWidth(DependencyObject obj) { return (double)obj.GetValue(ImageWidthProperty); }
        public static void SetImageWidth(DependencyObject obj, double value) { obj.SetValue(ImageWidthProperty, value); }
        public static double GetImageHeight(DependencyObject obj) { return (double)obj.GetValue(ImageHeightProperty); }
        public static void SetImageHeight(DependencyObject obj, double value) { obj.SetValue(ImageHeightProperty, value); }
        public static Dock GetImagePlacement(DependencyObject obj) { return (Dock)obj.GetValue(ImagePlacementProperty); }
        public static void SetImagePlacement(DependencyObject obj, Dock value) { obj.SetValue(ImagePlacementProperty, value); }
        public static Thickness GetImageMargin(DependencyObject obj) { return (Thickness)obj.GetValue(ImageMarginProperty); }
        public static void SetImageMargin(DependencyObject obj, Thickness value) { obj.SetValue(ImageMarginProperty, value); }
        public static double GetSpacing(DependencyObject obj) { return (double)obj.GetValue(SpacingProperty); }
        public static void SetSpacing(DependencyObject obj, double value) { obj.SetValue(SpacingProperty, value); }
        public static bool GetGrayDisabledForeground(DependencyObject obj) { return (bool)obj.GetValue(GrayDisabledForegroundProperty); }
        public static void SetGrayDisabledForeground(DependencyObject obj, bool value) { obj.SetValue(GrayDisabledForegroundProperty, value); }
        public static object GetAltContent(DependencyObject obj) { return obj.GetValue(AltContentProperty); }
        public static void SetAltContent(DependencyObject obj, object value) { obj.SetValue(AltContentProperty, value); }
        public static KeyGesture GetKeyGesture(DependencyObject obj) { return (KeyGesture)obj.GetValue(KeyGestureProperty); }
        public static void SetKeyGesture(DependencyObject obj, KeyGesture value) { obj.SetValue(KeyGestureProperty, value); }
    }

    public enum RichBorderState
    {
        Idle,
        Disabled,
        Hover,
        Pressed,
        Checked,
        CheckedHover,
    }

    /// <summary>
    /// The border of a control template: it follows the state of the control it belongs to
    /// (ParentControl) and shows it with a light or dark fill over its background.
    /// </summary>
    [DesignTimeVisible(false)]
    public class RichBorder : Border
    {
        /// <summary>
        /// Raised with the new state only after that state differs from the last one and a redraw
        /// has been requested.
        /// </summary>
        public event Action<RichBorderState> StateChange;

        public RichBorderState State { get; private set; }

        /// <summary>
        /// The control whose properties are subscribed to. It is null while unloaded or when no
        /// control was found.
        /// </summary>
        Control Watched;

        public RichBorder()
        {
            // Subscribing on Loaded and unsubscribing on Unloaded limits the value-changed
            // handlers to the time the border is in the tree, and lets a reload pick up a new
            // parent.
            Loaded += (s, e) => Watch();
            Unloaded += (s, e) => Unwatch();
        }

        /// <summary>
        /// The templated parent, else the nearest control above.
        /// </summary>
        public Control ParentControl
        {
            get
            {
                var c = TemplatedParent as Control;
                if (c == null) VisualHelper.FindParent(this, ref c);
                return c;
            }
        }

        /// <summary>
        /// Pressed, checked and selected apply only to some controls; Update checks the control's
        /// type before reading them.
        /// </summary>
        static readonly DependencyProperty[] Watch_ = { UIElement.IsMouseOverProperty, UIElement.IsEnabledProperty, ButtonBase.IsPressedProperty, ToggleButton.IsCheckedProperty, ListBoxItem.IsSelectedProperty };

        void Watch()
        {
            // Clearing first keeps a second Loaded from adding the handlers twice.
            Unwatch();
            Watched = ParentControl;
            if (Watched == null) return;
            foreach (var p in Watch_)
            {
                // Descriptors are looked up for the control's concrete type, and one that isn't
                // found is skipped.
                var d = DependencyPropertyDescriptor.FromProperty(p, Watched.GetType());
                if (d != null) d.AddValueChanged(Watched, Watched_Changed);
            }
            // Sets the initial state at once instead of waiting for a change.
            Update();
        }

        void Unwatch()
        {
            if (Watched == null) return;
            foreach (var p in Watch_)
            {
                var d = DependencyPropertyDescriptor.FromProperty(p, Watched.GetType());
                if (d != null) d.RemoveValueChanged(Watched, Watched_Changed);
            }
            Watched = null;
        }

        void Watched_Changed(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Runs only with Watched set, since the handlers exist only on that control. Disabled
        /// takes precedence over everything, then pressed, then checked, which is split by
        /// mouse-over. A checked toggle button under the mouse gives CheckedHover, and the same
        /// button while pressed gives Pressed. An IsChecked of null counts as unchecked, and a
        /// selected ListBoxItem counts as checked.
        /// </summary>
        void Update()
        {
            var c = Watched;
            var state = RichBorderState.Idle;
            if (!c.IsEnabled) state = RichBorderState.Disabled;
            else
            {
                var checkd = (c is ToggleButton && ((ToggleButton)c).IsChecked == true) || (c is ListBoxItem && ((ListBoxItem)c).IsSelected);
                var pressed = c is ButtonBase && ((ButtonBase)c).IsPressed;
                if (pressed) state = RichBorderState.Pressed;
                else if (checkd) state = c.IsMouseOver ? RichBorderState.CheckedHover : RichBorderState.Checked;
                else if (c.IsMouseOver) state = RichBorderState.Hover;
            }
            // An unchanged state causes no redraw and no event.
            if (state == State) return;
            State = state;
            InvalidateVisual();
            if (StateChange != null) StateChange(state);
        }

        /// <summary>
        /// The border's own background and border are drawn first and the state fill goes over
        /// them; Idle and Disabled add no fill. The fill's x and y corner radii are both
        /// CornerRadius.TopLeft.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Brush fill = null;
            switch (State)
            {
                case RichBorderState.Hover: fill = Brushes.LowLight; break;
                case RichBorderState.Pressed: fill = Brushes.DarkLightFill; break;
                case RichBorderState.Checked: fill = Brushes.LightDarkFill; break;
                case RichBorderState.CheckedHover: fill = Brushes.LightNullFill; break;
            }
            if (fill != null)
                dc.DrawRoundedRectangle(fill, null, new Rect(RenderSize), CornerRadius.TopLeft, CornerRadius.TopLeft);
        }
    }

    /// <summary>
    /// Shows its content as an image: an ImageSource, a Drawing, a SystemIcon, or a path or URI
    /// of an image file; anything else shows nothing. Disabled, it can show the image greyed.
    /// </summary>
    [DesignTimeVisible(false)]
    public class ImagePresenter : ContentControl
    {
        /// <summary>
        /// A change to this property recomputes the grey look at once.
        /// </summary>
        public static readonly DependencyProperty GrayDisabledImageProperty =
            DependencyProperty.Register("GrayDisabledImage", typeof(bool), typeof(ImagePresenter),
            new FrameworkPropertyMetadata(false, (d, e) => ((ImagePresenter)d).UpdateGray()));

        public bool GrayDisabledImage
        {
            get { return (bool)GetValue(GrayDisabledImageProperty); }
            set { SetValue(GrayDisabledImageProperty, value); }
        }

        readonly Image Image;

        public ImagePresenter()
        {
            // With no template, the Image is this control's only visual child. It is added with
            // AddVisualChild and reported by the two overrides below, so the content itself is
            // never shown, only converted.
            Template = null;
            Focusable = false;
            Image = new Image { Stretch = Stretch.Uniform };
            AddVisualChild(Image);
            IsEnabledChanged += (s, e) => UpdateGray();
        }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return Image; }

        /// <summary>
        /// Size follows the image: it is measured within the constraint and arranged over the whole
        /// space given, and Stretch.Uniform keeps its aspect ratio.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Image.Measure(constraint);
            return Image.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Image.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Each new content replaces the source, and content that ToSource can't convert clears
            // the image.
            Image.Source = ToSource(newContent);
        }

        /// <summary>
        /// Checked in this order: an ImageSource is used as it is, a Drawing is wrapped in a frozen
        /// DrawingImage, and a SystemIcon goes through Common.SystemImage.Icon. Last, a string for
        /// which IsEmpty is false is read as a relative or absolute URI.
        /// </summary>
        public static ImageSource ToSource(object content)
        {
            if (content is ImageSource) return (ImageSource)content;
            if (content is Drawing) return new DrawingImage((Drawing)content).Freezed();
            if (content is SystemIcon) return Common.SystemImage.Icon((SystemIcon)content);
            var s = content as string;
            if (!s.IsEmpty())
            {
                // A string that fails to make a Uri or a BitmapImage gives null instead of an
                // exception.
                try
                {
                    return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The image is greyed only when GrayDisabledImage is set and the control is disabled. Then
        /// the shared GrayScaleEffect and half opacity are applied; otherwise both are reset.
        /// </summary>
        void UpdateGray()
        {
            var grey = GrayDisabledImage && !IsEnabled;
            Image.Effect = grey ? GrayScaleEffect.Instance : null;
            Image.Opacity = grey ? 0.5 : 1;
        }
    }
}
