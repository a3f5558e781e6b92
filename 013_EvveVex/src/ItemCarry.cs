/*
 * Holds saved settings as an ItemCarry tree and ties live ISaveItem objects to nodes of it.
 * SavePartition groups proxies and child partitions under one carry node. Its Add applies stored
 * values to an item, and its SaveData walks child partitions and then proxies, having each item
 * save and copying it back into its carry. SaveFile adds loading and writing of the root carry,
 * and SaveFileXml does this with ItemToXml. Load replaces Carry, so it has to run before
 * GetPartition or Add read from it.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex
{
	public class ItemCarry : ItemList<ItemCarry>
	{
		public ItemCarry()
		{
			_NotifyEnabled = false;
		}
		public ItemCarry(string value)
			:this()
		{
			SetStr(value);
		}

		protected override void SetMembersFrom(IItem item)
		{
			_Comment = item.Comment;
			_Members.Clear();
			// Members whose item is INotCarry and reports NotCarry are dropped; every other member
			// is copied through NewItemFrom.
			foreach (MemberName<IItem> kv in item.GetMembers())
			{
				INotCarry cary = kv.Item as INotCarry;
				if (cary == null || !cary.NotCarry) 
					_Members.Add(kv.Name, NewItemFrom(kv.Item)); 
			}
		}
		
		public ItemCarry FindOrCreateMember(string name)
		{
			// The match below compares references, not text, so it depends on the name conversion
			// giving the same instance for equal names.
			EName ename = (EName)(XName)name;
			foreach (MemberName<IItem> item in _Members)
				if ((object)item.Name == (object)ename) return (ItemCarry)item.Item;
			var ret = new ItemCarry();
			_Members.Add(name, ret);
			return ret;
		}
	}

	public class ItemCarryNE : ItemCarry, INotCarry
	{
		public ItemCarryNE()
		{
		}
		public bool NotCarry
		{
			get
			{
				// This is true only for a node with no string, no items and no members, and a
				// parent's SetMembersFrom then skips that node.
				return
					Str == null &&
					this.Count == 0 &&
					_Members.Count == 0;
			}
		}
	}

	public class SaveItemList<T> : ItemList<T>, ISaveItem  // dummy item entrance
		where T : class, IItem, new()
	{
		public SaveItemList()
		{
		}

		public void SaveData() { SaveDataImpl(); }
		protected virtual void SaveDataImpl()
		{
			// Only items that implement ISaveItem are visited.
			foreach (ISaveItem item in this.GetAll().OfType<ISaveItem>()) item.SaveData();
		}
		public void ApplyData() { ApplyDataImpl(); }
		protected virtual void ApplyDataImpl()
		{
			foreach (ISaveItem item in this.GetAll().OfType<ISaveItem>()) item.ApplyData();
		}
	}
	public class SaveItemMatchList<T> : SaveItemList<T>
		where T : class, IItem, new()
	{
		protected override void SetItemsFrom(IItem item)
		{
			MatchItemsFrom(item);
		}
	}
	public class SaveItemMergeList<T> : SaveItemList<T>
		where T : class, IItem, new()
	{
		protected override void SetItemsFrom(IItem item)
		{
			MergeItemsFrom(item);
		}
	}
	public class SaveItem : SaveItemList<ItemDummy>
	{
		public SaveItem()
		{
		}
	}

	public class CarryProxy
	{
		public ItemCarry Carry;
		public ISaveItem Item;
		public void SaveData()
		{
			// The item saves first so that the carry copies its fresh values.
			Item.SaveData(); Carry.SetFrom(Item);
		}
	}  
	public class SavePartition : AutoHashString  // support orderly augmentation
	{
		[AutoInit]
		public List<SavePartition> Partitions;
		[AutoInit]
		public List<CarryProxy> Proxies;
		public ItemCarry Carry;
		public SavePartition( ItemCarry carry )
		{
			Carry = carry;
		}
		public void SaveData()
		{
			// Child partitions save before this partition's own proxies.
			foreach (SavePartition partition in Partitions) partition.SaveData();
			foreach (CarryProxy proxy in Proxies) proxy.SaveData();
		}
		public SavePartition GetPartition(string name)
		{
			SavePartition ret;
			if (!Partitions.Find(name, out ret)) {
				ret = new SavePartition( Carry.FindOrCreate( name ) ) { Str = name }; Partitions.Add(ret);
			}
			return ret;
		}
		public void Add(ISaveItem item)
		{
			ItemCarry carry;
			// SetFrom runs only when FindOrCreate returns true, but ApplyData runs in every case,
			// after the proxy is registered.
			if (Carry.FindOrCreate(item.Str, out carry)) item.SetFrom(carry);
			Proxies.Add(new CarryProxy { Carry = carry, Item = item });
			item.ApplyData();
		}
		public void Remove(ISaveItem item)
		{
			int index = Proxies.FindIndex(t => t.Item == item);
			if (index < 0) return;
			// The proxy saves into its carry before it is dropped, so the removed item's final
			// state is kept; items that were never added are ignored.
			Proxies[index].SaveData();
			Proxies.RemoveAt(index);
		}
	}
	public abstract class SaveFile : SavePartition
	{
		public string FileName;
		public Exception WasException;
		public SaveFile(string filename)
			:base(new ItemCarry())
		{
			FileName = filename;
		}
		protected abstract void LoadOverride();
		protected abstract void SaveOverride();
		public bool Load()
		{
			try {
				LoadOverride(); return true;
			}
			catch (Exception ex) {
				// Any failure is stored, and Carry is replaced by an empty one, so later lookups
				// start from nothing.
				WasException = ex; Carry = new ItemCarry();
			}
			return false;
		}
		public bool Save()
		{
			// SaveData sits outside the try, so its exceptions reach the caller; only failures in
			// SaveOverride are stored in WasException.
			SaveData();
			try {
				SaveOverride(); return true;
			}
			catch (Exception ex) {
				WasException = ex;
			}
			return false;
		}
		protected void CreateSaveFolder()
		{
			string path = System.IO.Path.GetDirectoryName(FileName);
			if (!System.IO.Directory.Exists(path))
				System.IO.Directory.CreateDirectory(path);
		}
	}
	public class SaveFileXml : SaveFile
	{
		public SaveFileXml(string filename)
			:base( filename )
		{
		}
		protected override void LoadOverride()
		{
			Carry = ItemToXml.Load(FileName);
		}
		protected override void SaveOverride()
		{
			CreateSaveFolder(); ItemToXml.SaveWriteThrough( Carry, FileName );
		}
	}
}
