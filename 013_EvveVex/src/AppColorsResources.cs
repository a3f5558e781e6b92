/*
 * A resource dictionary that merges the theme and then publishes the application's palette colours
 * and brushes. It also overrides the WPF system colour resources. The constructor reflects over
 * SystemColors and groups its Color, ColorKey and BrushKey properties under one shared base name.
 * ColorsChanged writes the values and is registered on AppColors.Changed, so every palette change
 * rewrites the same keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvveVex
{
    public class AppColorsResources : ResourceDictionary
    {
        public class Entry
        {
            public Color OriginalColor;

            public ResourceKey ColorKey;
            public ResourceKey BrushKey;

            public bool Text;
        }

        Dictionary<string, Entry> Entries;

        /// <summary>
        /// Strips a suffix of cut characters to get the shared base name. It returns the existing
        /// entry or creates one, so related properties fill in the same Entry.
        /// </summary>
        Entry Get(string name, int cut)
        {
            name = name.Substring(0, name.Length - cut);

            Entry entry;

            if (!Entries.TryGetValue(name, out entry))
            {
                // An entry whose base name contains "Text" keeps its original system colour; all
                // other entries get a mixed colour.
                entry = new Entry() { Text = name.Contains("Text") };

                Entries.Add(name, entry);
            }

            return entry;
        }

        public AppColorsResources()
        {
            // The theme: the styles that the framework's controls look up.
            MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/EvveVex;component/Theme.xaml", UriKind.Relative) });
            Entries = new Dictionary<string, Entry>();

            foreach (var info in typeof(SystemColors).GetProperties())
            {
                if (info.PropertyType == typeof(Color))
                {
                    // Drops the 5-character "Color" suffix, so ControlTextColor maps to
                    // "ControlText". The alpha is forced to 255, so the stored original is always
                    // opaque.
                    Get(info.Name, 5).OriginalColor =
                        ((Color)info.GetValue(null, null)).WithAlpha(255);

                    continue;
                }

                if (info.PropertyType == typeof(ResourceKey))
                {
                    // Takes the last 8 characters, so ControlTextColorKey and ControlTextBrushKey
                    // both map to the entry "ControlText".
                    var s = info.Name.Substring(info.Name.Length - 8);

                    if (s == "ColorKey")
                            Get(info.Name, 8).ColorKey = (ResourceKey)info.GetValue(null, null);
                    else
                    if (s == "BrushKey")
                        Get(info.Name, 8).BrushKey = (ResourceKey)info.GetValue(null, null);
                }
            }

            AppColors.Changed.Add(ColorsChanged);

            // Fills all resources once right away, because the Changed handler only runs on later
            // palette changes.
            ColorsChanged();
        }

        void ColorsChanged()
        {
            foreach (var entry in AppColors.Instance.Entries)
            {
                // Each palette entry is published under two keys, AppW_<Name>Color and
                // AppW_<Name>Brush.
                this["AppW_" + entry.Name + "Color"] = entry.Color;

                this["AppW_" + entry.Name + "Brush"] = entry.Brush;
            }

            foreach (var entry in Entries.Values)
            {
                // Non-text system colours are passed through MixColor with 150. Text colours keep
                // their original value.
                Color color = entry.Text ? entry.OriginalColor
                            : AppColors.Instance.MixColor(entry.OriginalColor, 150);

                if (entry.ColorKey != null)
                {
                    this[entry.ColorKey] = color;

                    // A brush is only published next to a colour key. An entry with a BrushKey but
                    // no ColorKey is left unchanged.
                    if (entry.BrushKey != null)
                        this[entry.BrushKey] = Brushes.Make(color);
                }

            }
        }

        public Color BaseColor
        {
            get { return AppColors.BaseColor; }
            set { AppColors.BaseColor = value; }
        }
    }


}
