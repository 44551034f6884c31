/*
 * Changes the game's boombox through Harmony patches: each boombox plays the mod's clips without a
 * battery, and the boomboxes that are playing share one song. The first playing boombox found in
 * the scene acts as host and draws clips at random from a shared pool without repeats, while every
 * other playing boombox copies the host's clip and sample position each frame, with volume set by
 * its distance from the host. Starting, stopping and pocketing are replaced outright by prefixes
 * that skip the game's own methods.
 */
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace MetalCompany.Patches;

[HarmonyPatch(typeof(BoomboxItem))]
class BoomboxItemPatch {

    /// <summary>
    /// Static, so a single pool is shared by every boombox.
    /// </summary>
    private static List<AudioClip> clipPool;
    private static AudioClip previousClip;

    /// <summary>
    /// Scans the whole scene on every access and keeps only boomboxes that are playing.
    /// </summary>
    private static BoomboxItem[] boomboxes => UnityEngine.Object.FindObjectsOfType<BoomboxItem>()?.Where((box) => box.isPlayingMusic).ToArray();
    /// <summary>
    /// The host is whichever playing boombox the scan returns first; the object names set below are
    /// not consulted.
    /// </summary>
    private static BoomboxItem hostBoombox => boomboxes?.FirstOrDefault((box) => box.isPlayingMusic);

    private const string hostBoxName = "Boombox_host";
    private const string standardBoxName = "Boombox";

    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    static void Start_Postfix(BoomboxItem __instance) {
        // Swaps the game's music list for the clips loaded from the bundle.
        __instance.musicAudios = MetalCompanyBase.Clips;
        __instance.itemProperties.requiresBattery = false;
        __instance.boomboxAudio.maxDistance = 35f;
        // Looping is off so the end of a clip can be detected in Update and the next one chosen.
        __instance.boomboxAudio.loop = false;
        __instance.boomboxAudio.dopplerLevel = 0f;
        __instance.name = standardBoxName; 
    }

    // Keeps the player's stamina at max while holding the boombox
    [HarmonyPatch("Update")]
    [HarmonyPostfix]
    static void Update_Postfix(BoomboxItem __instance) {
        PlayerControllerB player = __instance.playerHeldBy;
        if (player != null) {
            if (player.carryWeight > 1f) {
                player.carryWeight = 1f;
            }

            if (player.sprintMeter < 1f) {
                player.sprintMeter = 1f;
            }
        }

        // A boombox flagged as playing whose audio has stopped has reached the end of its clip:
        // the host picks a new clip and followers resync to it.
        if (__instance.isPlayingMusic && !__instance.boomboxAudio.isPlaying) {
            if (__instance == hostBoombox) {
                PlayNextClip(__instance);
            } else if (hostBoombox != null) {
                SyncBoombox(__instance, hostBoombox);
            }
        }

        if (__instance == hostBoombox) {
            __instance.boomboxAudio.volume = 1f;
        } else if (hostBoombox != null && hostBoombox.isPlayingMusic) {
            // Followers take the host's clip and copy its sample position every frame to stay in step.
            if (__instance.isPlayingMusic && __instance.boomboxAudio.clip != hostBoombox.boomboxAudio.clip) SyncBoombox(__instance, hostBoombox);
            __instance.boomboxAudio.timeSamples = hostBoombox.boomboxAudio.timeSamples;

            float currentDist = Vector3.Distance(__instance.gameObject.transform.position, hostBoombox.gameObject.transform.position);
            // With maxDistance 35, a follower 7 units away gives 7 / 35 * 2 = 0.4, so the curve is
            // read at 0.6; from 17.5 units on, it is read at 0.
            float normalized = Mathf.Clamp01(currentDist / hostBoombox.boomboxAudio.maxDistance * 2);
            float volume = hostBoombox.boomboxAudio.GetCustomCurve(AudioSourceCurveType.CustomRolloff).Evaluate(1f - normalized);

            __instance.boomboxAudio.volume = Mathf.Clamp01(volume);
        }
    }

    private static void PlayNextClip(BoomboxItem boomboxItem) {
        if (clipPool == null || clipPool.Count == 0) {
            ResetClipPool(boomboxItem);
        }

        // Picks an index in [0, Count) and removes that clip, so no clip repeats until the pool is
        // empty.
        int index = boomboxItem.musicRandomizer.Next(0, clipPool.Count);
        AudioClip selectedClip = clipPool[index];
        clipPool.RemoveAt(index);

        boomboxItem.boomboxAudio.clip = selectedClip;
        boomboxItem.boomboxAudio.timeSamples = 0;
        boomboxItem.boomboxAudio.Play();
        previousClip = selectedClip;
    }

    private static void ResetClipPool(BoomboxItem boomboxItem) {
        // Leaves out the clip just played so a refilled pool doesn't begin with the same song;
        // with only one clip, the full list is used.
        clipPool = boomboxItem.musicAudios.Where((clip) => clip != previousClip).ToList();
        if (clipPool.Count == 0) {
            clipPool = boomboxItem.musicAudios.ToList();
        }
    }

    [HarmonyPatch("PocketItem")]
    [HarmonyPrefix]
    private static bool PocketItem_Prefix(BoomboxItem __instance) {
        if (__instance.IsOwner && __instance.playerHeldBy != null) {
            __instance.playerHeldBy.IsInspectingItem = false;
        }

        __instance.isPocketed = true;
        __instance.EnableItemMeshes(false);

        __instance.gameObject.GetComponent<AudioSource>().PlayOneShot(__instance.itemProperties.pocketSFX);
        return false;
    }

    [HarmonyPatch("StartMusic")]
    [HarmonyPrefix]
    private static bool StartMusic_Prefix(object[] __args, BoomboxItem __instance) {
        
        // The first argument of StartMusic is the on/off flag.
        bool state = (bool)__args[0];

        if (state) {
            __instance.boomboxAudio.volume = 1f;
            __instance.boomboxAudio.pitch = 1f;

            // If host doesn't exist, make this the host.
            if (hostBoombox != null && hostBoombox.isPlayingMusic) {
                MetalCompanyBase.mls.LogMessage("Host exists, syncing to host.");
                SyncBoombox(__instance, hostBoombox);
            } else {
                __instance.name = hostBoxName;
                PlayNextClip(__instance);

                MetalCompanyBase.mls.LogMessage("Made new host boombox and started playing music.");

                if (boomboxes.Length > 1) {
                    MetalCompanyBase.mls.LogMessage("Syncing other boomboxes.");
                    SyncBoomboxes(boomboxes, __instance);
                }
            }
        } else {
            if (__instance == hostBoombox) {
                __instance.name = standardBoxName;
                if (boomboxes.Length > 0) boomboxes.FirstOrDefault().name = hostBoxName;

                MetalCompanyBase.mls.LogMessage("Host boombox stopped playing. Switched host.");
            }
            __instance.boomboxAudio.Stop();
            // Plays a random stop sound; Random.Range with integers excludes the upper bound.
            __instance.boomboxAudio.PlayOneShot(__instance.stopAudios[UnityEngine.Random.Range(0, __instance.stopAudios.Length)]);
        }

        // The flags are set last, so the scans above still see this boombox in its earlier state.
        __instance.isBeingUsed = state;
        __instance.isPlayingMusic = state;
        return false;
    }

    /// <summary>
    /// Only boomboxes that are already playing are resynced; the host itself is skipped.
    /// </summary>
    private static void SyncBoomboxes(BoomboxItem[] boomboxes, BoomboxItem hostBox) {
        foreach (BoomboxItem otherBox in boomboxes) {
            if (otherBox == hostBox) {
                continue;
            }

            if (otherBox.isPlayingMusic) {
                SyncBoombox(otherBox, hostBox);
                MetalCompanyBase.mls.LogMessage("Synced boombox to host.");
            }
        }
    }

    private static void SyncBoombox(BoomboxItem syncBox, BoomboxItem hostBox) {
        if (!hostBox.isPlayingMusic) return;

        // The clip is matched by name in the follower's own list; if no name matches, the clip
        // becomes null.
        syncBox.boomboxAudio.clip = syncBox.musicAudios.FirstOrDefault((clip) => clip.name == hostBox.boomboxAudio.clip.name);
        syncBox.boomboxAudio.timeSamples = hostBox.boomboxAudio.timeSamples;
        syncBox.boomboxAudio.Play();
    }
}
