using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    /// <summary>
    /// Stacks its children in one direction, Spacing apart. The children with a Star value share
    /// the space that the others leave, in proportion to it; when space is short, the children with
    /// a Shrink value give it up in proportion to that. NaN (the default) means neither.
    /// </summary>
    public class StarPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StarPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register("Spacing", typeof(double), typeof(StarPanel),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty StarProperty =
            DependencyProperty.RegisterAttached("Star", typeof(double), typeof(StarPanel),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static readonly DependencyProperty ShrinkProperty =
            DependencyProperty.RegisterAttached("Shrink", typeof(double), typeof(StarPanel),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        public static double GetStar(UIElement element) { return (double)element.GetValue(StarProperty); }
        public static void SetStar(UIElement element, double value) { element.SetValue(StarProperty, value); }
        public static double GetShrink(UIElement element) { return (double)element.GetValue(ShrinkProperty); }
        public static void SetShrink(UIElement element, double value) { element.SetValue(ShrinkProperty, value); }

        /// <summary>
        /// Raised after every arrange, when the children have their final sizes.
        /// </summary>
        public event Action AfterArrange;

        public void Add(UIElement element, double star = double.NaN, double shrink = double.NaN)
        {
            SetStar(element, star);
            SetShrink(element, shrink);
            Children.Add(element);
        }

        /// <summary>
        /// An empty gap of size along the stacking direction that also takes star of the leftover.
        /// </summary>
        public void AddSeparator(double size, double star)
        {
            var gap = Orientation == Orientation.Horizontal ? new FrameworkElement { Width = size } : new FrameworkElement { Height = size };
            Add(gap, star);
        }

        bool H { get { return Orientation == Orientation.Horizontal; } }
        double Main(Size s) { return H ? s.Width : s.Height; }
        double Cross(Size s) { return H ? s.Height : s.Width; }
        Size Make(double main, double cross) { return H ? new Size(main, cross) : new Size(cross, main); }

        static bool IsStar(UIElement element) { return GetStar(element) > 0; }

        /// <summary>
        /// Children without Star take their own length; the Star children share what is left.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var children = InternalChildren.Cast<UIElement>().ToList();
            int n = children.Count(t => t.Visibility != Visibility.Collapsed);
            double spacing = n > 1 ? Spacing * (n - 1) : 0;
            double main = 0, cross = 0;
            foreach (var child in children.Where(t => !IsStar(t)))
            {
                child.Measure(Make(double.PositiveInfinity, Cross(availableSize)));
                main += Main(child.DesiredSize);
                cross = Math.Max(cross, Cross(child.DesiredSize));
            }
            double stars = children.Where(IsStar).Sum(t => GetStar(t));
            double left = Math.Max(0, Main(availableSize) - main - spacing);
            foreach (var child in children.Where(IsStar))
            {
                child.Measure(Make(double.IsInfinity(left) ? left : left * GetStar(child) / stars, Cross(availableSize)));
                main += Main(child.DesiredSize);
                cross = Math.Max(cross, Cross(child.DesiredSize));
            }
            main += spacing;
            if (!double.IsInfinity(Main(availableSize))) main = Math.Min(main, Main(availableSize));
            return Make(Math.Max(main, 0), cross);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = InternalChildren.Cast<UIElement>().Where(t => t.Visibility != Visibility.Collapsed).ToList();
            var lengths = children.Select(t => IsStar(t) ? 0 : Main(t.DesiredSize)).ToArray();
            double left = Main(finalSize) - lengths.Sum() - (children.Count > 1 ? Spacing * (children.Count - 1) : 0);
            if (left > 0)
                Share(children, lengths, left, StarProperty);
            else if (left < 0)
                Share(children, lengths, left, ShrinkProperty);
            double pos = 0;
            for (int i = 0; i < children.Count; i++)
            {
                var r = H ? new Rect(pos, 0, lengths[i], finalSize.Height) : new Rect(0, pos, finalSize.Width, lengths[i]);
                children[i].Arrange(r);
                pos += lengths[i] + Spacing;
            }
            if (AfterArrange != null) AfterArrange();
            return finalSize;
        }

        /// <summary>
        /// Adds amount (negative to take away) to the lengths in proportion to each child's weight;
        /// no length goes below zero.
        /// </summary>
        static void Share(List<UIElement> children, double[] lengths, double amount, DependencyProperty weight)
        {
            double sum = children.Select(t => (double)t.GetValue(weight)).Where(t => t > 0).Sum();
            if (sum <= 0) return;
            for (int i = 0; i < children.Count; i++)
            {
                var w = (double)children[i].GetValue(weight);
                if (w > 0) lengths[i] = Math.Max(0, lengths[i] + amount * w / sum);
            }
        }
    }

    /// <summary>
    /// A control whose content is a StarPanel, so that it can take a style and a background.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class ControlStarPanel : ContentControl
    {
        public StarPanel Panel;

        public ControlStarPanel()
        {
            Panel = new StarPanel();
            Content = Panel;
            Focusable = false;
        }
    }
}
