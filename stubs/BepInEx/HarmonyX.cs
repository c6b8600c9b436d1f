// Stand-in for the two members of HarmonyX (the Harmony fork BepInEx ships) that the plug-ins call
// and Lib.Harmony lacks: Harmony.PatchAll(Type) and Harmony.UnpatchSelf(). Both hand on to
// Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Applies the patches declared in one class.</summary>
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }

        /// <summary>Removes every patch this instance's id made.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
