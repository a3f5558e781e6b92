/*
 * A CheckBorder whose child is created as a StarPanel and kept in the public Panel field for
 * direct access.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    [DesignTimeVisible(false)]
    public class BorderStarPanel : CheckBorder
    {
        public StarPanel Panel;
        public BorderStarPanel()
        {
            Panel = new StarPanel();
            Child = Panel;
        }
    }

}
