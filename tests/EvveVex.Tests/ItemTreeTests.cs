/*
 * Tests an item tree: change notices that climb from deep members and list elements to the top,
 * SetFrom copies between lists that merge by Str, match by Str or replace everything, a carry copy
 * that drops empty members, range clamping and binary searches for equal keys. Setting, Settings
 * and SettingsMatch are small item types declared here only for these tests. Test parallelization
 * is off for the assembly, so the tests run one at a time.
 */
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvveVex.Tests
{
    public class Setting : Item
    {
        /// <summary>
        /// The tests read these AutoInit members without ever assigning them, so they must exist as
        /// soon as a Setting is made.
        /// </summary>
        [AutoInit] public Item<int> Count;
        [AutoInit] public ItemString Name;
    }

    public class Settings : ItemMergeList<Setting>
    {
        [AutoInit] public Item<bool> Enabled;
        [AutoInit] public Setting Main;
    }

    public class SettingsMatch : ItemMatchList<Setting> { }

    public class ItemTreeTests
    {
        /// <summary>
        /// Str is the key that the merge and match lists use to pair source items with target
        /// items.
        /// </summary>
        static Setting Make(string str, int count)
        {
            var s = new Setting { Str = str };
            s.Count.Val = count;
            return s;
        }

        [Fact]
        public void ChangeOfADeepMemberBubblesToTheTop()
        {
            var top = new Settings();
            var item = Make("a", 1);
            top.Add(item);
            int changes = 0;
            // The tests check only for more than zero, because one assignment may raise several
            // notices.
            top.ChangedList.Add(() => changes++);

            top.Main.Count.Val = 5;
            Assert.True(changes > 0);
            changes = 0;
            // item is a list element, not a member field, so this checks that list elements report
            // upward too.
            item.Name.Val = "x";
            Assert.True(changes > 0);

            // a removed item no longer reports to its old parent
            top.Remove(item);
            changes = 0;
            item.Count.Val = 7;
            Assert.Equal(0, changes);
        }

        [Fact]
        public void SetFromCollapsesChangesIntoOneNotification()
        {
            var source = new Settings();
            source.Enabled.Val = true;
            source.Main.Count.Val = 3;
            source.Add(Make("a", 1));
            var target = new Settings();
            var parent = new Settings();
            parent.Add(new Setting());
            int changes = 0;
            parent.ChangedList.Add(() => changes++);
            // changes counts only at the parent, so the expected 1 means the whole copy (Enabled,
            // Main.Count and the new element) reached the parent as one notice.
            target.SetParent(parent);

            target.SetFrom(source);

            Assert.Equal(1, changes);
            Assert.True(target.Enabled.Val);
            Assert.Equal(3, target.Main.Count.Val);
        }

        [Fact]
        public void MergeUpdatesByNameAndAppendsNewItems()
        {
            var target = new Settings();
            var a = Make("a", 1);
            target.Add(a);
            target.Add(Make("b", 2));
            var source = new Settings();
            source.Add(Make("b", 20));
            source.Add(Make("c", 30));

            target.SetFrom(source);

            // target a,b and source b,c: b is updated in place to 20, c is appended with 30, and a
            // is kept as the same object with 1.
            Assert.Equal(new[] { "a", "b", "c" }, target.Select(t => t.Str));
            Assert.Same(a, target[0]);
            Assert.Equal(new[] { 1, 20, 30 }, target.Select(t => t.Count.Val));
        }

        [Fact]
        public void MatchUpdatesOnlyExistingItems()
        {
            var target = new SettingsMatch();
            target.Add(Make("a", 1));
            var source = new SettingsMatch();
            source.Add(Make("a", 10));
            source.Add(Make("z", 99));

            target.SetFrom(source);

            // z has no match in the target, so it is dropped, and the one remaining item takes a's
            // count of 10 from the source.
            Assert.Equal(10, Assert.Single(target).Count.Val);
        }

        [Fact]
        public void PlainListCopyReplacesItems()
        {
            var target = new ItemList<Setting>();
            target.Add(Make("old", 1));
            var source = new ItemList<Setting>();
            source.Add(Make("new", 2));

            target.SetFrom(source);

            // A plain list keeps no old elements; the target ends with just the source's item and
            // its count.
            Assert.Equal("new", Assert.Single(target).Str);
            Assert.Equal(2, target[0].Count.Val);
        }

        [Fact]
        public void CarryCopyLeavesOutEmptyMembers()
        {
            var s = new WithCarry();
            s.Full.FindOrCreateMember("x").Str = "1";
            var carry = new ItemCarry();

            carry.SetFrom(s);

            // Empty never had a member set, so only Full appears in the carry.
            Assert.Equal(new[] { "Full" }, carry.GetMembers().Select(t => t.Name.String));
        }

        public class WithCarry : Item
        {
            [AutoInit] public ItemCarryNE Empty;
            [AutoInit] public ItemCarryNE Full;
        }

        [Fact]
        public void RangeItemKeepsValuesInsideItsLimits()
        {
            var r = new ItemRange<double>();
            r.SetRange(5, 1, 10);
            r.Val = 50;
            // After SetRange(5, 1, 10), 50 is held at 10 and "-3" at 1, so 1 and 10 act as the
            // limits.
            Assert.Equal(10, r.Val);
            r.Str = "-3";
            Assert.Equal(1, r.Val);
            // a maximum below the minimum is raised to it
            r.SetRange(5, 3);
            Assert.Equal(5, r.Val);
        }

        [Fact]
        public void KeySearchesFindTheFirstAndPastTheLastEqualKey()
        {
            var list = new System.Collections.Generic.List<int> { 1, 2, 2, 3 };
            int index;
            // In 1,2,2,3 the first 2 sits at index 1; the last-key search returns 3, one past the
            // last 2 at index 2.
            Assert.True(list.BinarySearchFirstKey(2, (t, m) => t.CompareTo(m), out index));
            Assert.Equal(1, index);
            Assert.True(list.BinarySearchLastKey(2, (t, m) => t.CompareTo(m), out index));
            Assert.Equal(3, index);
        }
    }
}
