/*
 * Draws a Border itself: background, an optional overlay brush, a mouse-following light, a cover
 * brush, and either a flat band or raised/sunken gradient edges, each faded by per-state factors
 * from Opacities. Every look-affecting property is registered with AffectsRender, so setting it
 * reruns OnRender; this includes LightPoint on each mouse move. OnRender builds rounded geometry
 * from RenderSize, BorderThickness and CornerRadius and trims it with Exclude. It then draws the
 * layers in a fixed order, clips the Child to the inner area, and finally greys the element while
 * it is disabled.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvveVex
{
    public class CheckBorder : Border
    {
        /// <summary>
        /// Flat, the default, draws BorderBrush as a plain band. Raised draws the raised pair from
        /// Edges, and every other value draws the sunken pair.
        /// </summary>
        public static readonly DependencyProperty EdgeProperty =
            DependencyProperty.Register(
                "Edge", typeof(EdgeMode), typeof(CheckBorder),
                new FrameworkPropertyMetadata(EdgeMode.Flat, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public EdgeMode Edge
        {
            get { return (EdgeMode)GetValue(EdgeProperty); }
            set { SetValue(EdgeProperty, value); }
        }

        /// <summary>
        /// When this is null, the border is drawn flat even if Edge is not Flat.
        /// </summary>
        public static readonly DependencyProperty EdgesProperty =
            DependencyProperty.Register(
                "Edges", typeof(EdgeBrushes), typeof(CheckBorder),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public EdgeBrushes Edges
        {
            get { return (EdgeBrushes)GetValue(EdgesProperty); }
            set { SetValue(EdgesProperty, value); }
        }

        /// <summary>
        /// Passed with the outer rectangle and border widths to PolyBorder.FromExclude; the
        /// resulting geometry is intersected with the rounded shape to cut away parts of the frame
        /// and background.
        /// </summary>
        public static readonly DependencyProperty ExcludeProperty =
            DependencyProperty.Register(
                "Exclude", typeof(Thickness), typeof(CheckBorder),
                new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public Thickness Exclude
        {
            get { return (Thickness)GetValue(ExcludeProperty); }
            set { SetValue(ExcludeProperty, value); }
        }

        /// <summary>
        /// Shares ToggleButton's IsChecked property with a default of false; a true value counts as
        /// pressed in OnRender while the element is enabled.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            ToggleButton.IsCheckedProperty.AddOwner(
                typeof(CheckBorder), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Treated the same as IsChecked being true.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register(
                "IsPressed", typeof(bool), typeof(CheckBorder),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Opacity factors by index: 0 edge normally, 1 background, 2 ApplyBrush, 3 edge while
        /// pressed or lit, 4 background while pressed, 5 ApplyBrush while pressed. A missing entry
        /// falls back to 1, except index 2, which falls back to 0.
        /// </summary>
        public static readonly DependencyProperty OpacitiesProperty =
            DependencyProperty.Register(
                "Opacities", typeof(DoubleCollection), typeof(CheckBorder),
                new FrameworkPropertyMetadata(new DoubleCollection(), FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public DoubleCollection Opacities
        {
            get { return (DoubleCollection)GetValue(OpacitiesProperty); }
            set { SetValue(OpacitiesProperty, value); }
        }

        /// <summary>
        /// The mouse handlers update LightPoint only while this is true.
        /// </summary>
        public static readonly DependencyProperty MouseLightProperty =
            DependencyProperty.Register(
                "MouseLight", typeof(bool), typeof(CheckBorder),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public bool MouseLight
        {
            get { return (bool)GetValue(MouseLightProperty); }
            set { SetValue(MouseLightProperty, value); }
        }

        /// <summary>
        /// Position in this element's coordinates, set to (-1,-1) after the mouse leaves.
        /// </summary>
        public static readonly DependencyProperty LightPointProperty =
            DependencyProperty.Register(
                "LightPoint", typeof(Point), typeof(CheckBorder),
                new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Common")]
        public Point LightPoint
        {
            get { return (Point)GetValue(LightPointProperty); }
            set { SetValue(LightPointProperty, value); }
        }

        /// <summary>
        /// Painted over the background. With the default empty Opacities its normal factor is 0, so
        /// it only shows while pressed unless index 2 is given.
        /// </summary>
        public static readonly DependencyProperty ApplyBrushProperty =
            DependencyProperty.Register(
                "ApplyBrush", typeof(Brush), typeof(CheckBorder),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Brushes")]
        public Brush ApplyBrush
        {
            get { return (Brush)GetValue(ApplyBrushProperty); }
            set { SetValue(ApplyBrushProperty, value); }
        }

        /// <summary>
        /// Drawn over all fills at full opacity, ignoring Opacities and the pressed state; only the
        /// edge is painted above it.
        /// </summary>
        public static readonly DependencyProperty CoverProperty =
            DependencyProperty.Register(
                "Cover", typeof(Brush), typeof(CheckBorder),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        [System.ComponentModel.Category("Brushes")]
        public Brush Cover
        {
            get { return (Brush)GetValue(CoverProperty); }
            set { SetValue(CoverProperty, value); }
        }

        public CheckBorder()
        {
            MouseMove += new MouseEventHandler(CheckBorder_MouseMove);
            MouseLeave += new MouseEventHandler(CheckBorder_MouseLeave);
        }

        void CheckBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            // Changing LightPoint forces a render in which IsMouseOver is already false, so the
            // light is removed rather than left at its last spot.
            if (MouseLight)
                LightPoint = new Point(-1, -1);
        }

        void CheckBorder_MouseMove(object sender, MouseEventArgs e)
        {
            // Because LightPoint affects render, each new position triggers OnRender.
            if (MouseLight)
                LightPoint = e.GetPosition(this);
        }

        static CheckBorder()
        {
            // Adds AffectsRender to IsEnabled for this type, so enabling or disabling reruns
            // OnRender, which switches the edge brushes and calls SetGrey.
            UIElement.IsEnabledProperty.OverrideMetadata(
              typeof(CheckBorder),
              new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        /// <summary>
        /// Layers go down in the order background, ApplyBrush, mouse light, Cover, edge, so each
        /// later layer paints over the earlier ones.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            //超細罫線時の座標のずれを抑止（0.1未満は０）
            double Limit = 0.1;
            // Frame becomes true if any side is at least 0.1 wide. For example, BorderThickness
            // 0.05,1,0.05,1 zeroes left and right but still draws a frame from the top and bottom.
            bool Frame = false;
            Thickness Border = BorderThickness;
            if (Border.Left < Limit) Border.Left = 0; else Frame = true;
            if (Border.Top < Limit) Border.Top = 0; else Frame = true;
            if (Border.Right < Limit) Border.Right = 0; else Frame = true;
            if (Border.Bottom < Limit) Border.Bottom = 0; else Frame = true;


            RoundRectangle Rnd = new RoundRectangle(new Rect(RenderSize), Border, CornerRadius);
            PolyBorder Poly = null;
            Geometry BackAndBorder, BackOnly, BorderOnly;
            if (Frame)
            {//罫線を描く場合
                // Both the border band and the filled area are intersected with the Exclude shape,
                // and BackOnly is that area minus the band. Freezing the combined geometries lets
                // them be drawn without change tracking.
                Poly = PolyBorder.FromExclude(Rnd.Outer, Border, Exclude);
                BorderOnly = Geometry.Combine(Rnd.BorderGeometry, Poly.BorderGeometry, GeometryCombineMode.Intersect, null);
                BorderOnly.Freeze();
                BackAndBorder = Geometry.Combine(Rnd.OuterGeometry, Poly.OuterGeometry, GeometryCombineMode.Intersect, null);
                BackAndBorder.Freeze();
                BackOnly = Geometry.Combine(BackAndBorder, BorderOnly, GeometryCombineMode.Exclude, null);
                BackOnly.Freeze();
            }
            else
            {//罫線を描かない場合
                // With no frame, the whole rounded outer area is background and there is no band
                // to draw.
                BackAndBorder = Rnd.OuterGeometry;
                BackOnly = BackAndBorder;
                BorderOnly = Geometry.Empty;
            }


            //オーバーレイブラシを描画するか
            bool DrawLight = MouseLight && IsMouseOver && IsEnabled;
            // A disabled element never looks pressed or lit.
            bool Pressed = (IsChecked.IsTrue() || IsPressed) && IsEnabled;

            //色等を描画（バックに色が設定されていれば）
            bool Single = Edge == EdgeMode.Flat || Edges == null;//フラット？
            bool Raized = Edge == EdgeMode.Raised;
            // In flat mode, fills stop at the inner edge of the band so the separately drawn
            // BorderBrush does not sit on top of them. With gradient edges, fills run under the
            // edges.
            Geometry Outer = Single ? BackOnly : BackAndBorder;

            // The second argument is used when Opacities is shorter. For example, Opacities of
            // just 0.5 gives Op_Normal 0.5 while the rest take their defaults, with Op_Apply at 0.
            double Op_Normal = Op(0, 1), Op_WBack = Op(1, 1), Op_Apply = Op(2, 0),
                Op_Edge = Op(3, 1), Op_WPressed = Op(4, 1), Op_Next = Op(5, 1);

            if (Background != null)
                dc.DrawGeometry(OpBrush(Background, Pressed ? Op_WPressed : Op_WBack), null, Outer);
            if (ApplyBrush != null)
                dc.DrawGeometry(OpBrush(ApplyBrush, Pressed ? Op_Next : Op_Apply), null, Outer);

            if (DrawLight)
            {
                // The light brush is made lazily and dropped whenever the light is off, so each
                // new hover starts with a fresh one. It is drawn only on BackOnly, never over the
                // border band.
                if (MBrush == null)
                    MBrush = new MouseLightBrush();
                dc.DrawGeometry(MBrush.Move(LightPoint), null, BackOnly);
            }
            else
                MBrush = null;
            if (Cover != null)
                dc.DrawGeometry(Cover, null, Outer);

            //エッジを描画（ＢＯＲＤＥＲが設定されていれば）
            if (Frame)
            {
                // The edge uses index 3 while pressed or lit, and index 0 otherwise.
                double Op_UseEdge = (Pressed || DrawLight) ? Op_Edge : Op_Normal;
                if (Single)
                {
                    if (BorderBrush != null)
                        dc.DrawGeometry(OpBrush(BorderBrush, Op_UseEdge), null, BorderOnly);
                }
                else
                {
                    // Disabled elements draw with the shared FlatEdgeBrushes. Raised passes the
                    // raised vertical and horizontal brushes first and the sunken ones second, and
                    // other modes swap the two pairs; Rnd.OuterGeometry and the chosen edge
                    // opacity go along with them.
                    EdgeBrushes Ebs = IsEnabled ? Edges : Brushes.FlatEdgeBrushes;
                    DrawingGroup Gp = Poly.MakeEdges(
                       Raized ? Ebs.VerticalRaized : Ebs.VerticalSunken,
                       Raized ? Ebs.HorizontalRaised : Ebs.HorizontalSunken,
                       Raized ? Ebs.VerticalSunken : Ebs.VerticalRaized,
                       Raized ? Ebs.HorizontalSunken : Ebs.HorizontalRaised,
                       Rnd.OuterGeometry, Op_UseEdge);
                    dc.DrawDrawing(Gp);
                }
            }
            //子パネルの表示位置を調整
            if (Child != null)
            {
                // The inner geometry is cloned before its Transform is set, so the geometry held
                // by Rnd stays unchanged. The translation moves it from this element's coordinates
                // into the child's, so Child.Clip cuts the child to the rounded inner area.
                Geometry Inner = Rnd.InnerGeometry.Clone();
                Point Pos = this.TranslatePoint(new Point(0, 0), Child);
                Inner.Transform = new TranslateTransform(Pos.X, Pos.Y);
                Child.Clip = Inner;
            }
            // Runs on every render, but SetGrey returns at once when the state has not changed.
            SetGrey(!IsEnabled);
        }

        /// <summary>
        /// Below 0.1 this returns transparent, and above 0.9 it returns the brush itself. In
        /// between, a frozen clone gets its opacity scaled; for example, a brush at 0.8 with op 0.5
        /// becomes 0.4. The source brush is not changed.
        /// </summary>
        private Brush OpBrush(Brush br, double op)
        {
            if (op < 0.1) return System.Windows.Media.Brushes.Transparent;
            else if (op > 0.9) return br;
            else
            {
                Brush Cln = br.Clone();
                Cln.Opacity = Cln.Opacity * op;
                Cln.Freeze();
                return Cln;
            }
        }
        /// <summary>
        /// Reads Opacities[index], or def when the collection is shorter, and passes it through
        /// NumericExtensions.Limit with bounds 0 and 1.
        /// </summary>
        private double Op(int index, double def)
        {
            return NumericExtensions.Limit
                (index < Opacities.Count ? Opacities[index] : def, 0, 1);
        }

        /// <summary>
        /// Current grey state, so SetGrey applies or undoes the effect only on a change.
        /// </summary>
        private bool Grey;
        /// <summary>
        /// Opacity as it was before greying, restored on re-enable.
        /// </summary>
        private double SaveOp;
        private MouseLightBrush MBrush;

        /// <summary>
        /// Greying sets the shared GrayScaleEffect and scales Opacity to 40%, for example from 1 to
        /// 0.4. Re-enabling restores the saved value rather than dividing.
        /// </summary>
        private void SetGrey(bool grey)
        {//disabled時に簡単に灰色表示
            if (Grey == grey) return;
            Grey = grey;
            if (Grey)
            {
                Effect = GrayScaleEffect.Instance;
                SaveOp = Opacity;
                Opacity = Opacity * 0.4;
            }
            else
            {
                Effect = null;
                Opacity = SaveOp;
            }
        }


    }
}
