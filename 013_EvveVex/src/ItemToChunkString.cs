/*
 * Serializes an item tree to and from a chunk-string text format. AddChunkItem writes an item's
 * string, then each member as a name chunk followed by its nested item, then each child item, and
 * finally closes everything written for that item. ToChunkString strips the outer close so the
 * result is the item's contents. ChItem reads such text back into an ItemCarry tree, which Parse
 * and Load hand to SetFrom. The bool-returning methods catch any exception and return it through
 * an out parameter.
 */
using System;
using System.IO;
using CommonLib;

namespace EvveVex
{
    public static class ItemToChunkString
    {
        public static readonly char StrSeparator = 's';
        public static readonly char NameSeparator = 'n';
        public static readonly char ItemSeparator = 'i';

        public static void AddChunkItem(this SM sm, IItem item)
        {
            // sl marks where this item's output begins. It is passed to CloseChunk together with
            // the item separator.
            int sl = sm.Length;
            // A null string writes no string chunk at all.
            if (item.Str != null)
                ChunkString.AddChunkString(sm, item.Str, StrSeparator);
            foreach (var mname in item.GetMembers())
            {
                // The name chunk is written directly before the member's item chunk. ChItem relies
                // on this order to tell members from plain child items.
                ChunkString.AddChunkString(sm, mname.Name.String, NameSeparator);
                AddChunkItem(sm, mname.Item);
            }
            foreach (var t in item.GetItems())
                AddChunkItem(sm, t);
            ChunkString.CloseChunk(sm, sl, ItemSeparator);
        }
        public static string ToChunkString(this IItem item)
        {
            // A null item gives null rather than an empty string.
            if (item == null)
                return null;

            SM sm = "";
            AddChunkItem(sm, item);
            // The item's own chunks without the closing item header, the form that Parse reads.
            string s = sm;
            return s.Substring(0, s.LastIndexOf(ItemSeparator));
        }

        public static bool Parse(string value, out ItemCarry carry, out Exception exception)
        {
            // Any exception raised while reading, including the ArgumentException for an unknown
            // separator, is returned through exception. The method then returns false with carry
            // left null.
            exception = null;
            carry = null;
            try
            {
                carry = new ChItem(value);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }
        public static bool Parse(IItem item, string value, out Exception exception)
        {
            ItemCarry carry;
            if (!Parse(value, out carry, out exception))
                return false;

            item.SetFrom(carry);
            return true;
        }

        public static bool Load(string file, out ItemCarry carry, out Exception exception)
        {
            exception = null;
            carry = null;
            try
            {
                carry = new ChItem(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }
        public static bool Load(IItem item, string file, out Exception exception)
        {
            ItemCarry carry;
            if (!Load(file, out carry, out exception))
                return false;

            item.SetFrom(carry);
            return true;
        }

        public static bool Save(IItem item, string file, out Exception exception)
        {
            exception = null;
            try
            {
                File.WriteAllText(file, item.ToChunkString());
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }
        public static bool SaveCreateFolder(IItem item, string file, out Exception exception)
        {
            exception = null;
            try
            {
                var folder = Path.GetDirectoryName(file);
                // A bare file name has an empty directory part, so no folder is created in that
                // case.
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllText(file, item.ToChunkString());
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return true;
        }

        private class ChItem : ItemCarry
        {
            /// <summary>
            /// Chunks are read in order. A string chunk sets the value and a name chunk is
            /// remembered. An item chunk is parsed recursively and becomes a member under the
            /// remembered name or, when no name is pending, a plain child.
            /// </summary>
            public ChItem(string value)
            {
                var cl = ChunkString.SepSplit(value);
                string name = null;

                foreach (var chk in cl)
                {
                    if (chk.Sep == StrSeparator)
                    {
                        SetStr(chk.String);
                    }
                    else if (chk.Sep == NameSeparator)
                    {
                        name = chk.String;
                    }
                    else if (chk.Sep == ItemSeparator)
                    {
                        ItemCarry item = new ChItem(chk.String);
                        if (name != null)
                        {
                            _Members.Add(name, item);
                            // The name is cleared so that only the next item chunk is filed as
                            // that member.
                            name = null;
                        }
                        else
                            _Items.Add(item);
                    }
                    else
                        throw new ArgumentException("Invalid ChunkString");
                }
            }

        }
    }
}
