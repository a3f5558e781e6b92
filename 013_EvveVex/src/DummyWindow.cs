/*
 * A placeholder window of the Dummy type whose only content is a text block showing its own window
 * save info serialized as XML.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    [DesignTimeVisible(false)]
    public class DummyWindow : FloatWindow
    {
        public DummyWindow()
        {
            WindowSaveInfo wsaveinfo = AppWindows.GetInfo(this, null);

            TextBlock text = new TextBlock();

            text.Text = ItemToXml.ToXmlString(wsaveinfo);

            Content = text;
        }

        public static WindowTypeInfo.Flags TypeFlags = WindowTypeInfo.Flags.Dummy;
    }
}
