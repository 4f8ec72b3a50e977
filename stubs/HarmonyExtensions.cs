// Stand-in for the one HarmonyX member that Lib.Harmony lacks; the rest is Lib.Harmony itself.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
