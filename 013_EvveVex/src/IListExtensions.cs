/*
 * Extension methods for IList<T> and IEnumerable that read or remove end items, search linearly or
 * by binary search, sort in place and add items. The binary searches need a list sorted under the
 * same comparison, and they return through index the position where the item would be inserted.
 * The linear searches set index to -1 when nothing matches.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace EvveVex
{
	public static class IListExtensions
	{
		// easy element accessor 
		public static T LFirst<T>(this IList<T> list)
		{
			// There is no emptiness check, so an empty list gets the indexer's out-of-range
			// behaviour; the OrDefault versions return default(T) instead.
			return list[0];
		}
		public static T LFirstOrDefault<T>(this IList<T> list)
		{
			return (list.Count > 0) ? list[0] : default(T);
		}
		public static T LLast<T>(this IList<T> list)
		{
			return list[list.Count - 1];
		}
		public static T LLastOrDefault<T>(this IList<T> list)
		{
			return (list.Count > 0) ? list[list.Count - 1] : default(T);
		}

		/// <summary>
		/// The item is read before removal because RemoveAt shifts later items down.
		/// </summary>
		public static T TakeOut<T>(this IList<T> list, int index)
		{
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}
		public static T TakeOutLast<T>(this IList<T> list)
		{
			return list.TakeOut(list.Count - 1);
		}
		public static T TakeOutFirst<T>(this IList<T> list)
		{
			return list.TakeOut(0);
		}
		public static void AddFirst<T>(this IList<T> list, T item)
		{
			list.Insert(0, item);
		}

		// easy to search or find
		public static bool SearchFirst<T>(this IList<T> list, T item, Comparison<T> comparison, out int index)
		{
			for (int i = 0; i < list.Count; i++)
				if (comparison(list[i], item) == 0) {
					index = i; return true;
				}
			index = -1; return false;
		}
		public static bool SearchFirstKey<T, M>(this IList<T> list, M item, Func<T, M, bool> func, out int index)
		{
			for (int i = 0; i < list.Count; i++)
				if (func(list[i], item)) {
					index = i; return true;
				}
			index = -1; return false;
		}
		public static bool SearchLast<T>(this IList<T> list, T item, Comparison<T> comparison, out int index)
		{
			for (int i = list.Count - 1; i >= 0; i--)
				if (comparison(list[i], item) == 0) {
					// The index is one past the match, the slot just after it, unlike SearchFirst,
					// which gives the match's own position.
					index = i + 1; return true;
				}
			index = -1; return false;
		}
		public static bool SearchLastKey<T, M>(this IList<T> list, M item, Func<T, M, bool> func, out int index)
		{
			for (int i = list.Count - 1; i >= 0; i--)
				if (func(list[i], item)) {
					index = i + 1; return true;
				}
			index = -1; return false;
		}

		/// <summary>
		/// This is a lower bound: for [1,3,3,5] and item 3 the loop ends with index 1 and returns
		/// true; for item 4 it gives index 3 and false.
		/// </summary>
		public static bool BinarySearchFirst<T>(this IList<T> list, T item, Comparison<T> comparison, out int index)
		{
			int left = 0, right = list.Count; while (left < right) {
				int middle = (left + right) / 2;
				// The item is passed first here, while the Key versions pass the list element
				// first and the key second.
				if (comparison(item, list[middle]) > 0)
					left = middle + 1;
				else right = middle;
			}
			index = left;
			return left < list.Count && comparison(item, list[left]) == 0;
		}
		public static bool BinarySearchFirstKey<T, M>(this IList<T> list, M item, Func<T, M, int> func, out int index)
		{
			int left = 0, right = list.Count; while (left < right) {
				int middle = (left + right) / 2;
				if (func(list[middle], item) < 0)
					left = middle + 1;
				else right = middle;
			}
			index = left;
			return left < list.Count && func(list[left], item) == 0;
		}
		/// <summary>
		/// This is an upper bound: for [1,3,3,5] and item 3, index becomes 3, one past the last 3,
		/// and the match is tested at index - 1.
		/// </summary>
		public static bool BinarySearchLast<T>(this IList<T> list, T item, Comparison<T> comparison, out int index)
		{
			int left = 0, right = list.Count; while (left < right) {
				int middle = (left + right) / 2;
				if (comparison(item, list[middle]) >= 0)
					left = middle + 1;
				else right = middle;
			}
			index = left;
			// left > 0 guards the look-back when every element is greater than the item.
			return left > 0 && comparison(item, list[left - 1]) == 0;
		}
		public static bool BinarySearchLastKey<T, M>(this IList<T> list, M item, Func<T, M, int> func, out int index)
		{
			int left = 0, right = list.Count; while (left < right) {
				int middle = (left + right) / 2;
				if (func(list[middle], item) <= 0)
					left = middle + 1;
				else right = middle;
			}
			index = left;
			return left > 0 && func(list[left - 1], item) == 0;
		}

		public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison)
		{
			int count = list.Count;
			for (int j = 1; j < count; j++) {
				T key = list[j];
				int i = j - 1;
				// The strict > keeps equal items in their original order, so the sort is stable;
				// at worst it makes O(n²) comparisons.
				for (; i >= 0 && comparison(list[i], key) > 0; i--) {
					list[i + 1] = list[i];
				}
				list[i + 1] = key;
			}
		}
		public static void InsertionSortBy<T, M>(this List<T> list, Func<T, M> func) where M : IComparable<M>
		{
			// func runs twice per comparison, once for each side.
			list.InsertionSort((x, y) => func(x).CompareTo(func(y)));
		}

		public static bool Include<T>(this IList<T> list, T value)
		{
			// A value is added only if it is absent, and the result says whether the list grew.
			if (list.Contains(value)) return false;
			list.Add(value); return true;
		}

		public static int FindIndex<T>(this IEnumerable<T> list, Func<T, bool> func)
		{
			int i = 0; foreach (T item in list) {
				if (func(item)) return i; i++;
			}
			return -1;
		}
		public static int FindIndex(this System.Collections.IEnumerable list, Func<object, bool> func)
		{
			int i = 0; foreach (object item in list) {
				if (func(item)) return i; i++;
			}
			return -1;
		}

		public static void AddRange<T>(this IList<T> list, IEnumerable<T> range)
		{
			foreach (T item in range) list.Add(item);
		}

		public static IEnumerable<T> Reversed<T>(this IList<T> list)
		{
			// This is lazy: items are read during enumeration, starting from the Count at that
			// moment and going down.
			for (int i = list.Count - 1; i >= 0; i--) yield return list[i];
		}
	}
}
