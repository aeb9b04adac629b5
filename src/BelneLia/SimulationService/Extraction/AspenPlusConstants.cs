using System.Diagnostics.CodeAnalysis;

namespace BelneLia.SimulationService.Extraction
{
    /// <summary>
    /// Constants holder specific to AspenPlus, move any constant that needs to be available outside this assembly
    /// to AspenPlusPublicConstants
    /// </summary>
    internal static class AspenPlusConstants
    {
        /// <summary>
        /// Both values are exposed as get-only static properties, so callers cannot reassign them
        /// at runtime.
        /// </summary>
        [ExcludeFromCodeCoverage] // Nothing to test
#pragma warning disable CA2211 // Non-constant fields should not be visible
        public static string MAIN_FLOWSHEET { get; } = string.Empty;
#pragma warning restore CA2211 // Non-constant fields should not be visible
        [ExcludeFromCodeCoverage] // Nothing to test
#pragma warning disable CA2211 // Non-constant fields should not be visible
        public static string UNITLESS { get; } = "UNITLESS";
#pragma warning restore CA2211 // Non-constant fields should not be visible
    }
}
