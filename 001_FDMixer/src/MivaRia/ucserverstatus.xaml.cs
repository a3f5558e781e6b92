/*
 * Shows one status icon, chosen from a fixed set of canvases defined in the XAML, with an optional
 * text label beside it. Setting Figure collapses every canvas in Figures, then shows the one that
 * GetFigureByType maps to the new value, or hides the whole control for None. Color reads and
 * writes the brush of the first child of the current canvas, so it must be set after Figure to
 * affect the icon on screen. Scale sizes the icon through canv_scale, and the clock canvas gets a
 * stepping rotation each time it becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MivaRia
{
    /// <summary>
    /// ucServerStatus.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ucServerStatus : ucStatus
    {
        public enum FigureType
        {
            None,
            ErrorUnknown,
            PlayLocked,
            ErrNoMachine,
            NoOnAir,
            NoWDT,
            NoSchedule,
            Question,
            Wait,
            Clock,
            Mirroring,
            Play,
            Repeat
        }

        FigureType _Figure = FigureType.None;
        /// <summary>
        /// Holds twelve figure canvases, one for each FigureType other than None, so the Figure
        /// setter can collapse all of them before showing the new one.
        /// </summary>
        List<Canvas> Figures = new List<Canvas>();

        public ucServerStatus()
        {
            InitializeComponent();
            this.Figures.AddRange(new Canvas[] {
                this.line_Error,
                this.line_ErrorUnknown,
                this.tri_Playing,
                this.line_Wait,
                this.tri_NoOnAir,
                this.tri_NoWDT,
                this.tri_NoSchedule,
                this.p_Mirroring,
                this.tbl_Question,
                this.p_Clock,
                this.tri_PlayingLocked,
                this.p_Repeat });
            // Assigns through the property so the 0.8 factor actually reaches canv_scale; the
            // _Scale field initializer alone never touches the transform.
            this.Scale = 0.8;
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
        }

        /// <summary>
        /// Maps each FigureType except None to its canvas; None, or any value outside the enum,
        /// falls through and returns null.
        /// </summary>
        private Canvas GetFigureByType(FigureType FigType)
        {
            Canvas andReturn = null;
            switch (FigType)
            {
                case FigureType.ErrorUnknown:
                    return this.line_ErrorUnknown;

                case FigureType.ErrNoMachine:
                    return this.line_Error;

                case FigureType.NoWDT:
                    return this.tri_NoWDT;

                case FigureType.NoSchedule:
                    return this.tri_NoSchedule;

                case FigureType.NoOnAir:
                    return this.tri_NoOnAir;

                case FigureType.Wait:
                    return this.line_Wait;

                case FigureType.Mirroring:
                    return this.p_Mirroring;

                case FigureType.Play:
                    return this.tri_Playing;

                case FigureType.Question:
                    return this.tbl_Question;

                case FigureType.Clock:
                    return this.p_Clock;

                case FigureType.PlayLocked:
                    return this.tri_PlayingLocked;

                case FigureType.Repeat:
                    return this.p_Repeat;
            }
            return andReturn;
        }

        [System.ComponentModel.Category("Common")]
        public override System.Windows.Media.Brush Color
        {
            // Returns the Fill of a Shape or the Foreground of a TextBlock found as the canvas's
            // first child; with Figure set to None, or with any other child type, the result is
            // null.
            get
            {
                Canvas Figure = this.GetFigureByType(this.Figure);
                if (Figure != null)
                {
                    UIElement Element = Figure.Children[0];
                    if (Element is Shape)
                        return (Element as Shape).Fill;
                    if (Element is TextBlock)
                        return (Element as TextBlock).Foreground;
                }
                return null;
            }

            set
            {
                // Only the current figure's canvas is recolored, and each canvas keeps its own
                // brush, so after Figure changes the new icon shows whatever brush it last had.
                if (this.Figure != FigureType.None)
                {
                    UIElement Element = this.GetFigureByType(this.Figure).Children[0];
                    if (Element is Shape)
                        (Element as Shape).Fill = value;
                    if (Element is TextBlock)
                        (Element as TextBlock).Foreground = value;
                }
            }
        }

        [System.ComponentModel.Category("Common")]
        public FigureType Figure
        {
            get
            {
                return _Figure;
            }

            set
            {
                // Assigning the current value again does nothing, so the canvases' visibility is
                // not reapplied.
                if (_Figure != value)
                {
                    foreach (Canvas c in this.Figures)
                        c.Visibility = Visibility.Collapsed;

                    // None hides the control itself, not just the icon; any later non-None value
                    // makes the control visible again.
                    if (value == FigureType.None)
                    {
                        this.Visibility = System.Windows.Visibility.Collapsed;
                        _Figure = value;
                        return;
                    }
                    else
                        this.Visibility = System.Windows.Visibility.Visible;

                    Canvas fig = GetFigureByType(value);
                    if (fig != null)
                    {
                        fig.Visibility = Visibility.Visible;
                    }
                    _Figure = value;
                }
            }
        }

        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.DefaultValue("This is a text")]
        public override string Text
        {
            get
            {
                return this.tbl.Text;
            }

            set
            {
                this.tbl.Text = value;

                // Only the exact empty string collapses the text column to zero width, leaving the
                // icon alone; any other value, null included, sizes the column to its content.
                if (value == "")
                    this.MainGrid.ColumnDefinitions[1].Width = new GridLength(0);
                else
                    this.MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
            }
        }
        public Double _Scale = 0.8;
        [System.ComponentModel.Category("Common")]
        public Double Scale
        {
            get
            {
                return _Scale;
            }
            set
            {
                // Applies one factor to both axes, so the icon keeps its aspect ratio; for
                // example, 0.5 draws it at half width and half height.
                this.canv_scale.ScaleX = value;
                this.canv_scale.ScaleY = value;
                _Scale = value;
            }
        }

        /// <summary>
        /// Builds a render transform that rotates an element around the point (10,10) in 45-degree
        /// jumps and shrinks it to 95 percent, with the animation starting as soon as the object is
        /// constructed.
        /// </summary>
        public class clTwistTransform
        {
            public Transform TwTransform = null;
            DoubleAnimationUsingKeyFrames translationAnimation = new DoubleAnimationUsingKeyFrames();
            TransformGroup tg = new TransformGroup();
            RotateTransform rt = new RotateTransform(0, 10, 10); //회전
            ScaleTransform st = new ScaleTransform(0.95, 0.95); //사이즈유지용

            public clTwistTransform()
            {
                this.TwTransform = TwistTransform(new Duration(TimeSpan.FromSeconds(5)));
            }

            private Transform TwistTransform(Duration duration)
            {
                //회전 (45도 단위의 이산적인 회전이동)
                //회전의 중심은 (10,10) (rt.Angle : Degree)
                tg.Children.Add(rt);
                // Group order matters here: the rotation is applied first, then the uniform 0.95
                // scale.
                tg.Children.Add(st);

                //회전 애니메이션
                DoubleAnimationUsingKeyFrames TranslationAnimation = new DoubleAnimationUsingKeyFrames();
                // Eight keyframes sit at 0 to 7 seconds and the cycle lasts 8 seconds, so the last
                // angle, 315, holds for a full second before the cycle repeats at 0. At 3.5
                // seconds the angle is 135, taken from the key at 3 seconds (45 × 3).
                TranslationAnimation.Duration = TimeSpan.FromSeconds(8);          // 동작 시간
                for (int i = 0; i < 8; i++)
                {
                    //회전각도 : 0,45,90,...315 즉 360도
                    //시간    : 0,1 ,2 , ...7초 (Unit : Second)
                    TranslationAnimation.KeyFrames.Add(
                        new DiscreteDoubleKeyFrame(45 * i, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i)))
                    );
                }
                TranslationAnimation.RepeatBehavior = RepeatBehavior.Forever; //반복실행 여부

                // The animation runs on rt, which the returned group contains, so any element that
                // uses the group rotates.
                rt.BeginAnimation(RotateTransform.AngleProperty, TranslationAnimation);

                return tg;
            }
        }

        /// <summary>
        /// Checks the Visibility property rather than the event's new value, and any state other
        /// than Visible drops the transform. Each time the element shows, a new transform is
        /// created, so the rotation restarts from 0 degrees.
        /// </summary>
        private void p_Clock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;

            if (elem.Visibility != Visibility.Visible)
            {
                elem.RenderTransform = null;
                return;
            }

            clTwistTransform TwistTransform = new clTwistTransform();
            elem.RenderTransform = TwistTransform.TwTransform;
        }
    }
}
