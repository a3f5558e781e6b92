/*
 * Round-trips a module of typed setting items through SaveFileXml partitions and through the
 * chunk-string file format, comparing every value with AssertSame. MakeModule packs in text that
 * needs escaping in either format: XML markup, quotes, a newline and backticks. Further tests
 * check that a missing file leaves an added item's values alone and that broken input is reported
 * through an out exception.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EvveVex.Tests
{
    /// <summary>
    /// Module whose AutoInit fields give AssertSame a double, an array, a translatable text and a
    /// nullable int to compare after loading.
    /// </summary>
    public class SavedModule : SaveItemList<Setting>
    {
        [AutoInit] public Item<double> Ratio;
        [AutoInit] public ItemArray<double> Widths;
        [AutoInit] public Item<TransString> Title;
        [AutoInit] public ItemNullable<int> Limit;
    }

    public class SaveLoadTests : IDisposable
    {
        /// <summary>
        /// Unique per test class instance; Dispose deletes it together with all its subfolders.
        /// </summary>
        readonly string Folder = Path.Combine(Path.GetTempPath(), "EvveVexTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }

        static SavedModule MakeModule()
        {
            var m = new SavedModule { Str = "Module" };
            m.Ratio.Val = 0.1;
            m.Widths.Val = new[] { 1.5, 250, -3 };
            m.Title.Val = "#Editor";
            m.Limit.Val = 42;
            // Str mixes a comma, XML markup, an ampersand and quotes, to test the escaping of
            // names.
            var s = new Setting { Str = "first, with <xml> & \"quotes\"" };
            s.Count.Val = 7;
            // A real newline next to a literal backtick sequence, to check that the escaping of
            // one is not confused with the other.
            s.Name.Val = "line1\nline2`n3i";
            m.Add(s);
            // The second setting leaves Name unset, so AssertSame can check that null comes back
            // as null.
            m.Add(new Setting { Str = "second" });
            m.Comment = "a comment";
            return m;
        }

        static void AssertSame(SavedModule m)
        {
            Assert.Equal(0.1, m.Ratio.Val);
            Assert.Equal(new[] { 1.5, 250, -3 }, m.Widths.Val);
            Assert.Equal("Editor", m.Title.Val.Default);
            Assert.Equal("Editor", m.Title.Val.Key);
            Assert.Equal(42, m.Limit.Val);
            Assert.Equal(new[] { "first, with <xml> & \"quotes\"", "second" }, m.Select(t => t.Str));
            Assert.Equal(7, m[0].Count.Val);
            Assert.Equal("line1\nline2`n3i", m[0].Name.Val);
            Assert.Null(m[1].Name.Val);
        }

        [Fact]
        public void SaveFileXmlRoundTripThroughPartitions()
        {
            // The "sub" folder does not exist yet; the assert after Save shows the file is created
            // along with its folder.
            var file = Path.Combine(Folder, "sub", "SaveData.xml");
            var save = new SaveFileXml(file);
            save.GetPartition("Assembly").Add(MakeModule());
            // WasException is passed as the failure message.
            Assert.True(save.Save(), save.WasException?.ToString());
            Assert.True(File.Exists(file));

            var load = new SaveFileXml(file);
            Assert.True(load.Load());
            // The new module gets the same Str as the saved one before it is added; after Add it
            // holds the loaded values.
            var m = new SavedModule { Str = "Module" };
            load.GetPartition("Assembly").Add(m);

            AssertSame(m);
        }

        [Fact]
        public void PartitionKeepsItemsDefaultsWhenNothingWasSaved()
        {
            var load = new SaveFileXml(Path.Combine(Folder, "missing.xml"));
            // For a missing file, Load returns false and keeps the exception.
            Assert.False(load.Load());
            Assert.NotNull(load.WasException);
            var m = new SavedModule { Str = "Module" };
            m.Ratio.Val = 3;
            load.GetPartition("Assembly").Add(m);
            // The value set before Add stays, because no data was loaded for the partition.
            Assert.Equal(3, m.Ratio.Val);
        }

        [Fact]
        public void ChunkStringRoundTripThroughAFile()
        {
            var file = Path.Combine(Folder, "a", "items.chunk");
            Exception x;
            Assert.True(ItemToChunkString.SaveCreateFolder(MakeModule(), file, out x), x?.ToString());
            // No Str is set here; the assert below shows that Load restores it from the file.
            var m = new SavedModule();
            Assert.True(ItemToChunkString.Load(m, file, out x), x?.ToString());
            AssertSame(m);
            Assert.Equal("Module", m.Str);
        }

        [Fact]
        public void BrokenInputIsReportedNotThrown()
        {
            Exception x;
            ItemCarry carry;
            // A backtick followed by an unexpected sequence is rejected, with an ArgumentException
            // returned through x.
            Assert.False(ItemToChunkString.Parse("abc`5x", out carry, out x));
            Assert.IsType<ArgumentException>(x);
            Assert.False(ItemToXml.Parse("<item", out carry, out x));
            Assert.NotNull(x);
        }
    }
}
