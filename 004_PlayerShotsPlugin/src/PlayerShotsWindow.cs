/*
 * Title window that loads a XAML with a canvas named BallsCanvas and places one Image per ball on
 * it. SetBalls moves to the control's dispatcher, removes the previous balls and adds the new
 * ones. Each image is registered as Ball_0, Ball_1 and so on, so that the next clear can find it
 * by name. The preview only begins and stops the appearance storyboard on mainCanvas. The
 * per-frame overrides do nothing, so the frames the plug-in renders change only when SetBalls is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TablesManagerNS;
using TitlePluginsInterfaces;

namespace PlayerShotsPlugin {
    public class PlayerShotsWindow : TitleWindowBase<TitleWindowStoryboardTypes>
    {
        #region Constructors

        public PlayerShotsWindow()
        {

        }

        #endregion

        /// <summary>
        /// Storyboard names looked up in the XAML, each paired with its storyboard type in the
        /// descriptors below.
        /// </summary>
        private static readonly string s_appearanceStoryboard = "AppearanceStoryboard";
        private static readonly string s_disappearanceStoryboard = "DisappearanceStoryboard";
        private static readonly string s_idleStoryboard = "IdleStoryboard";

        /// <summary>
        /// Ball images are named from this template in the canvas's name scope; ClearBallsCanvas
        /// relies on the numbering starting at 0 without gaps.
        /// </summary>
        private static readonly string s_ballsCanvas = "BallsCanvas";
        private static readonly string s_ballNameTemplate = "Ball_{0}";

        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _appearanceSB = new StoryboardDesc<TitleWindowStoryboardTypes>(
            s_appearanceStoryboard, TitleWindowStoryboardTypes.AppearanceSb, true);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _disappearanceSB = new StoryboardDesc<TitleWindowStoryboardTypes>(
            s_disappearanceStoryboard, TitleWindowStoryboardTypes.DisappearanceSb, true);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _idleSB = new StoryboardDesc<TitleWindowStoryboardTypes>(
            s_idleStoryboard, TitleWindowStoryboardTypes.IdleSb, true);

        private Canvas _ballsCanvas;

        /// <summary>
        /// Throws on null. Called off the control's thread, it reposts itself and returns before
        /// anything changes; on that thread it replaces the old balls with one Image per BallDesc,
        /// in list order.
        /// </summary>
        public void SetBalls(List<BallDesc> balls)
        {
            if (balls == null)
                throw new ArgumentNullException("balls");

            if (!_titleWndCtrl.Dispatcher.CheckAccess())
            {
                _titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetBalls(balls);
                }));
            }
            else
            {
                ClearBallsCanvas();

                for (var i = 0; i < balls.Count; ++i)
                {
                    var ballImage = new Image();
                    Canvas.SetLeft(ballImage, balls[i].Left);
                    Canvas.SetTop(ballImage, balls[i].Top);
                    SetImageFromFile(ballImage, balls[i].ImageFileName);
                    _ballsCanvas.Children.Add(ballImage);

                    var name = string.Format(s_ballNameTemplate, i);
                    // RegisterName throws for a name already registered, so a name kept from an
                    // earlier call is released first.
                    if (_ballsCanvas.FindName(name) != null)
                        _ballsCanvas.UnregisterName(name);
                    _ballsCanvas.RegisterName(name, ballImage);
                }
            }
        }

        public void StartPreviewAnimation()
        {
            // Begun as controllable so that StopPreviewAnimation can halt it on the same canvas.
            _appearanceSB.Sb?.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void StopPreviewAnimation()
        {
            _appearanceSB.Sb?.Stop(mainCanvas);
        }

        /// <summary>
        /// Walks Ball_0, Ball_1 and so on, removing each image, and stops at the first name not
        /// found. Names stay registered, and SetBalls replaces them index by index.
        /// </summary>
        private void ClearBallsCanvas()
        {
            if (_ballsCanvas == null)
                return;

            var i = 0;
            var findName = string.Format(s_ballNameTemplate, i++);
            Image ball;
            while ((ball = _ballsCanvas.FindName(findName) as Image) != null)
            {
                _ballsCanvas.Children.Remove(ball);
                findName = string.Format(s_ballNameTemplate, i++);
            }
        }

        #region TitleWindowBase abstract members

        /// <summary>
        /// Loading fails with an exception when the XAML has no Canvas named BallsCanvas.
        /// </summary>
        protected override void LoadCtrlsInternal(UserControl ctrl, List<StoryboardDesc<TitleWindowStoryboardTypes>> storyboards)
        {
            _ballsCanvas = ctrl.FindName(s_ballsCanvas) as Canvas;
            if (_ballsCanvas == null)
                throw new InvalidOperationException($"There is no <Canvas x:Name='{s_ballsCanvas}' /> element.");
        }

        protected override void ResetCtrlsInternal()
        {
            _ballsCanvas = null;
        }

        /// <summary>
        /// Reports whether a Canvas named BallsCanvas exists.
        /// </summary>
        protected override void CheckXamlInternal(UserControl ctrl, List<AbsentElementDesc> absentElements)
        {
            absentElements.Add(new AbsentElementDesc($"<Canvas x:Name='{s_ballsCanvas}' />",
                    ctrl.FindName(s_ballsCanvas) is Canvas, true));
        }

        /// <summary>
        /// Frame updates need nothing here; ball positions change only through SetBalls.
        /// </summary>
        protected override void SetAnimationFramesInternal(StoryboardState<TitleWindowStoryboardTypes>[] sbStates)
        {
        }

        protected override void SetAnimationFrameInternal(int index, StoryboardState<TitleWindowStoryboardTypes> sbState)
        {
        }

        protected override void OnSbTypeChangedInternal(int index)
        {
        }

        #endregion
    }
}
