using System.Windows;
using System.Windows.Controls;

namespace MivaRia
{
	/// <summary>
	/// Interaction logic for ToolBox.xaml
	/// </summary>
	public partial class ToolBox : UserControl
	{
        private Window Win = new Window();
        private Grid MainGrid = new Grid();
        private Window w_Main;

        public ToolBox()
        {
            this.InitializeComponent();
            // The inner window shows MainGrid, and Caption reads and writes that window's title.
            Win.Content = MainGrid;
        }

        /// <summary>
        /// "Tittle" of the window
        /// Set only before you show();
        /// </summary>
        [System.ComponentModel.Category("Common")]
        public string Caption
        {
            get { return Win.Title; }
            set { Win.Title = value; }
        }

        public void Show()
        {

        }
    }
}
