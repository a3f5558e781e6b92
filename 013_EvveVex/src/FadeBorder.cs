/*
 * Draws a rounded border whose background, an optional Apply brush and the border stroke fade to
 * new opacities instead of jumping, with an optional Cover layer and a soft white highlight that
 * follows a point. Each fading layer goes through an mFadeBrush, which keeps a clone of the
 * supplied brush and animates the clone's Opacity over FadeDuration seconds. Opacity property
 * changes animate the existing clone at once, while OnRender hands the current brushes to GetFade,
 * so the first render or a brush swap creates the clone and starts its animation. Setting
 * LightPoint to a non-negative point shows the highlight there; a negative coordinate removes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace EvveVex
{
    [DesignTimeVisible(false)]
    public class FadeBorder : Border
    {
        /// <summary>
        /// Plain is only passed on to RoundRectangle when the shape is built; AffectsRender makes a
        /// change redraw it.
        /// </summary>
        public static readonly DependencyProperty PlainProperty =
            DependencyProperty.Register("Plain", typeof(bool), typeof(FadeBorder),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ApplyProperty =
            DependencyProperty.Register("Apply", typeof(Brush), typeof(FadeBorder),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CoverProperty =
            DependencyProperty.Register("Cover", typeof(Brush), typeof(FadeBorder),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Starts at 0, so the Apply layer is invisible until this is raised; a change animates the
        /// live clone rather than forcing a redraw.
        /// </summary>
        public static readonly DependencyProperty ApplyOpacityProperty =
            DependencyProperty.Register("ApplyOpacity", typeof(double), typeof(FadeBorder),
            new FrameworkPropertyMetadata(0d, ApplyOpacityChangedCallback));

        public static readonly DependencyProperty BackgroundOpacityProperty =
            DependencyProperty.Register("BackgroundOpacity", typeof(double), typeof(FadeBorder),
            new FrameworkPropertyMetadata(1d, BackgroundOpacityChangedCallback));

        public static readonly DependencyProperty BorderOpacityProperty =
            DependencyProperty.Register("BorderOpacity", typeof(double), typeof(FadeBorder),
            new FrameworkPropertyMetadata(1d, BorderOpacityChangedCallback));

        /// <summary>
        /// Length of each fade in seconds, read when a fade starts; the default 0.07 gives a 70 ms
        /// transition, and changing it does not restart running fades.
        /// </summary>
        public static readonly DependencyProperty FadeDurationProperty =
            DependencyProperty.Register("FadeDuration", typeof(double), typeof(FadeBorder),
            new FrameworkPropertyMetadata(0.07d));

        /// <summary>
        /// The default (-1, -1) falls below the -0.1 cutoff in LightPointChanged, so no highlight
        /// is drawn until a point is set.
        /// </summary>
        public static readonly DependencyProperty LightPointProperty =
            DependencyProperty.Register("LightPoint", typeof(Point), typeof(FadeBorder),
            new FrameworkPropertyMetadata(new Point(-1d, -1d), LightPointChangedCallback));

        /// <summary>
        /// mFadeBrush is a struct held in mutable fields, so calls such as BackFade.SetFade update
        /// the stored Original and Work in place; copying one into a local would lose the cached
        /// clone.
        /// </summary>
        private mFadeBrush BackFade;
        private mFadeBrush BorderFade;
        private mFadeBrush ApplyFade;
        private RadialGradientBrush LightBrush;

        public bool Plain
        {
            get { return (bool)GetValue(PlainProperty); }
            set { SetValue(PlainProperty, value); }
        }

        public Brush Apply
        {
            get { return (Brush)GetValue(ApplyProperty); }
            set { SetValue(ApplyProperty, value); }
        }

        public Brush Cover
        {
            get { return (Brush)GetValue(CoverProperty); }
            set { SetValue(CoverProperty, value); }
        }

        public double ApplyOpacity
        {
            get { return (double)GetValue(ApplyOpacityProperty); }
            set { SetValue(ApplyOpacityProperty, value); }
        }

        public double BackgroundOpacity
        {
            get { return (double)GetValue(BackgroundOpacityProperty); }
            set { SetValue(BackgroundOpacityProperty, value); }
        }

        public double BorderOpacity
        {
            get { return (double)GetValue(BorderOpacityProperty); }
            set { SetValue(BorderOpacityProperty, value); }
        }

        public double FadeDuration
        {
            get { return (double)GetValue(FadeDurationProperty); }
            set { SetValue(FadeDurationProperty, value); }
        }

        public Point LightPoint
        {
            get { return (Point)GetValue(LightPointProperty); }
            set { SetValue(LightPointProperty, value); }
        }
        static void ApplyOpacityChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FadeBorder)d).ApplyOpacityChanged((double)e.NewValue);
        }
        void ApplyOpacityChanged(double value)
        {
            // Does nothing until OnRender has created the clone; the first render then applies the
            // current value.
            ApplyFade.SetFade(value, FadeDuration);
        }
        static void BackgroundOpacityChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FadeBorder)d).BackgroundOpacityChanged((double)e.NewValue);
        }
        void BackgroundOpacityChanged(double value)
        {
            BackFade.SetFade(value, FadeDuration);
        }
        static void BorderOpacityChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FadeBorder)d).BorderOpacityChanged((double)e.NewValue);
        }
        void BorderOpacityChanged(double value)
        {
            BorderFade.SetFade(value, FadeDuration);
        }
        static void LightPointChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FadeBorder)d).LightPointChanged((Point)e.NewValue);
        }
        void LightPointChanged(Point value)
        {
            // The -0.1 threshold lets coordinates of exactly zero count as on while the (-1, -1)
            // default means off.
            if (value.X < -0.1 || value.Y < -0.1)
            {
                if (LightBrush == null) return;
                LightBrush = null;
                InvalidateVisual();
            }
            else
            {
                if (LightBrush == null)
                {
                    // Created once and reused: white at alpha 150 in the centre fading to
                    // transparent over a 40 by 30 ellipse in pixels. InvalidateVisual is only
                    // needed when the brush appears or disappears; later moves change Center on
                    // the brush already drawn.
                    LightBrush = new RadialGradientBrush(Color.FromArgb(150, 255, 255, 255),
                        Color.FromArgb(0, 255, 255, 255))
                    {
                        RadiusX = 40,
                        RadiusY = 30,
                        MappingMode = BrushMappingMode.Absolute
                    };
                    InvalidateVisual();
                }
                LightBrush.Center = value;
                LightBrush.GradientOrigin = value;
            }
        }
        protected override void OnRender(DrawingContext dc)
        {
            // Without a BorderBrush the thickness is ignored, so the fill covers the whole area
            // and no stroke is drawn.
            var thick = BorderBrush == null ? new Thickness(0) : BorderThickness;
            var round = new RoundRectangle(new Rect(RenderSize), thick, CornerRadius, Plain);
            // Layers go back to front: background, Apply, Cover (only while enabled), highlight,
            // then the border on top. Each render passes the current opacity to GetFade, which
            // starts a new animation toward it.
            dc.DrawGeometry(BackFade.GetFade(Background, BackgroundOpacity, FadeDuration),
                null, round.InnerGeometry);
            if (Apply != null)
                dc.DrawGeometry(ApplyFade.GetFade(Apply, ApplyOpacity, FadeDuration),
                null, round.InnerGeometry);
            if (Cover != null && IsEnabled)
                dc.DrawGeometry(Cover, null, round.InnerGeometry);
            if (LightBrush != null)
                dc.DrawGeometry(LightBrush, null, round.InnerGeometry);
            if (round.NoThickness == false) 
                dc.DrawGeometry(BorderFade.GetFade(BorderBrush, BorderOpacity, FadeDuration),
                    null, round.BorderGeometry);
        }
    }
    /// <summary>
    /// Holds the caller's brush and an animatable clone of it; shared brushes such as those in
    /// Brushes are frozen and can't be animated, and the clone keeps the fade off the brush other
    /// elements use.
    /// </summary>
    struct mFadeBrush
    {
        public Brush Original;
        public Brush Work;
        public Brush GetFade(Brush original, double opacity, double duration)
        {
            // Null and Transparent skip cloning and return the shared Transparent brush, leaving
            // any earlier Work untouched.
            if (original == null || original == Brushes.Transparent) return Brushes.Transparent;
            // Brush has no equality override, so this compares references: a new brush instance,
            // even an identical one, gets a fresh clone.
            if (Original != original)
            {
                Original = original;
                Work = Original.Clone();
            }
            SetFade(opacity, duration);
            return Work;
        }
        public void SetFade(double opacity, double duration)
        {
            if (Work == null) return;
            // A DoubleAnimation with only a To value runs from the current animated opacity, so an
            // interrupted fade continues smoothly toward the new target.
            Work.BeginAnimation(Brush.OpacityProperty,
                new DoubleAnimation(opacity, new Duration(TimeSpan.FromSeconds(duration))));
        }
    }
}
