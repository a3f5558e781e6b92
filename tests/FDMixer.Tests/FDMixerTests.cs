/*
 * Tests two pure helpers and one device wrapper: ConvertTime's conversions between frames,
 * milliseconds and seconds at a set frame rate, clMovieFile's FourCC conversions, and
 * clGPIObject's change detection over a GPI whose type and state live in a registry key the test
 * writes. The GPI test drives state changes by rewriting the State value, and the key is removed
 * in finally.
 */
using System;
using FDMixer;
using Microsoft.Win32;
using SLGPISERVERDLib;
using Xunit;

namespace FDMixer.Tests
{
    /// <summary>
    /// FDMixer's classes that hold no WPF type (WPF does not run under Mono).
    /// </summary>
    public class FDMixerTests
    {
        [Fact]
        public void ConvertTime_FramesMillisecondsAndSeconds_TruncateAtTheFrameRate()
        {
            // FrameRate is static, so it is restored in finally for the other tests.
            double old = ConvertTime.FrameRate;
            try
            {
                ConvertTime.FrameRate = 25;
                // 30 frames at 25 fps last 1.2 s, which is 1200 ms; with a rate of 29.97 passed
                // in, 30 frames last 1001 ms.
                Assert.Equal(1200UL, ConvertTime.GetMsCount(30));
                Assert.Equal(1001UL, ConvertTime.GetMsCount(30, 29.97));
                // Results are truncated: 1999 ms at 25 fps is 49.975 frames, giving 49; 1.5 s is
                // 37.5 frames, giving 37.
                Assert.Equal(49UL, ConvertTime.GetShotsCount(1999UL));
                Assert.Equal(37UL, ConvertTime.GetShotsCount(1.5));
                // 10 frames at 25 fps last 0.4 s.
                Assert.Equal(0.4, ConvertTime.GetSeconds(10));
            }
            finally { ConvertTime.FrameRate = old; }
        }

        [Fact]
        public void FourCC_StringAndCodeConvertBothWays_LowByteFirst()
        {
            // The first character goes to the lowest byte of the code.
            uint code = clMovieFile.String_to_FourCC("DVSD");
            Assert.Equal(0x44535644u, code);
            Assert.Equal("DVSD", clMovieFile.FourCC_to_String(code));
            // Zero gives four NUL characters, not an empty string.
            Assert.Equal("\0\0\0\0", clMovieFile.FourCC_to_String(0));
        }

        [Fact]
        public void GpiInput_EachChangeIsReportedOnce_WithTheLevelItLeft()
        {
            // Registry key of a GPI named "fdmixer-test": Type marks it as a GPIO input, and State
            // holds its level, starting at 0.
            const string root = @"Software\PrivaDor-Nsk\SLGPIServer\GPIs\fdmixer-test";
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(root))
            {
                k.SetValue("Type", (int)CGPITypes.CGPI_GPIO_INPUT, RegistryValueKind.DWord);
                k.SetValue("State", 0, RegistryValueKind.DWord);
            }
            try
            {
                object o;
                // The manager creates the GPI by the key's name; it comes back as an object and is
                // cast to SLGPI.
                new SLGPIMgrClass().CreateGPIByName("fdmixer-test", out o);
                var gpi = new SLGPILibrary.clGPIObject() { Name = "fdmixer-test", GPI = o as SLGPI };
                // GetStats reads the starting level, so no change is reported yet.
                gpi.GetStats();
                Assert.False(gpi.IsStateChanged);

                SetState(root, 1);
                Assert.True(gpi.IsStateChanged);
                Assert.Equal(1, gpi.CurrentStateUp);
                // Reading IsStateChanged consumes the change, so the second read is false.
                Assert.False(gpi.IsStateChanged);

                // the fall is a change too, seen with the level down (the tick then presses nothing)
                SetState(root, 0);
                Assert.True(gpi.IsStateChanged);
                Assert.Equal(0, gpi.CurrentStateUp);
                // One rise and one fall are counted.
                Assert.Equal(1, gpi.CountUp);
                Assert.Equal(1, gpi.CountDown);
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(root, false); }
        }

        /// <summary>
        /// Opens or creates the key and rewrites its State value.
        /// </summary>
        static void SetState(string key, int state)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue("State", state, RegistryValueKind.DWord);
        }
    }
}
