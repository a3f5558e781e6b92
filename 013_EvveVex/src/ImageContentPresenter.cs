using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Windows.Data;

namespace EvveVex
{
    /// <summary>
    /// Control with an optional Image and optional Content object.
    /// </summary>
    public class ImageContentPresenter : ComplexControl
    {
		#region Properties...

		/// <summary>
		/// Image dock placement.
		/// </summary>
		public static readonly DependencyProperty ImagePlacementProperty
			= DependencyProperty.Register("ImagePlacement",
                                          typeof(Dock),
                                          typeof(ImageContentPresenter),
                                          new FrameworkPropertyMetadata(Dock.Left,
													 FrameworkPropertyMetadataOptions.AffectsMeasure |
													 FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Image dock placement.
		/// </summary>
		[Category("Layout")]
		public Dock ImagePlacement
		{
			get { return (Dock)GetValue(ImagePlacementProperty); }
			set { SetValue(ImagePlacementProperty, value); }
		}

		/// <summary>
		/// Margin around image.
		/// </summary>
		public static readonly DependencyProperty ImageMarginProperty
			= DependencyProperty.Register("ImageMargin",
                                          typeof(Thickness),
                                          typeof(ImageContentPresenter),
                                          new FrameworkPropertyMetadata(new Thickness(2),
													 FrameworkPropertyMetadataOptions.AffectsMeasure |
													 FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Margin around image.
		/// </summary>
		[Category("Layout")]
		public Thickness ImageMargin
		{
			get { return (Thickness)GetValue(ImageMarginProperty); }
			set { SetValue(ImageMarginProperty, value); }
		}

		/// <summary>
		/// The amount of space between the image and the content.
		/// </summary>
		public static readonly DependencyProperty SpacingProperty
			= DependencyProperty.Register("Spacing",
                                          typeof(double),
                                          typeof(ImageContentPresenter),
                                          new FrameworkPropertyMetadata((double)0,
													 FrameworkPropertyMetadataOptions.AffectsMeasure |
													 FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// The amount of space between the image and the content.
		/// </summary>
		[Category("Layout")]
		public double Spacing
		{
			get { return (double)GetValue(SpacingProperty); }
			set { SetValue(SpacingProperty, value); }
		}

		/// <summary>
		/// Image width.  Defaults to autosize to image.
		/// </summary>
		public static readonly DependencyProperty ImageWidthProperty
			= DependencyProperty.Register("ImageWidth",
                                          typeof(double),
                                          typeof(ImageContentPresenter),
                                          new FrameworkPropertyMetadata((double)0,
													 FrameworkPropertyMetadataOptions.AffectsMeasure |
													 FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Image width.  Defaults to autosize to image.
		/// </summary>
		[Category("Layout")]
        public double ImageWidth
		{
			get { return (double)GetValue(ImageWidthProperty); }
			set { SetValue(ImageWidthProperty, value); }
		}

		/// <summary>
		/// Image height.  Defaults to autosize to image.
		/// </summary>
		public static readonly DependencyProperty ImageHeightProperty
			= DependencyProperty.Register("ImageHeight",
                                          typeof(double),
                                          typeof(ImageContentPresenter),
                                          new FrameworkPropertyMetadata((double)0,
													 FrameworkPropertyMetadataOptions.AffectsMeasure |
													 FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Image height.  Defaults to autosize to image.
		/// </summary>
		[Category("Layout")]
        public double ImageHeight
		{
			get { return (double)GetValue(ImageHeightProperty); }
			set { SetValue(ImageHeightProperty, value); }
		}

		/// <summary>
		/// Show image as grayscale image when control is disabled.
		/// </summary>
		public static readonly DependencyProperty GrayDisabledImageProperty
			= DependencyProperty.Register("GrayDisabledImage",
                                          typeof(bool),
                                          typeof(ImageContentPresenter),
                                          new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Show image as grayscale image when control is disabled.
		/// </summary>
		[Category("Common")]
		public bool GrayDisabledImage
		{
			get { return (bool)GetValue(GrayDisabledImageProperty); }
			set { SetValue(GrayDisabledImageProperty, value); }
		}

		#endregion

		#region Code...

		#region Fields...

		/// <summary>
		/// Text for this control presenter.
		/// </summary>
		TextBlock PText;

		/// <summary>
		/// Image for this control presenter.
		/// </summary>
		public ImagePresenter PImage;

		/// <summary>
		/// Content for this control presenter.
		/// </summary>
		public ContentPresenter PContent;

		/// <summary>
		/// Reused size containing the as is (no cropping) size of the image plus margin.
		/// </summary>
		Size ImageSize;

		#endregion

		#region Initialization...

		/// <summary>
        /// Constructor.
        /// </summary>
        public ImageContentPresenter()
        {
			PText = new TextBlock();
			// This TextBlock is never shown and is only measured as a height reference for the
			// image.
			PText.Visibility = Visibility.Hidden;
			Visuals.Add(PText);

			PImage = new ImagePresenter();
			Visuals.Add(PImage);
			// The image presenter shows the Header value as its content.
			PImage.SetBinding(ContentProperty,                      MakeBinding("Header"));
			PImage.SetBinding(FrameworkElement.VerticalAlignmentProperty, MakeBinding("VerticalContentAlignment"));
			PImage.SetBinding(FrameworkElement.MarginProperty,            MakeBinding("ImageMargin"));
			PImage.SetBinding(ImagePresenter.GrayDisabledImageProperty,   MakeBinding("GrayDisabledImage"));
			PImage.HorizontalAlignment = HorizontalAlignment.Center;

			PContent = new ContentPresenter();
			Visuals.Add(PContent);
			PContent.SetBinding(ContentPresenter.ContentProperty, MakeBinding("Content"));
			PContent.SetBinding(FrameworkElement.VerticalAlignmentProperty, MakeBinding("VerticalContentAlignment"));
			Focusable = false; 
        }

		/// <summary>
		/// Make a binding to this instance.
		/// </summary>
		Binding MakeBinding(string property)
		{
			// The source is this control rather than the DataContext, so the children follow the
			// control's own values. OneWay means the children never write back.
			return new Binding(property) { Source = this, Mode = BindingMode.OneWay };
		}

		/// <summary>
		/// Class type constructor.
		/// </summary>
		static ImageContentPresenter()
        {
            // These overrides make Header and Content changes re-run MeasureOverride, where the
            // children's visibility is decided.
            ContentProperty.OverrideMetadata(typeof(ImageContentPresenter),
                                             new FrameworkPropertyMetadata(null,
                                                 FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                 FrameworkPropertyMetadataOptions.AffectsArrange |
                                                 FrameworkPropertyMetadataOptions.AffectsRender));

            HeaderProperty.OverrideMetadata(typeof(ImageContentPresenter),
                                      new FrameworkPropertyMetadata(null,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure |
                                          FrameworkPropertyMetadataOptions.AffectsArrange |
                                          FrameworkPropertyMetadataOptions.AffectsRender));

            // Image and content default to vertical centering, since both bind to this property.
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(ImageContentPresenter),
                                      new FrameworkPropertyMetadata(VerticalAlignment.Center,
                                                                    FrameworkPropertyMetadataOptions.AffectsMeasure));
		}

		#endregion

		#region Sizing...

		/// <summary>
		/// Measure.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Show or hide.
			PImage.Visibility = Header == null ? Visibility.Collapsed : Visibility.Visible;
			// Visibility is set here before measuring, and changes to Header or Content trigger a
			// new measure, so each part shows or hides as soon as its value changes.
			PContent.Visibility = Content == null ? Visibility.Collapsed : Visibility.Visible;

			// Measure.
			PText.Measure(availableSize);

			// Values of .01 or less, including the default 0, mean "autosize", so the image is
			// measured against the available width.
			double w = ImageWidth > .01  ? ImageWidth  : availableSize.Width;
			// Without an ImageHeight, the height falls back to the desired height of the hidden
			// PText measured above.
			double h = ImageHeight > .01 ? ImageHeight : PText.DesiredSize.Height;
			PImage.Measure(new Size(w, h));

			// The width is the explicit ImageWidth if set, otherwise the measured width including
			// ImageMargin. The height is always h, not the image's measured height.
			ImageSize = new Size(ImageWidth > .01 ? ImageWidth : PImage.DesiredSize.Width, h);

			// Content gets the available width less the image width and Spacing, but only when
			// there is a Header. For example, 200 available, a 20-wide image and Spacing 4 leave
			// 176 for content.
			Size s = availableSize.Add(Header == null ? 0 : -Spacing - ImageSize.Width, 0);
			PContent.Measure(s);

			// Size to content.
			if(Content == null)  return ImageSize;
			// With no Content, the size is ImageSize even when Header is also null, so an explicit
			// ImageWidth or ImageHeight still reserves space.
			if(Header == null)   return PContent.DesiredSize;
								 // For example, a 20x16 image, Spacing 4 and 50x18 content give
								 // 74x18.
								 return new Size(ImageSize.Width  + Spacing + PContent.DesiredSize.Width, 
												 Math.Max(ImageSize.Height, PContent.DesiredSize.Height));
		}

		/// <summary>
		/// Arrange children.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Size for image centered in presenter but within visible bounds of FinalSize presenter.
			// Measure uses normal layout sizing without considering container cropping.

			PText.Arrange(new Rect(finalSize));

			// Any placement other than Dock.Left, including Top and Bottom, puts the image at the
			// right edge.
			var asize = new Rect(ImagePlacement == Dock.Left ? 0 : finalSize.Width - ImageSize.Width,
								 0,
								 ImageSize.Width,
								 finalSize.Height);

			// Center image vertically if image height less than available height.
			double dh = PText.DesiredSize.Height - PImage.DesiredSize.Height;
			// This insets the image by half the difference at top and bottom. For example, a
			// reference height of 20 and an image of 12 give 4 each side.
			if(dh > 0)  asize = asize.Thin(new Thickness(0, dh/2, 0, dh/2));
			PImage.Arrange(asize);
			
			// Size for content.
			var ax = Header == null ? 0 : ImageSize.Width + Spacing;
			// The width is clamped at 0 because a Rect with negative width throws when finalSize
			// is narrower than the image plus Spacing.
			asize = new Rect(ImagePlacement == Dock.Left ? ax : 0, 
						     0, 
							 Math.Max(finalSize.Width - ax, 0),
							 finalSize.Height);

			PContent.Arrange(asize);
			return finalSize;
		}

		#endregion

		#endregion
	}
}
