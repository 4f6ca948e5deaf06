// Stand-in for the PatchAll(Type) overload of BepInEx's Harmony fork, which Lib.Harmony lacks: it
// hands on to Lib.Harmony's class processor, which applies the type's patch attributes.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAll
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
