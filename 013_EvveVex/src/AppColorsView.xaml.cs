/*
 * User control with a button that edits the application's base color through a color dialog,
 * writing the choice back to AppColors.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveVex {
  public partial class AppColorsView : UserControl {

    public static TransString TypeTitle = (TransString)"#Colors";
    public static ViewSaveInfo SaveInfo = new ViewSaveInfo<AppColorsView>(null,ToolBox.Info);
    public AppColorsView() {
      InitializeComponent();
    }


    private void button1_Click(object sender, RoutedEventArgs e) {
      System.Windows.Media.Color b = AppColors.BaseColor;
      // The dialog starts from the current color, and BaseColor is reassigned only when Show
      // returns true, so cancelling leaves it unchanged.
      if (Common.ColorDialog.Show(ref b)) {
        AppColors.BaseColor = b;
      }
    }
  }
}
