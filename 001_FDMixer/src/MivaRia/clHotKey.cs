/*
 * Models a keyboard shortcut as a set of modifier flags plus a list of keys. It can be captured
 * from a key event, tested against the live keyboard, turned into a "Control+Shift+K" style string
 * and back, and compared with another shortcut. sKeys is the string form shown in tooltips and
 * used for storage. IsPressed and IsEqualTo both need the modifiers to match exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Reflection;
#pragma warning disable 1591, 618, 67

namespace MivaRia
{
    public class clHotKey
    {
        public List<Key> HotKeys = new List<Key>();
        public ModifierKeys ModKeys;
        public int Count { get { return HotKeys.Count; } }

        public bool IsEmpty { get { return HotKeys.Count == 0 && ModKeys == ModifierKeys.None;} }

        public clHotKey() { }

        public void CopyFrom(clHotKey Source)
        {
            HotKeys.Clear();
            HotKeys.AddRange(Source.HotKeys);
            ModKeys = Source.ModKeys;
        }

        public clHotKey(clHotKey Source)
        {
            CopyFrom(Source);
        }

        public bool IsPressed
        {
            get
            {
                if (IsEmpty) return false;
                // The modifiers must match exactly, so holding an extra Shift makes a Control
                // shortcut count as not pressed.
                if (Keyboard.Modifiers != ModKeys) return false;
                foreach(var key in HotKeys)
                    if (!Keyboard.IsKeyDown(key))
                        return false;
                return true;
            }
        }

        public string sKeys
        {
            get
            {
                // Flag names come out as "Control, Shift" and become "Control+Shift". With no
                // modifiers the leading '+' is removed, so a lone F5 gives "F5".
                var Result = ModKeys != ModifierKeys.None ? ModKeys.ToString() : "";
                Result = Result.Replace(", ", "+");
                foreach (var key in HotKeys)
                    Result += "+" + key.ToString();
                if (ModKeys == ModifierKeys.None && Result != "") 
                    Result = Result.Remove(0, 1);
                return Result;
            }
            set
            {
                // Only Control, Alt and Shift are recognised as modifiers. Other parts are matched
                // against Key field names by reflection, and unknown names are silently skipped.
                ModKeys = ModifierKeys.None;
                HotKeys.Clear();
                var Parts = value.Split(new char[] { '+' });
                var FldKeys = typeof(Key).GetFields();
                foreach (var part in Parts)
                {
                    if (part == "Control") ModKeys |= ModifierKeys.Control;
                    else if (part == "Alt") ModKeys |= ModifierKeys.Alt;
                    else if (part == "Shift") ModKeys |= ModifierKeys.Shift;
                        else
                        foreach (var fldkey in FldKeys)
                            if (part == fldkey.Name) 
                                HotKeys.Add((Key)fldkey.GetValue(Key.Zoom));
                }
            }
        }

        public void InquireKeyboard(KeyEventArgs e)
        {
            HotKeys.Clear();
            ModKeys = Keyboard.Modifiers;
            var key = e.Key;
            // Alt combinations arrive as Key.System with the real key in SystemKey. Alt alone
            // returns with no key recorded.
            if (e.Key == Key.System)
            {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                    return;
                key = e.SystemKey;
            }
            // Pressing only a modifier or Windows key leaves HotKeys empty while ModKeys still
            // holds the current modifiers.
            if (key == Key.RightCtrl || key == Key.LeftCtrl || key == Key.LeftShift || key == Key.RightShift ||
                key == Key.LeftAlt || key == Key.RightAlt || key == Key.LWin || key == Key.RWin )
                return;
            HotKeys.Add(key);
        }

        internal bool IsEqualTo(clHotKey ExHotKey)
        {
            // Key order does not matter; only the modifiers, the key count and membership are
            // checked.
            if (ExHotKey.ModKeys != ModKeys || ExHotKey.HotKeys.Count != HotKeys.Count) return false;
            foreach (var key in HotKeys)
                if (!ExHotKey.HotKeys.Contains(key)) return false;
            return true;
        }
    }
}
