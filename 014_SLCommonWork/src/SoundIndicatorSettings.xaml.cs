/*
 * Settings panel for SoundIndicator.Parameters. Edits live in Shown, six ints mirrored into six
 * text boxes, while _Parameters holds the last applied set. A box commits its value when it loses
 * focus; the value is clamped and neighbouring values are adjusted to keep their order. Apply
 * copies Shown into Parameters and raises Changed, Cancel reloads the applied set and raises
 * Cancelled, and Default only loads the defaults into Shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using EvveVex;
using static Common.ExceptionEx;
using static System.Convert;
using static System.Math;
using static EvveVex.NumericExtensions;

namespace SLCommonWork
{
    public partial class SoundIndicatorSettings : UserControl
    {
        public event Action Changed;
        public event Action Cancelled;
        SoundIndicator.Parameters _Parameters;
        public SoundIndicator.Parameters Parameters
        {
            get => _Parameters;
            set
            {
                // Verify runs before anything is stored. ShowParameters then replaces Shown,
                // discarding unapplied edits.
                value.Verify();
                _Parameters = value;
                ShowParameters(value);
            }
        }
        /// <summary>
        /// Order: Red, Yellow, Green, Blue, LowBound, ZeroTick. Each ShowParameters allocates a new
        /// array.
        /// </summary>
        int[] Shown;
        /// <summary>
        /// True while Update writes the boxes, so textChanged ignores those programmatic edits. It
        /// is set before InitializeComponent so that text changes during construction are ignored
        /// as well.
        /// </summary>
        bool Set;

        public SoundIndicatorSettings()
        {
            Set = true;
            InitializeComponent();
            _Parameters = SoundIndicator.Parameters.Default;
            ShowParameters(SoundIndicator.Parameters.Default);
        }
        void ShowParameters(SoundIndicator.Parameters parameters)
        {
            Shown = new int[] { parameters.Red, parameters.Yellow, parameters.Green, parameters.Blue, parameters.LowBound, parameters.ZeroTick };
            Update();
        }
        bool ShownEqual(SoundIndicator.Parameters parameters)
        {
            return
                Shown[0] == parameters.Red &&
                Shown[1] == parameters.Yellow &&
                Shown[2] == parameters.Green &&
                Shown[3] == parameters.Blue &&
                Shown[4] == parameters.LowBound &&
                Shown[5] == parameters.ZeroTick;
        }
        void Update()
        {
            Set = true;
            textColorRed.Text = Shown[0].ToString();
            textColorYellow.Text = Shown[1].ToString();
            textColorGreen.Text = Shown[2].ToString();
            textColorBlue.Text = Shown[3].ToString();
            textLowBound.Text = Shown[4].ToString();
            textZeroLabel.Text = Shown[5].ToString();
            Set = false;
            // Default is enabled when Shown differs from the defaults; Apply and Cancel are
            // enabled when it differs from the applied _Parameters.
            buttonDefault.IsEnabled = !ShownEqual(SoundIndicator.Parameters.Default);
            buttonApply.IsEnabled = !ShownEqual(_Parameters);
            buttonCancel.IsEnabled = buttonApply.IsEnabled;
        }
        void textChanged(object sender, TextChangedEventArgs args)
        {
            if (Set) return;
            // Typing enables Apply and Cancel at once, before the value is committed on LostFocus.
            buttonApply.IsEnabled = true;
            buttonCancel.IsEnabled = true;
        }
        void TextLostFocus(int index, string text)
        {
            // Unparsable text falls back to the current value, and the result goes through
            // Limit(0, 96). For colours, earlier entries are capped at v and later ones raised to
            // it, keeping Red ≤ Yellow ≤ Green ≤ Blue. For example, {10,20,30,40} with Green set
            // to 15 becomes {10,15,15,40}. ZeroTick is kept at or below LowBound.
            int v = text.ToIInt(Shown[index]).Limit(0, 96);
            Shown[index]= v;
            if (index == 5) Shown[4] = Shown[4].Maxv(v);
            else if (index == 4) Shown[5] = Shown[5].Minv(v);
            else
            {
                for (int i = 0; i < index; i++) Shown[i] = Shown[i].Minv(v);
                for (int i = index+1; i < 4; i++) Shown[i] = Shown[i].Maxv(v);
            }
            Update();
        }
        private void textColorRed_LostFocus(object sender, RoutedEventArgs e)
        {

            TextLostFocus(0, textColorRed.Text);
        }
        private void textColorYellow_LostFocus(object sender, RoutedEventArgs e)
        {
            TextLostFocus(1, textColorYellow.Text);
        }
        private void textColorGreen_LostFocus(object sender, RoutedEventArgs e)
        {
            TextLostFocus(2, textColorGreen.Text);
        }
        private void textColorBlue_LostFocus(object sender, RoutedEventArgs e)
        {
            TextLostFocus(3, textColorBlue.Text);
        }
        private void textLowBound_LostFocus(object sender, RoutedEventArgs e)
        {
            TextLostFocus(4, textLowBound.Text);
        }
        private void textZeroLabel_LostFocus(object sender, RoutedEventArgs e)
        {
            TextLostFocus(5, textZeroLabel.Text);
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            // Assigning through Parameters verifies and re-shows the values, which disables Apply
            // and Cancel again before Changed fires.
            Parameters = new SoundIndicator.Parameters
            {
                Red = Shown[0],
                Yellow = Shown[1],
                Green = Shown[2],
                Blue = Shown[3],
                LowBound = Shown[4],
                ZeroTick = Shown[5]
            };
            Changed?.Invoke();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            ShowParameters(_Parameters);
            Cancelled?.Invoke();
        }

        /// <summary>
        /// Does not apply anything: _Parameters is unchanged, so Apply becomes enabled whenever the
        /// defaults differ from it.
        /// </summary>
        private void buttonDefault_Click(object sender, RoutedEventArgs e)
        {
            ShowParameters(SoundIndicator.Parameters.Default);
        }
    }
}
