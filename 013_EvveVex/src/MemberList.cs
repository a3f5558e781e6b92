/*
 * Member storage kept sorted by name. MemberName pairs an EName with an item. MemberList inserts
 * each new pair at the position found by a binary search over names, and Match walks two such
 * sorted lists in step to pair entries with equal names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CommonLib;
using CommonLib.Collections;

namespace EvveVex
{
    public class MemberName<T>
    {
        protected EName _Name;
        protected T _Item;
        public MemberName(EName name, T item)
        {
            _Name = name;
            _Item = item;
        }
        public EName Name
        {
            get
            {
                return _Name;
            }
        }
        public T Item
        {
            get
            {
                return _Item;
            }
        }
    }
    public class MemberList<T> : ICollection<MemberName<T>>
    {
        protected List<MemberName<T>> List;
        public MemberList()
        {
            List = new List<MemberName<T>>();
        }
        public void Add(XName name, T item)
        {
            Add(new MemberName<T>(name, item));
        }
        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(MemberName<T> item)
        {
            int i;
            // No duplicate check is made, so a name added twice is stored twice.
            List.BinarySearchFirstKey(item.Name, (t, m) => EName.Compare(t.Name, m), out i);
            List.Insert(i, item);
        }

        public void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// MemberName does not override Equals, so Contains and Remove match only the same
        /// instance, not an entry with an equal name.
        /// </summary>
        public bool Contains(MemberName<T> item)
        {
            return List.Contains(item);
        }

        public void CopyTo(MemberName<T>[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return List.GetEnumerator();
        }
        public IEnumerator<MemberName<T>> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        public bool Remove(MemberName<T> item)
        {
            return List.Remove(item);
        }

        /// <summary>
        /// Both lists must be sorted in the same EName order for this single forward pass to find
        /// every pair. For each incoming entry, the cursor skips own members with smaller names; an
        /// equal name calls action(own, incoming), and a larger own name leaves the incoming entry
        /// unmatched. For example, own [a,c] against incoming [a,b,c] pairs a and c and skips b.
        /// The cursor stays on a matched member, and the loop returns once own members run out.
        /// </summary>
        public void Match(IEnumerable<MemberName<T>> list, Action<T, T> action)
        {
            if (List.Count == 0) return;
            int li = 0, comp;
            MemberName<T> member = List[li];

            foreach (var item in list)
            {
                while (true)
                {
                    comp = EName.Compare(member.Name, item.Name);
                    if (comp < 0)
                    {
                        li++;
                        if (li >= List.Count) return;
                        member = List[li];
                        continue;
                    }
                    if (comp == 0) action(member.Item, item.Item);
                    break;
                }
            }
        }
    }
}
