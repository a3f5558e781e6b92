using System.Windows;
using System.Windows.Controls;
using EvveVex;

namespace SLCommonWork
{
    /// <summary>
    /// A capture preview: the picture at its aspect ratio, the sound meter beside it, and a mark
    /// over the picture when the input has no signal or no data.
    /// </summary>
    public partial class PreviewWithSoundIndicator : UserControl
    {
        public static TransString MNoSignal = "#No signal";
        public static TransString MNoData = "#No data";

        public PreviewWithSoundIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Width over height of the shown picture.
        /// </summary>
        public double ImageRatio
        {
            get => ImageBox.Width / ImageBox.Height;
            set => ImageBox.Width = ImageBox.Height * value;
        }

        public void ShowState(bool noSignal, bool noData)
        {
            StateText.Text = noSignal ? MNoSignal.Translation : noData ? MNoData.Translation : "";
            StateText.Visibility = noSignal || noData ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
