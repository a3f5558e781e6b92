/*
 * A tree node that holds named members and an ordered list of child elements of type T, and passes
 * change notifications up to its parent. Each public list mutation runs a protected virtual step
 * that updates storage and each child's parent link, then calls Changed. Changed runs any local
 * ChangedList actions and then either forwards to the parent or, while notification is suspended,
 * records that a change happened. SetFrom copies another IItem's string, members and items with
 * notification suspended, so the parent sees at most one notification for the whole copy.
 * Subclasses override SetItemsFrom to replace, match or merge children.
 */
using CommonLib;
using CommonLib.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex
{
    public class ItemList<T> : AutoHashString, IItem, IParentNotify, IList<T> where T : class, IItem, new()
    {
        /// <summary>
        /// Receives change notifications and is set through SetParent. It is null at the root,
        /// where NotifyChange then does nothing.
        /// </summary>
        protected IParentNotify _ParentNotify;
        /// <summary>
        /// _NotifyEnabled gates forwarding to the parent. _NotifyRaised remembers a change that
        /// arrived while forwarding was off, so that SetNotify(true) can send it once.
        /// </summary>
        protected bool _NotifyEnabled;
        protected bool _NotifyRaised;
        /// <summary>
        /// True when T is ItemDummy, so the list carries no children. IsReadOnly returns this flag
        /// and SetFrom skips items when it is set.
        /// </summary>
        protected bool _Dummy;
        /// <summary>
        /// Created on first access through ChangedList, so nodes without listeners have no action
        /// list.
        /// </summary>
        protected ActionList _ChangedList;

        /// <summary>
        /// Named child nodes, which MemberList.Add keeps sorted by name. Entries arrive through
        /// InitializeField below.
        /// </summary>
        [AutoInit]
        protected MemberList<IItem> _Members;

        [AutoInit]
        protected List<T> _Items;

        protected string _Comment;

        public ItemList()
        {
            _Dummy = typeof(T) == typeof(ItemDummy);
            _NotifyEnabled = true;
        }

        /// <summary>
        /// Override hook that receives a field name and value. Only IItem values become members,
        /// and each is linked to this node so that its changes bubble up here.
        /// </summary>
        protected override void InitializeField(string name, object value)
        {
            CastExtensions.DoIf<IItem>(value, t => AddMember(name, t));
        }
        protected void AddMember(string name, IItem item)
        {
            _Members.Add(name, item);
            item.SetParent(this);
        }
        void IParentNotify.Changed()
        {
            Changed();
        }
        public ActionList ChangedList
        {
            get
            {
                if (_ChangedList == null)
                    _ChangedList = new ActionList();
                return _ChangedList;
            }
        }
        /// <summary>
        /// Local ChangedList actions run on every change, even while forwarding is suspended. Only
        /// the call to the parent is deferred.
        /// </summary>
        public void Changed()
        {
            if (_ChangedList != null)
                _ChangedList.Invoke();
            if (_NotifyEnabled)
                NotifyChange();
            else
                _NotifyRaised = true;
        }
        /// <summary>
        /// Returns the previous flag so callers can restore it, as SetFrom does. Enabling with a
        /// pending change sends one notification and clears the mark; for example, three Changed
        /// calls while disabled produce a single parent call on re-enable.
        /// </summary>
        public bool SetNotify(bool enable)
        {
            bool o = _NotifyEnabled;
            _NotifyEnabled = enable;
            if (_NotifyEnabled && _NotifyRaised)
            {
                NotifyChange();
                _NotifyRaised = false;
            }
            return o;
        }
        protected virtual void NotifyChange()
        {
            if (_ParentNotify != null)
                _ParentNotify.Changed();
        }
        public int Count
        {
            get
            {
                return _Items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _Dummy;
            }
        }

        public T this[int index]
        {
            get
            {
                return _Items[index];
            }
            set
            {
                SetItem(index, value);
                Changed();
            }
        }

        public void Add(T item)
        {
            InsertItem(_Items.Count, item);
            Changed();
        }

        public void Clear()
        {
            ClearItems();
            Changed();
        }

        public bool Contains(T item)
        {
            return _Items.Contains(item);
        }

        public void CopyTo(T[] array, int index)
        {
            _Items.CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Items.GetEnumerator();
        }
        public IEnumerator<T> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return _Items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            InsertItem(index, item);
            Changed();
        }

        /// <summary>
        /// Removes only the first equal element, and RemoveAt then unlinks it and notifies. When
        /// the element is absent, the method returns false and raises no change.
        /// </summary>
        public bool Remove(T item)
        {
            int i = _Items.IndexOf(item);
            if (i < 0)
                return false;

            RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index)
        {
            RemoveItem(index);
            Changed();
        }
        public void Move(int oldindex, int newindex)
        {
            MoveItem(oldindex, newindex);
            Changed();
        }

        /// <summary>
        /// The protected steps change only storage and parent links. The public callers raise
        /// Changed afterwards, so notifying is their job and not the overrides' job.
        /// </summary>
        protected virtual void SetItem(int index, T item)
        {
            // The old child is unlinked before it is replaced, so it no longer reports changes to
            // this node.
            _Items[index].SetParent(null);
            _Items[index] = item;
            item.SetParent(this);
        }
        protected virtual void InsertItem(int index, T item)
        {
            _Items.Insert(index, item);
            item.SetParent(this);
        }
        protected virtual void ClearItems()
        {
            foreach (T t in this)
                t.SetParent(null);
            _Items.Clear();
        }
        protected virtual void RemoveItem(int index)
        {
            _Items[index].SetParent(null);
            _Items.RemoveAt(index);
        }
        /// <summary>
        /// A move leaves parent links untouched. newindex counts positions after the removal:
        /// moving 0 to 2 in [a,b,c] gives [b,c,a].
        /// </summary>
        protected virtual void MoveItem(int oldindex, int newindex)
        {
            T t = _Items[oldindex];
            _Items.RemoveAt(oldindex);
            _Items.Insert(newindex, t);
        }

        public void SetParent(IParentNotify parent)
        {
            SetParentImpl(parent);
        }

        public int MembersCount
        {
            get
            {
                return _Members.Count;
            }
        }

        public IEnumerable<MemberName<IItem>> GetMembers()
        {
            return _Members;
        }

        public int ItemsCount
        {
            get
            {
                return _Items.Count;
            }
        }

        public IEnumerable<IItem> GetItems()
        {
            // Exposes the children as IItem so serializers can walk any list without knowing T.
            return _Items.Cast<IItem>();
        }

        /// <summary>
        /// Without suspension, every SetStr and child update inside the copy would notify the
        /// parent separately. Here they collapse into at most one notification when the previous
        /// setting is restored.
        /// </summary>
        public void SetFrom(IItem item)
        {
            var notify = SetNotify(false);
            SetStrFrom(item);
            SetMembersFrom(item);
            if (!_Dummy)
                SetItemsFrom(item);
            SetNotify(notify);
        }

        public string Comment
        {
            get
            {
                return _Comment;
            }
            set
            {
                _Comment = value;
            }
        }

        /// <summary>
        /// Each SetStr call reports a change after the base class stores the text.
        /// </summary>
        protected override void SetStr(string value)
        {
            base.SetStr(value);
            Changed();
        }
        protected virtual void SetParentImpl(IParentNotify parent)
        {
            _ParentNotify = parent;
        }
        protected virtual void SetStrFrom(IItem item)
        {
            SetStr(item.Str);
        }
        /// <summary>
        /// Copies into existing members whose names also appear in the source. Names present on
        /// only one side are ignored, and no member is added.
        /// </summary>
        protected virtual void SetMembersFrom(IItem item)
        {
            if (item.MembersCount > 0)
                _Members.Match(item.GetMembers(), (a, b) => a.SetFrom(b));
        }
        /// <summary>
        /// The default behaviour replaces the children: the current ones are unlinked and dropped,
        /// then each source child is copied into a fresh T. InsertItem is used instead of Add so
        /// that no per-item Changed is raised.
        /// </summary>
        protected virtual void SetItemsFrom(IItem item)
        {
            ClearItems();
            foreach (IItem t in item.GetItems())
                InsertItem(Count, NewItemFrom(t));
        }
        /// <summary>
        /// T needs a public parameterless constructor. The new element takes all its content from
        /// the source through SetFrom.
        /// </summary>
        protected virtual T NewItemFrom(IItem item)
        {
            T i = new T();
            i.SetFrom(item);
            return i;
        }
        /// <summary>
        /// Existing children receive data from the source children they are paired with by the
        /// Match extension, through SetFrom. This variant does nothing with unpaired source
        /// children.
        /// </summary>
        public void MatchItemsFrom(IItem item)
        {
            this.Match(item.GetItems(), (t, f) => t.SetFrom(f));
        }
        /// <summary>
        /// Like MatchItemsFrom, but each source child left unpaired is appended as a new element at
        /// the end.
        /// </summary>
        public void MergeItemsFrom(IItem item)
        {
            List<IItem> notfound;
            this.Match(item.GetItems(), (t, f) => t.SetFrom(f), out notfound);
            foreach (IItem f in notfound)
                InsertItem(Count, NewItemFrom(f));
        }
        /// <summary>
        /// The candidate is fully copied before check runs, so check sees its final content.
        /// Rejected candidates are discarded and never linked as children.
        /// </summary>
        public void MergeItemsFrom(IItem item, Func<T, bool> check)
        {
            List<IItem> notfound;
            this.Match(item.GetItems(), (t, f) => t.SetFrom(f), out notfound);
            foreach (IItem f in notfound)
            {
                var nf = NewItemFrom(f);
                if (check(nf))
                    InsertItem(Count, nf);
            }
        }


        /// <summary>
        /// Renders the node with ItemToXml for inspection.
        /// </summary>
        public string XmlDebugString
        {
            get
            {
                return ItemToXml.ToXmlString(this);
            }
        }
    }
}
