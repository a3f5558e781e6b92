/*
 * Three list variants: the match and merge lists route SetFrom's item copying through
 * MatchItemsFrom or MergeItemsFrom, and Item is a list that never holds children.
 */
namespace EvveVex
{
    public class ItemMatchList<T> : ItemList<T> where T : class, IItem, new()
    {
        protected override void SetItemsFrom(IItem item)
        {
            MatchItemsFrom(item);
        }
    }
    public class ItemMergeList<T> : ItemList<T> where T : class, IItem, new()
    {
        protected override void SetItemsFrom(IItem item)
        {
            MergeItemsFrom(item);
        }
    }
    public class Item : ItemList<ItemDummy>
    {
    }
}
