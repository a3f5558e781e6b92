/*
 * Round-trips a GPIDesc through a unique subkey of the current user's registry, checks that Clone
 * yields an independent copy, and checks how saving without a name and loading a missing key
 * behave; the subkey tree is removed afterwards.
 */
using System;
using Microsoft.Win32;
using SLIceHockeyRefereeNS;
using Xunit;

namespace SLIceHockeyReferee.Tests
{
    public class GPIDescTests
    {
        [Fact]
        public void SaveLoadAndClone()
        {
            // A fresh GUID per run keeps this key apart from real settings and from other runs.
            string subFolder = "Tests" + Guid.NewGuid().ToString("N");
            try
            {
                new GPIDesc { Name = "Goal lamp", OnUp = 0 }.Save(subFolder);

                GPIDesc loaded = new GPIDesc();
                loaded.Load(subFolder);
                Assert.Equal("Goal lamp", loaded.Name);
                Assert.Equal(0, loaded.OnUp);

                // Changing the source after cloning must not reach the clone, so Name is copied,
                // not shared.
                GPIDesc clone = (GPIDesc)loaded.Clone();
                loaded.Name = "Other";
                Assert.Equal("Goal lamp", clone.Name);
                Assert.Equal(0, clone.OnUp);

                // Saving a GPI without a name drops the stored name.
                new GPIDesc { OnUp = 0 }.Save(subFolder);
                GPIDesc unnamed = new GPIDesc();
                unnamed.Load(subFolder);
                Assert.Null(unnamed.Name);

                // A missing key leaves the values as they are.
                GPIDesc missing = new GPIDesc { Name = "Kept" };
                missing.Load(subFolder + "Missing");
                Assert.Equal("Kept", missing.Name);
                // OnUp keeps the value of a new GPIDesc, 1, because nothing was read.
                Assert.Equal(1, missing.OnUp);
            }
            finally
            {
                // Passing false means a key that was never created does not throw during cleanup.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\BelnoTia\\SLIceHockeyReferee\\" + subFolder, false);
            }
        }
    }
}
