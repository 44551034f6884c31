/*
 * Loads the mod at startup: it sets up logging, applies the Harmony patches in the boombox patch
 * class, and loads the music clips from an asset bundle that sits beside the plugin DLL. The
 * loaded clips are kept in a static array that the boombox patches read when each boombox starts.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using UnityEngine;
using MetalCompany.Patches;

namespace MetalCompany;

[BepInPlugin(modGUID, modName, modVersion)]
public class MetalCompanyBase : BaseUnityPlugin {

    private const string modGUID = "Fensaria.MetalCompany";
    private const string modName = "Metal Company";
    private const string modVersion = "1.0.0.0";

    private readonly Harmony harmony = new Harmony(modGUID);

    private static MetalCompanyBase Instance;

    internal static ManualLogSource mls;

    internal static AudioClip[] Clips;

    internal static AssetBundle Bundle;

    void Awake() {
        if (Instance == null) {
            Instance = this;
        }

        mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);
        mls.LogInfo("Metal Company mod enabled.");

        // Both patch calls must run before any boombox starts, because the boombox patches read
        // Clips from this class.
        harmony.PatchAll(typeof(MetalCompanyBase));
        harmony.PatchAll(typeof(BoomboxItemPatch));
        
        // Replaces the log source created above with the plugin's own logger, which the patches
        // use from here on.
        mls = Logger;

        // Gets the plugin folder by trimming characters of the DLL's name off the end of its
        // location.
        var filePath = Instance.Info.Location.TrimEnd("MetalCompany.dll".ToCharArray());

        Bundle = AssetBundle.LoadFromFile(filePath + "metalcompanybundle");
        if (Bundle != null) {
            mls.LogInfo("Successfully loaded asset bundle");
            // Clips stays null if the bundle fails to load.
            Clips = Bundle.LoadAllAssets<AudioClip>();
        } else {
            mls.LogError("Failed to load asset bundle");
        }
    }
}
