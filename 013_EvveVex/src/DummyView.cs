/*
 * A placeholder TextBlock with a 4-unit margin that shows the XML form of the ViewSaveInfo that
 * AppViews returns for it.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace EvveVex
{
    /// <summary>
    /// ビューの空エントリ
    /// コントロールIDを取得する場所なので、コントロールを含むビューには必須
    /// </summary>
    [DesignTimeVisible(false)]
    public class DummyView : TextBlock
    {
        public DummyView()
        {
            Margin = new System.Windows.Thickness(4);
            ViewSaveInfo Info = AppViews.GetInfo<DummyView>(this, null);
            Text = ItemToXml.ToXmlString(Info);
        }
    }

}
