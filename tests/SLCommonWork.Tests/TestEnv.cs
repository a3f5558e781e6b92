/*
 * Isolates the tests' registry and scratch files under one temporary root, which is wiped and
 * recreated once per test run before any test touches the registry.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SLCommonWork.Tests
{
    /// <summary>
    /// Gives the tests their own registry (MONO_REGISTRY_PATH) and files, set before the first
    /// registry use.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "SLCommonWorkTests");

        static TestEnv()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        /// <summary>
        /// Calling this runs the static constructor if it has not run yet, so the registry path is
        /// set before first use.
        /// </summary>
        public static void Init()
        {
        }

        public static string NewDir(string name)
        {
            string d = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(d);
            return d;
        }
    }
}
