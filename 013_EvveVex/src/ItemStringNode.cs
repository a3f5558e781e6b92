/*
 * List variants that also keep a typed reference to their parent. NodeItemList records the parent
 * as TParent whenever SetParent runs, and the reference is null when the parent is of another
 * type. The match and merge variants change how SetFrom copies items, and NodeItem holds no
 * children.
 */
namespace EvveVex
{
    public class NodeItemList<TParent, T> : ItemList<T> where TParent : class where T : class, IItem, new()
    {
        protected TParent _Parent;
        public TParent Parent
        {
            get
            {
                return _Parent;
            }
        }
        protected override void SetParentImpl(IParentNotify parent)
        {
            base.SetParentImpl(parent);
            _Parent = parent as TParent;
        }
    }
    public class NodeItemMatchList<TParent, T> : NodeItemList<TParent, T> where TParent : class where T : class, IItem, new()
    {
        protected override void SetItemsFrom(IItem item)
        {
            MatchItemsFrom(item);
        }
    }
    public class NodeItemMergeList<TParent, T> : NodeItemList<TParent, T> where TParent : class where T : class, IItem, new()
    {
        protected override void SetItemsFrom(IItem item)
        {
            MergeItemsFrom(item);
        }
    }
    public class NodeItem<TParent> : NodeItemList<TParent, ItemDummy> where TParent : class
    {
    }
}
