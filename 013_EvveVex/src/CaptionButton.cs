/*
 * A Button that takes the application resource style AppW_LightedFlatStyle and shows its caption
 * text in the Webdings font, dark grey and vertically centred.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

namespace EvveVex
{
    [DesignTimeVisible(false)]
    public class CaptionButton : Button
    {
        public CaptionButton(string text)
        {
            Style = (Style)Application.Current.FindResource("AppW_LightedFlatStyle");
            FontFamily = new FontFamily("Webdings");
            Content = text;
            Foreground = Brushes.Make(Color.FromArgb(255, 50, 50, 50));
            VerticalAlignment = VerticalAlignment.Center;
        }
    }
}
