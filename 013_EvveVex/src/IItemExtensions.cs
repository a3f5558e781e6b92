/*
 * Helpers over IItem. They list an item's member items together with its other items, flatten the
 * whole tree depth first, format named members as text, and copy from another item while keeping
 * the item's own Str.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvveVex
{
    public static class IItemExtensions
    {
        public static IEnumerable<IItem> GetMemberItems(this IItem item) { return item.GetMembers().Select(t => t.Item); }
        public static IEnumerable<IItem> GetAll(this IItem item) { return item.GetMemberItems().Concat(item.GetItems()); }
        public static IEnumerable<IItem> GetTree(this IItem item, Boolean self)
        {
            // Passing true for every descendant lists each item before its own children. The whole
            // sequence is lazy and is only walked when enumerated.
            var result = item.GetAll().SelectMany(t => t.GetTree(true));
            return self ? new[] { item }.Concat(result) : result;
        }
        public static String MemberList(this IItem item, String sep = "\n")
        {
            var sb = new StringBuilder();
            foreach (var member in item.GetMembers())
            {
                // Members whose Str is null are skipped. The separator goes only between written
                // entries, so with none written the result is an empty string.
                if (member.Item.Str != null)
                {
                    if (sb.Length > 0) sb.Append(sep);
                    sb.AppendFormat("{0} = {1}", member.Name.String, member.Item.Str);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Str is saved before SetFrom and written back afterwards, so the item keeps its own Str
        /// whatever SetFrom copies.
        /// </summary>
        public static void SetFromAndPreserveStr(this IItem item, IItem from) { var str = item.Str; item.SetFrom(from); item.Str = str; }
    }
}
