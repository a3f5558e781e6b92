/*
 * Gathers the key gestures of the listed elements once. On each key event it clicks every enabled
 * button whose gesture matches and marks the event handled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvveVex
{
    public class KeyGestureList
    {
        /// <summary>
        /// Passed as the Click source, so handlers can tell clicks raised by a key gesture from
        /// other clicks.
        /// </summary>
        public static readonly object Source = new object();

        struct Entry
        {
            public FrameworkElement Element;
            public KeyGesture Gesture;
        }

        List<Entry> List;

        public KeyGestureList(NameValueList<FrameworkElement> list)
        {
            List = new List<Entry>();
            foreach (NameValue<FrameworkElement> n in list)
            {
                KeyGesture gesture = Rich.GetKeyGesture(n.Value);
                if (gesture != null) List.Add(new Entry() { Gesture = gesture, Element = n.Value });
            }
        }

        public void Process(InputEventArgs args)
        {
            bool box = Keyboard.FocusedElement is TextBox;
            foreach (Entry e in List)
            {
                if (e.Gesture.Matches(null, args))
                {
                    ButtonBase b = e.Element as ButtonBase;
                    // Enter without modifiers is not taken while a TextBox has focus, so the key
                    // stays with the box; Ctrl+Enter still clicks.
                    if (b != null && b.IsEnabled && (!box || e.Gesture.Key != Key.Enter || e.Gesture.Modifiers != 0))
                    {
                        b.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, Source));
                        args.Handled = true;
                    }
                }
            }
        }
    }
}
