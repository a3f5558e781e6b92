/*
 * Checks that clHotKey's sKeys text parses into modifier flags and keys and writes back the same
 * text, including after a copy.
 */
using System.Windows.Input;
using MivaRia;
using Xunit;

namespace MivaRia.Tests
{
    // clHotKey's text form is what FDMixer saves in its configuration and shows in its dialogs.
    public class HotKeyTests
    {
        [Fact]
        public void TextWithModifiersRoundTrips()
        {
            var hk = new clHotKey { sKeys = "Control+Shift+F5" };

            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, hk.ModKeys);
            Assert.Equal(Key.F5, Assert.Single(hk.HotKeys));
            Assert.Equal("Control+Shift+F5", hk.sKeys);
            // The copy constructor gives the same text as the original.
            Assert.Equal("Control+Shift+F5", new clHotKey(hk).sKeys);
        }

        [Fact]
        public void NewTextReplacesOldKeysAndPlainKeyHasNoLeadingPlus()
        {
            var hk = new clHotKey { sKeys = "Alt+F2" };
            // Assigning new text replaces the earlier Alt+F2 instead of adding to it.
            hk.sKeys = "F1";

            Assert.Equal(ModifierKeys.None, hk.ModKeys);
            Assert.Equal(1, hk.Count);
            // With no modifiers the text is only the key name.
            Assert.Equal("F1", hk.sKeys);
        }
    }
}
