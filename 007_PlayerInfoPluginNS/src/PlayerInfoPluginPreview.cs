/*
 * Shows the title in a preview area: ShowPreview builds a separate PlayerInfoWindow, loads data
 * into it and places its control in the first Viewbox on the parent's Canvas, while HidePreview
 * detaches it and releases the data manager.
 */
using System;
using System.Collections.Generic;
using TitlePluginsInterfaces;
using System.Windows.Controls;
namespace PlayerInfoPluginNS
{
    public partial class PlayerInfoPlugin
    {
        #region Implementation of ITitlePluginWithPreview

        /// <summary>
        /// Returns at once if no preview was created. Every Viewbox on the canvas is emptied, not
        /// only the one that held the control.
        /// </summary>
        public void HidePreview()
        {
            if (_previewWnd == null) return;

            StopDataUpdating();
            _previewWnd.StopPreviewAnimation();

            UserControl userControl;
            _previewWnd.GetUserControl(out userControl);
            if (_previewParentWnd == null) return;
            Canvas canvas = _previewParentWnd.Content as Canvas;
            if (canvas != null)
            {
                foreach (var kv in canvas.Children)
                {
                    var viewBox = kv as Viewbox;
                    if (viewBox != null)
                    {
                        viewBox.Child = null;
                    }
                }
                canvas.Children.Remove(userControl);
            }
        }

        /// <summary>
        /// _previewWnd is set before StartDataUpdating so that LoadDataBase fills the preview too.
        /// If the parent holds no Canvas, or the Canvas has no Viewbox, the control is not shown
        /// and the preview animation is not started, although the data has already been loaded.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {
            _previewWnd = new PlayerInfoWindow(this);
            if (_previewWnd == null)
                throw new OutOfMemoryException(
                    "PlayerInfoPlugin::ShowPreview Unalbe to allocate preview window.");

            String xamlFilePath = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(xamlFilePath))
                throw new NullReferenceException(
                    "PlayerInfoPlugin::ShowPreview Preview Xaml file isn't selected");
            _previewWnd.LoadXaml(xamlFilePath);

            UserControl userControl;
            _previewWnd.GetUserControl(out userControl);

            if (userControl == null)
                throw new NullReferenceException(
                    "PlayerInfoPlugin::ShowPreview Unable to initialize preview title window " +
                    "in team members info plug-in.");

            StartDataUpdating();

            Canvas canvas = parent.Content as Canvas;
            if (canvas != null)
            {
                foreach (var kv in canvas.Children)
                {
                    var viewBox = kv as Viewbox;
                    if (viewBox != null)
                    {
                        _previewParentWnd = parent;
                        viewBox.Child = userControl;
                        _previewWnd.StartPreviewAnimation();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the setting from the config dialog or XML, which falls back to true.
        /// </summary>
        public bool IsShowPreview()
        {
            return _bShowPreview;
        }
        #endregion
    }
}
