/*
 * Writes a target with three named regions under HKLM, using a name with a fresh GUID suffix so
 * runs do not collide, and Dispose deletes that tree again. IOSettingsOfTarget finds the target by
 * that name, connects an SLTitleTarget to it and queries the ISLTitleIOSettings pointer that
 * clConvertFromCOM reads. The tests check that the names come out in registry order and then as an
 * empty string. They also check that taking the list again starts over from the first name.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SLTitleHelperLib;
using SubCOMClass;
using Xunit;

namespace SubCOMClass.Tests
{
    // The region names of a board target, read as FDMixer's FillHwVideoList reads them: the target's
    // ISLTitleIOSettings pointer goes to clConvertFromCOM, which hands the names out one by one.
    public class NamedRegionsTests : IDisposable
    {
        private const string Targets = @"Software\PrivaDor-Nsk\SLTitleHelper\Targets";
        private readonly string _name = "SubCOMClass test " + Guid.NewGuid().ToString("N");

        public NamedRegionsTests()
        {
            // The region subkeys are named 0, 1 and 2, which is the order in which the tests
            // expect the names back.
            using (RegistryKey t = Registry.LocalMachine.CreateSubKey(Targets + "\\" + _name))
            {
                t.SetValue("Name", _name);
                string[] regions = { "Cam 1", "Cam 2", "Full screen" };
                for (int i = 0; i < regions.Length; i++)
                    using (RegistryKey r = t.CreateSubKey("Regions\\" + i))
                    {
                        r.SetValue("Name", regions[i]);
                        // Every region gets the same input mapping, since the tests only read the
                        // names.
                        r.SetValue("VideoInputs", "SDI 1=1;SDI 2=2");
                    }
            }
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown if the tree is already missing.
            Registry.LocalMachine.DeleteSubKeyTree(Targets + "\\" + _name, false);
        }

        // The pointer FDMixer hands over: the connected target queried for ISLTitleIOSettings.
        private IntPtr IOSettingsOfTarget()
        {
            var mgr = new FDExtTitleTargetMgr_Class();
            int index = -1;
            // The index comes back through the ref parameter, which starts at -1.
            mgr.get_TargetIndexByName(0, _name, ref index);
            object board;
            mgr.get_TargetByIndex(index, out board);
            SLTitleTarget target = new SLTitleTargetClass();
            target.ConnectPearTarget(board);
            IntPtr unk = Marshal.GetIUnknownForObject(target);
            Guid iid = typeof(ISLTitleIOSettings).GUID;
            IntPtr settings;
            // 0 is S_OK, so the test stops here if the target does not expose the interface.
            Assert.Equal(0, Marshal.QueryInterface(unk, ref iid, out settings));
            return settings;
        }

        [Fact]
        public void NamesComeOutInTurnThenEmpty()
        {
            using (var convert = new clConvertFromCOM())
            {
                convert.GetNamedRegionsList(IOSettingsOfTarget());

                Assert.Equal(3, convert.RegCount);
                Assert.Equal("Cam 1", convert.GetNextName());
                Assert.Equal("Cam 2", convert.GetNextName());
                Assert.Equal("Full screen", convert.GetNextName());
                // After the last name the converter gives an empty string instead of throwing.
                Assert.Equal("", convert.GetNextName());
            }
        }

        [Fact]
        public void ListTakenAgainStartsFromTheFirstName()
        {
            using (var convert = new clConvertFromCOM())
            {
                IntPtr settings = IOSettingsOfTarget();
                convert.GetNamedRegionsList(settings);
                convert.GetNextName();
                convert.GetNextName();

                // The same pointer is used again after two reads. The count stays 3 rather than
                // adding to the earlier list, and reading restarts at the first name.
                convert.GetNamedRegionsList(settings);

                Assert.Equal(3, convert.RegCount);
                Assert.Equal("Cam 1", convert.GetNextName());
            }
        }
    }
}
