using System.Runtime.CompilerServices;
using System.Web.Util;
using Xunit;

// The program's clock, culture and paths are static: tests that set them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoomMate.Tests
{
    /// <summary>
    /// A module initializer runs when the assembly loads, before any test class, so the encoder is
    /// in place before anything can ask for one.
    /// </summary>
    internal static class TestAssembly
    {
        // Under Mono, HttpUtility's first look for an encoder outside hosting installs the web configuration system in place
        // of the test's App.config, for every test after it: give it one before any test runs.
        [ModuleInitializer]
        internal static void Initialize() => HttpEncoder.Current = new HttpEncoder();
    }
}

namespace System.Runtime.CompilerServices
{
    // net48 lacks it; the compiler recognises it by name
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
