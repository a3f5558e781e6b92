/*
 * Holds one keyboard shortcut as modifier flags plus a list of ordinary keys, and converts it to
 * and from a '+'-joined text such as "Control+Shift+F5". InquireKeyboard captures a shortcut from
 * a WPF key event. sKeys stores or restores it as text. IsPressed tests it against the live
 * keyboard state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using EvveVex;
using System.Windows.Input;

namespace FDMixer
{
  /// <summary>
  /// Aggregate of all informations about single hotkey
  /// </summary>
  public class clHotKey
  {
    public List<Key> HotKeys = new List<Key>();
    public ModifierKeys ModKeys;
    public int Count { get { return HotKeys.Count; } }
    public void CopyFrom(clHotKey Source)
    {
      HotKeys.Clear();
      HotKeys.AddRange(Source.HotKeys);
      ModKeys = Source.ModKeys;
    }
    public clHotKey() { }
    public clHotKey(clHotKey Source)
    {
      CopyFrom(Source);      
    }
    /// <summary>
    /// True only when the held modifiers equal ModKeys exactly, so an extra Shift fails, and every
    /// listed key is down; with no keys listed, only the modifier check applies.
    /// </summary>
    public Boolean IsPressed
    {
      get
      {
        if (Keyboard.Modifiers != this.ModKeys) return false;
        foreach (Key k in HotKeys)
        {
          if (!Keyboard.IsKeyDown(k)) return false;
        }
        return true;
      }
    }
    public string sKeys
    {
      set
      {
        // Resets modifiers and HotKeys, so setting this again replaces the keys.
        ModKeys = ModifierKeys.None;
        HotKeys.Clear();
        // Example: "Control+Shift+F5" sets Control|Shift and adds Key.F5 by matching the Key field
        // named F5. Tokens that match no field name are dropped without error. The argument passed
        // to GetValue is ignored for these static enum fields.
        String[] SA = value.Split('+');
        FieldInfo[] fi = typeof(Key).GetFields();
        foreach (string s in SA)
        {
          if (s == "Control") ModKeys |= ModifierKeys.Control;
          else if (s == "Alt") ModKeys |= ModifierKeys.Alt;
          else if (s == "Shift") ModKeys |= ModifierKeys.Shift;
          else
            foreach (FieldInfo f in fi)
              if (s == f.Name) HotKeys.Add((Key)f.GetValue(Key.Zoom));
        }
      }
      get
      {
        string s;
        // A flags ToString gives "Control, Shift", which becomes "Control+Shift". Each key is then
        // appended with a leading '+'. With no modifiers the leading '+' is removed, so the result
        // is "F5" rather than "+F5".
        s = (ModKeys != ModifierKeys.None) ? (ModKeys.ToString()) : "";
        s = s.Replace(", ", "+");
        foreach (Key k in HotKeys)
          s += "+" + k.ToString();
        if ((ModKeys == ModifierKeys.None) && (s != ""))
          s = s.Remove(0, 1);
        return s;
      }
    }
    public void InquireKeyboard(KeyEventArgs e)
    {
      Key kTyped;
      HotKeys.Clear();
      ModKeys = Keyboard.Modifiers;
      kTyped = e.Key;
      // While Alt is held, WPF reports Key.System and puts the real key in SystemKey. Alt pressed
      // alone leaves HotKeys empty, while ModKeys keeps the modifiers.
      if (e.Key == Key.System)
      {
        if ((e.SystemKey == Key.LeftAlt) || (e.SystemKey == Key.RightAlt)) return;           //alt+...
        kTyped = e.SystemKey;
      }

      // Modifier keys pressed alone are not stored as hot keys, so Count stays 0 until a
      // non-modifier key arrives.
      if ((kTyped == Key.RightCtrl) || (kTyped == Key.LeftCtrl) ||
            (kTyped == Key.LeftShift) || (kTyped == Key.RightShift) ||
            (kTyped == Key.LeftAlt) || (kTyped == Key.RightAlt) ||
            (kTyped == Key.LWin) || (kTyped == Key.RWin)) return;

      HotKeys.Add(kTyped);
    }

  }
}
