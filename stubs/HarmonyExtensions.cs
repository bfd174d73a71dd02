// Stand-in for Harmony's UnpatchSelf, which Lib.Harmony 2.4.3 lacks: removes every patch this
// instance's ID owns.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
