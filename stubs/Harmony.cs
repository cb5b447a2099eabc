// Stand-in for the one overload of BepInEx's Harmony fork that Lib.Harmony lacks:
// PatchAll(Type) patches the one class, as CreateClassProcessor does.
using System;

namespace HarmonyLib
{
    public static class HarmonyForkExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
