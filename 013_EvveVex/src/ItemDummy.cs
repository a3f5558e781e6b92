/*
 * An item with no content: counts are zero, Str and Comment read null, both sequences are empty,
 * and the setters, SetParent and SetFrom do nothing.
 */
using System;
using System.Collections.Generic;

namespace EvveVex
{
    public class ItemDummy : IItem
    {
        public ItemDummy()
        {
            // Creating an instance always throws, so a list typed with this class must never build
            // elements. ItemList checks for this type, reports itself read-only and skips copying
            // items in SetFrom.
            throw new NotImplementedException("Dummy item construction");
        }

        public int HashCode
        {
            get
            {
                return 0;
            }
        }

        public string Str
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public void SetParent(IParentNotify IParentNotify)
        {
        }

        public int MembersCount
        {
            get
            {
                return 0;
            }
        }

        public IEnumerable<MemberName<IItem>> GetMembers()
        {
            yield break;
        }

        public int ItemsCount
        {
            get
            {
                return 0;
            }
        }

        public IEnumerable<IItem> GetItems()
        {
            yield break;
        }

        public void SetFrom(IItem item)
        {
        }

        public string Comment
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
    }
}
