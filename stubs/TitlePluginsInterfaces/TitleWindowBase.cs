// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the base of the older
// plug-ins' title windows. It loads a template (a UserControl in a XAML file), finds mainCanvas and
// the named TextBlocks and Images, and sets their texts and pictures from any thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TitlePluginsInterfaces
{
    public abstract class TitleWindowBase : ITitleParamsWindow
    {
        protected UserControl m_titleWndCtrl;
        protected Canvas mainCanvas;
        /// <summary>Names that the window handles itself; they are left out of TextBlocks and Images.</summary>
        protected List<string> _restrictedNames = new List<string>();

        private readonly Dictionary<string, TextBlock> _textBlocks = new Dictionary<string, TextBlock>();
        private readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();

        public Dictionary<string, TextBlock> TextBlocks { get { return _textBlocks; } }
        public Dictionary<string, Image> Images { get { return _images; } }

        /// <summary>Loads the template; its root must be a UserControl holding a Canvas named mainCanvas.</summary>
        public void LoadXaml(string fileName)
        {
            ResetCtrlsInternal();
            _textBlocks.Clear();
            _images.Clear();
            UserControl ctrl = TemplateLoader.Load(fileName);
            mainCanvas = ctrl.FindName("mainCanvas") as Canvas;
            if (mainCanvas == null)
            {
                throw new NotSupportedException("There is no <Canvas x:Name='mainCanvas' /> element.");
            }
            m_titleWndCtrl = ctrl;
            FillRestrictedNames();
            foreach (FrameworkElement element in TemplateLoader.NamedElements(ctrl))
            {
                if (_restrictedNames.Contains(element.Name))
                {
                    continue;
                }
                if (element is TextBlock && !_textBlocks.ContainsKey(element.Name))
                {
                    _textBlocks.Add(element.Name, (TextBlock)element);
                }
                else if (element is Image && !_images.ContainsKey(element.Name))
                {
                    _images.Add(element.Name, (Image)element);
                }
            }
            LoadCtrlsInternal(ctrl);
        }

        public void GetUserControl(out UserControl ctrl)
        {
            ctrl = m_titleWndCtrl;
        }

        public void CheckXaml(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            CheckXamlInternal(fileName, absentElements, out state);
        }

        /// <summary>Sets the text of the named TextBlock, on the template's thread.</summary>
        public void SetTextBlockText(string name, string text)
        {
            TextBlock block;
            if (name == null || !_textBlocks.TryGetValue(name, out block))
            {
                return;
            }
            RunOnCtrlThread(delegate { block.Text = text; });
        }

        /// <summary>Shows the picture file in the named Image, on the template's thread.</summary>
        public void SetImage(string name, string fileName)
        {
            Image image;
            if (name == null || !_images.TryGetValue(name, out image))
            {
                return;
            }
            RunOnCtrlThread(delegate { image.Source = TemplateLoader.LoadImage(fileName); });
        }

        public bool IsImageParam(string name)
        {
            return _images.ContainsKey(name);
        }

        /// <summary>The UserControl of a template file, for a window's own checks.</summary>
        protected static UserControl LoadTemplate(string fileName)
        {
            return TemplateLoader.Load(fileName);
        }

        private void RunOnCtrlThread(Action action)
        {
            if (m_titleWndCtrl != null && !m_titleWndCtrl.Dispatcher.CheckAccess())
            {
                m_titleWndCtrl.Dispatcher.BeginInvoke(DispatcherPriority.Send, action);
            }
            else
            {
                action();
            }
        }

        protected abstract void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state);
        protected abstract void FillRestrictedNames();
        protected abstract void LoadCtrlsInternal(UserControl ctrl);
        protected abstract void ResetCtrlsInternal();
    }

    /// <summary>Template loading shared by the window bases.</summary>
    internal static class TemplateLoader
    {
        /// <summary>The UserControl of a XAML file; relative URIs in it resolve against its folder.</summary>
        public static UserControl Load(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                ParserContext context = new ParserContext();
                context.BaseUri = new Uri(Path.GetDirectoryName(Path.GetFullPath(fileName)) + Path.DirectorySeparatorChar);
                UserControl ctrl = XamlReader.Load(stream, context) as UserControl;
                if (ctrl == null)
                {
                    throw new NotSupportedException("The root of the template must be a UserControl.");
                }
                return ctrl;
            }
        }

        /// <summary>Every named element in the logical tree below root.</summary>
        public static IEnumerable<FrameworkElement> NamedElements(DependencyObject root)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(element.Name))
                {
                    yield return element;
                }
                foreach (FrameworkElement inner in NamedElements(element))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>The picture of a file, or null when there is none.</summary>
        public static ImageSource LoadImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(Path.GetFullPath(fileName));
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
