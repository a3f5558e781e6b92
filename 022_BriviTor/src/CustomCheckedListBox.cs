using System;
using System.Drawing;
using System.Windows.Forms;

namespace BriviTor
{
    /// <summary>
    /// The column chooser: a checked list that Stretch sizes to show all its items.
    /// </summary>
    public class CustomCheckedListBox : CheckedListBox
    {
        public void Stretch()
        {
            int w = 0;
            foreach (object o in Items)
                w = Math.Max(w, TextRenderer.MeasureText(GetItemText(o), Font).Width);
            int border = Height - ClientSize.Height;
            Width = w + ItemHeight + 8 + border;
            Height = ItemHeight * Math.Max(Items.Count, 1) + border + 4;
        }
    }
}
