/*
 * Walks a WPF element tree more widely than LogicalTreeHelper does. Besides logical children, it
 * yields locally set tool tips, context menus, ContentPresenter content and GridView headers,
 * along with TextBlock inlines, the documents of flow document viewers and a GridList's context
 * menu. Apply runs an action on an object and then on each of its children in turn. FindChild
 * searches depth first for the first object assignable to a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
namespace EvveVex
{
    public static class TransTreeHelper
    {
        public static Boolean IsLocal(DependencyObject obj, DependencyProperty property)
        {
            var token = DependencyPropertyHelper.GetValueSource(obj, property);
            // A value counts as local only when it was set directly on the object and is not
            // animated, coerced or produced by an expression such as a binding. Styled or bound
            // values are therefore not walked.
            return token.BaseValueSource == BaseValueSource.Local && !token.IsAnimated && !token.IsCoerced && !token.IsExpression;
        }
        public static Boolean IsLocal<T>(DependencyObject obj, DependencyProperty property, ref T elem) where T : class
        {
            if (!IsLocal(obj, property)) return false;
            // A local value of any other type leaves elem null and returns false.
            elem = obj.GetValue(property) as T;
            return elem != null;
        }
        public static IEnumerable<DependencyObject> GetChildren(DependencyObject obj)
        {
            var elem = obj as FrameworkElement;
            if (elem != null) return GetChildren(elem);
            var elem2 = obj as FrameworkContentElement;
            if (elem2 != null) return GetChildren(elem2);
            return Enumerable.Empty<DependencyObject>();
        }
        public static IEnumerable<DependencyObject> GetChildren(FrameworkElement elem)
        {
            foreach (var obj in LogicalTreeHelper.GetChildren(elem))
            {
                var dep = obj as DependencyObject;
                if (dep != null) yield return dep;
            }
            FrameworkElement felem = null;
            if (IsLocal(elem, FrameworkElement.ToolTipProperty, ref felem)) yield return felem;
            if (IsLocal(elem, FrameworkElement.ContextMenuProperty, ref felem)) yield return felem;
            // For a ContentPresenter, the content is yielded only when it is a locally set
            // FrameworkElement, and the type checks below are skipped.
            var presenter = elem as ContentPresenter;
            if (presenter != null)
            {
                if (IsLocal(elem, ContentPresenter.ContentProperty, ref felem)) yield return felem;
                yield break;
            }
            var listview = elem as ListView;
            if (listview != null)
            {
                var grid = listview.View as GridView;
                if (grid != null)
                {
                    if (IsLocal(grid, GridView.ColumnHeaderToolTipProperty, ref felem)) yield return felem;
                    foreach (GridViewColumn column in grid.Columns)
                    {
                        if (IsLocal(column, GridViewColumn.HeaderProperty, ref felem)) yield return felem;
                    }
                }
                yield break;
            }
            var textblk = elem as TextBlock;
            if (textblk != null)
            {
                foreach (var inline in textblk.Inlines) yield return inline;
                yield break;
            }
            var reader = elem as FlowDocumentScrollViewer;
            if (reader != null)
            {
                // Document may be null, and so may the GridList menu below. Apply and FindChild
                // both skip a null child.
                yield return reader.Document;
                yield break;
            }
            var docreader = elem as FlowDocumentReader;
            if (docreader != null)
            {
                yield return docreader.Document;
                yield break;
            }
            var gridlist = elem as GridList;
            if (gridlist != null)
            {
                yield return gridlist.ListBoxContextMenu;
                yield break;
            }
        }
        public static IEnumerable<DependencyObject> GetChildren(FrameworkContentElement elem)
        {
            foreach (var obj in LogicalTreeHelper.GetChildren(elem))
            {
                var dep = obj as DependencyObject;
                if (dep != null) yield return dep;
            }
            // A tool tip is yielded only when it is a FrameworkElement. A context menu is yielded
            // whenever it is non-null.
            if (IsLocal(elem, FrameworkContentElement.ToolTipProperty)) { var felem = elem.ToolTip as FrameworkElement; if (felem != null) yield return felem; }
            if (IsLocal(elem, FrameworkContentElement.ContextMenuProperty)) if (elem.ContextMenu != null) yield return elem.ContextMenu;
        }
        public static void Apply(DependencyObject obj, Action<DependencyObject> action)
        {
            if (obj == null) return;
            action(obj);
            // The children are copied to a list before recursing, so an action that changes the
            // tree does not disturb this enumeration.
            foreach (var item in GetChildren(obj).ToList()) Apply(item, action);
        }

        public static Boolean FindChild(DependencyObject obj, Type type, ref DependencyObject result)
        {
            // The object itself is tested first, so a matching obj is returned as its own result.
            // obj must not be null.
            if (type.IsAssignableFrom(obj.GetType()))
            {
                result = obj;
                return true;
            }
            foreach (var child in GetChildren(obj))
            {
                if (child != null && FindChild(child, type, ref result)) return true;
            }
            return false;
        }
        public static Boolean FindChild<T>(DependencyObject obj, ref T result) where T : DependencyObject
        {
            DependencyObject r = null;
            if (!FindChild(obj, typeof(T), ref r)) return false;
            // The cast cannot fail because FindChild matched typeof(T). On failure, result is left
            // unchanged.
            result = (T)r;
            return true;
        }
    }
}
