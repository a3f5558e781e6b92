/*
 * TransProxy binds translatable strings to a WPF or content element. It picks which dependency
 * properties of that element serve as title, tooltip, text and background, writes TransString
 * values into them, and rewrites them with current translations on Update. Once connected, a proxy
 * is stored on its element in the attached TransProxy property, which is how Update(obj) and
 * RecursiveUpdate find it. Proxies come from the Trans extension for code that sets values, or
 * from Check, which scans locally set properties for strings starting with '#'.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveVex
{
    public class TransProxy
    {
        /// <summary>
        /// Fallback target for element types without a matching property, so writes still have a
        /// property to land on.
        /// </summary>
        public static readonly DependencyProperty DummyProperty = DependencyProperty.RegisterAttached("Dummy", typeof(object), typeof(TransProxy));
        public static readonly DependencyProperty TransProxyProperty = DependencyProperty.RegisterAttached("TransProxy", typeof(TransProxy), typeof(TransProxy));

        TransString _Title;
        TransString _ToolTip;
        TransString _Text;

        DependencyProperty TitleProperty;
        DependencyProperty ToolTipProperty;
        DependencyProperty TextProperty;
        DependencyProperty BackgroundProperty;

        DependencyObject Object;
        Run Run;

        public static TransProxy GetTransProxy(DependencyObject obj)
        {
            return (TransProxy)obj.GetValue(TransProxyProperty);
        }

        public static TransProxy GetOrNewTransProxy(DependencyObject obj)
        {
            // A new proxy is not attached until a setter calls Connect, so repeated Trans calls on
            // an untouched element each create a fresh proxy.
            return GetTransProxy(obj) ?? new TransProxy(obj);
        }

        TransProxy(DependencyObject obj)
        {
            Object = obj;
            Run = obj as Run;
        }

        string _Gesture;
        bool Connected;

        public string Gesture
        {
            get { return _Gesture; }
            set
            {
                // Every setter connects first, because the DependencyProperty fields stay null
                // until SetProperties has chosen them.
                Connect();
                _Gesture = value;
                SetTooltip();
            }
        }

        public TransString Title
        {
            get { return _Title; }
            set
            {
                Connect();
                _Title = value;
                // Written through the property chosen for this element type, such as Header on a
                // MenuItem or Title on a Window.
                Object.SetValue(TitleProperty, (string)value);
            }
        }

        public TransString ToolTip
        {
            get { return _ToolTip; }
            set
            {
                Connect();
                _ToolTip = value;
                SetTooltip();
            }
        }

        public TransString Text
        {
            get { return _Text; }
            set
            {
                Connect();
                _Text = value;
                // A Run is a content element whose text property is the dummy, so its Text is
                // written directly.
                if (Run != null) Run.Text = value;
                else Object.SetValue(TextProperty, (string)value);
            }
        }

        public Brush Background
        {
            get
            {
                Connect();
                return (Brush)Object.GetValue(BackgroundProperty);
            }
            set
            {
                Connect();
                Object.SetValue(BackgroundProperty, value);
            }
        }

        void Connect()
        {
            // Properties are chosen once; attaching the proxy makes later GetTransProxy calls
            // return this instance.
            if (Connected) return;
            SetProperties();
            Connected = true;
            Object.SetValue(TransProxyProperty, this);
        }

        void SetProperties()
        {
            // Types are tested in order and the first match wins: a Window is a ContentControl, so
            // its text target is Content while its title target is Title.
            if (Object is FrameworkElement)
            {
                TitleProperty = Object is HeaderedContentControl ? HeaderedContentControl.HeaderProperty :
                                Object is HeaderedItemsControl ? HeaderedItemsControl.HeaderProperty :
                                Object is Window ? Window.TitleProperty :
                                Object is Page ? Page.TitleProperty :
                                TransProxy.DummyProperty;
                ToolTipProperty = FrameworkElement.ToolTipProperty;
                // A ComboBox counts only when editable; a non-editable one falls through to the
                // dummy property.
                TextProperty = Object is ContentControl ? ContentControl.ContentProperty :
                               Object is TextBlock ? TextBlock.TextProperty :
                               Object is TextBox ? TextBox.TextProperty :
                               Object is ComboBox && ((ComboBox)Object).IsEditable ? ComboBox.TextProperty :
                               TransProxy.DummyProperty;
                BackgroundProperty = Object is TextBlock ? TextBlock.BackgroundProperty :
                                     Object is TextElement ? TextElement.BackgroundProperty :
                                     Control.BackgroundProperty;
            }
            else if (Object is FrameworkContentElement)
            {
                TitleProperty = TransProxy.DummyProperty;
                ToolTipProperty = FrameworkContentElement.ToolTipProperty;
                TextProperty = TransProxy.DummyProperty;
                BackgroundProperty = Object is TextElement ? TextElement.BackgroundProperty :
                                     TransProxy.DummyProperty;
            }
        }

        /// <summary>
        /// Tooltip text T with gesture Ctrl+O gives "T (Ctrl+O)", gesture alone gives "(Ctrl+O)",
        /// and no gesture gives the tooltip alone.
        /// </summary>
        void SetTooltip()
        {
            Object.SetValue(ToolTipProperty,
                _Gesture == null ? (string)_ToolTip :
                _ToolTip == null ? string.Format("({0})", _Gesture) :
                    string.Format("{0} ({1})", _ToolTip, _Gesture));
        }

        static KeyGestureConverter Converter = new KeyGestureConverter();

        /// <summary>
        /// Claims a property only when TransTreeHelper.IsLocal reports a local value starting with
        /// '#'. That value becomes a TransString registered under name plus '.' plus the property
        /// name, so an unnamed element's Content registers as ".Content".
        /// </summary>
        bool CheckProperty(ref TransString str, DependencyProperty prp, string assembly, string type, string name)
        {
            string val = null;
            if (!TransTreeHelper.IsLocal(Object, prp, ref val)) return false;
            if (val.Length == 0 || val[0] != '#') return false;
            str = val;
            str.StaticFieldNotify(assembly, type, name + "." + prp.Name);
            return true;
        }

        bool CheckGesture()
        {
            // The gesture is kept as invariant text from KeyGestureConverter, for example Ctrl+S.
            var gstr = Rich.GetKeyGesture(Object);
            if (gstr == null) return false;
            _Gesture = Converter.ConvertToInvariantString(gstr);
            return true;
        }

        void Check(string assembly, string type, string name)
        {
            SetProperties();
            // The non-short-circuit | runs every check, so title, tooltip, text and gesture are
            // all captured even after an earlier one matched.
            if (CheckProperty(ref _Title, TitleProperty, assembly, type, name) |
                CheckProperty(ref _ToolTip, ToolTipProperty, assembly, type, name) |
                CheckProperty(ref _Text, TextProperty, assembly, type, name) |
                CheckGesture())
            {
                // Connected is set directly because SetProperties already ran above; Update then
                // replaces the '#' strings with translations.
                Connected = true;
                Object.SetValue(TransProxyProperty, this);
                Update();
            }
        }

        /// <summary>
        /// Always builds a new proxy, which replaces any existing one only if something is found;
        /// an element with nothing found gets no proxy.
        /// </summary>
        public static void Check(DependencyObject obj, string assembly, string type, string name)
        {
            var proxy = new TransProxy(obj);
            proxy.Check(assembly, type, name);
        }

        public void Update()
        {
            // An unconnected proxy has no chosen properties, so nothing is written.
            if (!Connected) return;
            if (_Title != null) Object.SetValue(TitleProperty, _Title.Translation);
            if (_ToolTip != null || _Gesture != null)
                SetTooltip();
            if (_Text != null)
            {
                if (Run != null) Run.Text = _Text.Translation;
                else Object.SetValue(TextProperty, _Text.Translation);
            }
        }

        public static void Update(DependencyObject obj)
        {
            var proxy = GetTransProxy(obj);
            if (proxy != null) proxy.Update();
        }

        /// <summary>
        /// Walks the tree with TransTreeHelper.Apply, refreshing only elements that carry a proxy.
        /// </summary>
        public static void RecursiveUpdate(DependencyObject obj)
        {
            TransTreeHelper.Apply(obj, Update);
        }
    }

    public static class TransProxyExtension
    {
        public static TransProxy Trans(this DependencyObject obj)
        {
            return TransProxy.GetOrNewTransProxy(obj);
        }
    }
}
