// Stand-in for HarmonyX, the Harmony fork that BepInEx ships: its PatchAll(Type), which Lib.Harmony lacks.
using System;

namespace HarmonyLib;

public static class HarmonyXExtensions {
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
