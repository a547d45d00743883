// Stand-in for the UnpatchSelf that BepInEx's Harmony has and Lib.Harmony lacks: hands on to
// Lib.Harmony's UnpatchAll for this instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
