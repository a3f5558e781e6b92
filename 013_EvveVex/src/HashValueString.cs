/*
 * Extension methods for lists of IHashString items. In every search, an item's cached HashCode
 * must match the hash of the target string before its Str is compared, so an item's HashCode must
 * equal HashString.GetCode of its Str. FindIndex and Find scan in order and stop at the first
 * match. Remove, ReplaceOrAdd and FindOrCreate are built on them. The FreeName helpers pass all
 * existing strings to an Incrementor to choose the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex
{ 
    public interface IHashString
    {
        Int32 HashCode { get; }
        String Str { get; set; }
    }
    public static class HashValueStringExtension
    {
        public static String FreeName<T>(this IEnumerable<T> list, String value, Incrementor incrementor) where T : IHashString
        {
            return incrementor.FreeName(list.Select(t => t.Str), value);
        }
        public static T AddFreeName<T>(this IList<T> list, T item, Incrementor incrementor) where T : IHashString
        {
            item.Str = list.FreeName(item.Str, incrementor);
            list.Add(item);
            return item;
        }
        public static void SetFreeName<T>(this IList<T> list, T item, String name, Incrementor incrementor) where T : IHashString
        {
            // Clears the item's own name first, so that an item already in the list does not count
            // its old name as taken. This method does not add the item to the list.
            item.Str = null;
            item.Str = list.FreeName(name, incrementor);
        }        
        public static Boolean FindIndex<T>(this IEnumerable<T> list, String value, out Int32 index) where T : IHashString
        {
            Int32 hash = HashString.GetCode(value), index2 = 0;
            foreach (var item in list)
            {
                // Searching for null finds an item whose Str is null, because both hash to 0 and
                // compare equal.
                if (item.HashCode == hash && item.Str == value) { index = index2; return true; }
                index2++;
            }
            index = -1;
            return false;
        }
        public static T Find<T>(this IEnumerable<T> list, String value) where T : IHashString
        {
            Int32 hash = HashString.GetCode(value);
            foreach (var item in list)
            {
                if (item.HashCode == hash && item.Str == value) return item;
            }
            // When nothing matches, the result is default(T).
            return default(T);
        }
        public static Boolean Find<T>(this IEnumerable<T> list, String value, out T item) where T : IHashString
        {
            item = list.Find(value);
            return item != null;
        }
        public static Boolean Remove<T>(this IList<T> list, String value) where T : IHashString
        {
            Int32 index;
            if (!list.FindIndex(value, out index)) return false;
            list.RemoveAt(index);
            return true;
        }
        public static Boolean ReplaceOrAdd<T>(this IList<T> list, T value) where T : IHashString
        {
            Int32 index;
            // Returns true when the first matching item was replaced, and false when value was
            // appended.
            if (list.FindIndex(value.Str, out index))
            {
                list[index] = value;
                return true;
            }
            list.Add(value);
            return false;
        }
        public static Boolean FindOrCreate<T>(this IList<T> list, String value, out T item) where T : IHashString, new()
        {
            // Returns true for an existing item. Otherwise it creates a new item, sets its Str
            // through the setter so the item computes its own hash, appends it and returns false.
            if (list.Find(value, out item)) return true;
            var item2 = new T();
            item2.Str = value;
            item = item2;
            list.Add(item);
            return false;
        }
        public static T FindOrCreate<T>(this IList<T> list, String value) where T : IHashString, new()
        {
            T item;
            FindOrCreate(list, value, out item);
            return item;
        }
        /// <summary>
        /// Calls matched for every list item with the same Str, so duplicates in the list each get
        /// a call; unmatched runs once per item with none, so against an empty list every item is
        /// unmatched.
        /// </summary>
        public static void Match<T, M>(this IList<T> list, IEnumerable<M> items, Action<T, M> matched, Action<M> unmatched) where T : IHashString where M : IHashString
        {
            // Hashes and the count are captured once at entry, so matching uses the list's
            // positions as they were when the call began.
            var count = list.Count;
            var codes = new Int32[count];
            var index = 0;
            foreach (var item in list) { codes[index] = item.HashCode; index++; }
            foreach (var item in items)
            {
                Boolean isMatched = false;
                var code = item.HashCode;
                var str = item.Str;
                index = 0;
                while (index < count)
                {
                    // Jumps straight to the next position with an equal hash, and index++
                    // continues past it. For example, codes [5,7,5] searched for 5 visit positions
                    // 0 and 2 only.
                    index = Array.IndexOf(codes, code, index);
                    if (index < 0) break;
                    var val = list[index];
                    if (val.Str == str) { matched(val, item); isMatched = true; }
                    index++;
                }
                if (!isMatched) unmatched(item);
            }
        }
        public static void Match<T, M>(this IList<T> list, IEnumerable<M> items, Action<T, M> matched) where T : IHashString where M : IHashString
        {
            // Unmatched items are ignored.
            list.Match(items, matched, t => { });
        }
        public static void Match<T, M>(this IList<T> list, IEnumerable<M> items, Action<T, M> matched, out List<M> unmatched) where T : IHashString where M : IHashString
        {
            var ulist = new List<M>();
            // Unmatched items are collected in the order they were enumerated.
            list.Match(items, matched, t => ulist.Add(t));
            unmatched = ulist;
        }
    }
}
