/*
 * Walks a WPF element tree from a root, listing every FrameworkElement with its dotted scope name
 * in Elements. It runs TransProxy.Check on each element, so '#' strings are registered under the
 * root's assembly and type. The walk does not descend into a DockingHost, which it keeps in
 * DockingHost, and content elements are checked but not listed.
 */
using System;
using System.Windows;

namespace EvveVex
{
    public class WPFTranslation
    {
        public NameValueList<FrameworkElement> Elements;
        public DockingHost DockingHost;
        public string Assembly;
        public string Type;

        public WPFTranslation(DependencyObject element)
        {
            Elements = new NameValueList<FrameworkElement>();
            var type = element.GetType();
            Assembly = type.Assembly.GetName().Name;
            Type = type.FullName;
            CheckElement(element, "");
        }

        public void CheckElement(DependencyObject obj, string scopename)
        {
            FrameworkElement fe;
            FrameworkContentElement fce;

            if ((fe = obj as FrameworkElement) != null)
            {
                var n = fe.Name;
                if (!n.IsEmpty())
                {
                    // A named element Ok inside a name-scoped element Dlg becomes Dlg.Ok; unnamed
                    // elements are listed with a null name.
                    n = SM.New.Add(scopename).Sep(".").Add(n);
                    Elements.Add(n, fe);
                    if (NameScope.GetNameScope(fe) != null) scopename = n;
                }
                else Elements.Add(null, fe);

                TransProxy.Check(obj, Assembly, Type, n);

                DockingHost host;
                // Children of a DockingHost are not walked, and only the last host found stays in
                // DockingHost.
                if ((host = fe as DockingHost) != null)
                    DockingHost = host;
                else
                    foreach (var dobj in TransTreeHelper.GetChildren(fe))
                        CheckElement(dobj, scopename);
            }
            else if ((fce = obj as FrameworkContentElement) != null)
            {
                var n = fce.Name;
                if (!n.IsEmpty()) n = SM.New.Add(scopename).Sep(".").Add(n);
                TransProxy.Check(obj, Assembly, Type, n);
                foreach (var dobj in TransTreeHelper.GetChildren(fce))
                    CheckElement(dobj, scopename);
            }
        }
    }
}
