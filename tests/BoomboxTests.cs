/*
 * Tests the boombox patches by spawning boxes, calling StartMusic, Update and PocketItem by hand,
 * and checking the songs, host choice, sample sync, volume and pocketing that result. The static
 * constructor creates the plug-in once, and its Awake applies the patches that every test relies
 * on. Each test's constructor clears the patch class's static clip pool and previous clip, so song
 * draws start fresh. Dispose sets isPlayingMusic to false on every box, because FindObjectsOfType
 * still returns boxes from earlier tests and they would otherwise still count as playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using MetalCompany.Patches;
using UnityEngine;
using Xunit;

namespace MetalCompany.Tests;

// One class, so the tests run one at a time over the one plug-in that BepInEx loads.
public class BoomboxTests : IDisposable {
    static BoomboxTests() => new GameObject().AddComponent<MetalCompanyBase>();

    public BoomboxTests() {
        AccessTools.Field(typeof(BoomboxItemPatch), "clipPool").SetValue(null, null);
        AccessTools.Field(typeof(BoomboxItemPatch), "previousClip").SetValue(null, null);
    }

    public void Dispose() {
        foreach (BoomboxItem box in UnityEngine.Object.FindObjectsOfType<BoomboxItem>()) box.isPlayingMusic = false;
    }

    private static void EndSong(BoomboxItem box) {
        // Setting timeSamples to the clip's length ends the song, since the patched Start turns
        // looping off. isPlaying then reads false, and the patched Update reacts to the ended
        // song.
        box.boomboxAudio.timeSamples = box.boomboxAudio.clip.samples;
        box.Update();
    }

    [Fact]
    public void AwakePatchesBoomboxAndLoadsBundledSongs() {
        // The names are sorted, so the test does not depend on the order in which Harmony lists
        // patched methods.
        Assert.Equal(new[] { "PocketItem", "Start", "StartMusic", "Update" }, Harmony.GetAllPatchedMethods().Select((method) => method.Name).OrderBy((name) => name));
        Assert.Equal(new[] { "blank-one", "blank-two", "blank-three" }, MetalCompanyBase.Clips.Select((clip) => clip.name));
    }

    [Fact]
    public void StartGivesBundledSongsAndSetsUpAudio() {
        BoomboxItem box = Game.Spawn(0f);
        Assert.Same(MetalCompanyBase.Clips, box.musicAudios);
        Assert.False(box.itemProperties.requiresBattery);
        Assert.Equal(35f, box.boomboxAudio.maxDistance);
        Assert.False(box.boomboxAudio.loop);
        Assert.Equal(0f, box.boomboxAudio.dopplerLevel);
        Assert.Equal("Boombox", box.name);
    }

    [Fact]
    public void CarryingKeepsStaminaFullAndWeightAtOne() {
        BoomboxItem box = Game.Spawn(0f);
        box.playerHeldBy = new PlayerControllerB { sprintMeter = 0.2f, carryWeight = 1.6f };
        box.Update();
        Assert.Equal(1f, box.playerHeldBy.sprintMeter);
        Assert.Equal(1f, box.playerHeldBy.carryWeight);
    }

    [Fact]
    public void FirstBoxBecomesHostAndLaterBoxTakesItsSong() {
        BoomboxItem host = Game.Spawn(0f), other = Game.Spawn(10f);
        host.StartMusic(true);
        Assert.Equal("Boombox_host", host.name);
        // The first box to start has no host to follow, so it takes a song from the bundled clips
        // and renames itself.
        Assert.Contains(host.boomboxAudio.clip, MetalCompanyBase.Clips);
        Assert.True(host.boomboxAudio.isPlaying);

        host.boomboxAudio.timeSamples = 500;
        // A box started while a host plays joins the host's clip at the host's current sample, 500
        // here.
        other.StartMusic(true);
        Assert.Same(host.boomboxAudio.clip, other.boomboxAudio.clip);
        Assert.Equal(500, other.boomboxAudio.timeSamples);
    }

    [Fact]
    public void EndedSongsDrawFromSharedPoolAndFollowerRejoinsHost() {
        BoomboxItem host = Game.Spawn(0f), follower = Game.Spawn(10f);
        host.StartMusic(true);
        follower.StartMusic(true);
        var played = new List<AudioClip> { host.boomboxAudio.clip };
        for (int i = 0; i < 8; i++) {
            EndSong(host);
            played.Add(host.boomboxAudio.clip);
        }
        // The bundle holds three songs, so the first three draws exhaust the pool and are all
        // different. The pairwise check over nine plays, which span refills, shows the same song
        // never plays twice in a row.
        Assert.Equal(3, played.Take(3).Distinct().Count());
        Assert.All(played.Zip(played.Skip(1)), (pair) => Assert.NotSame(pair.First, pair.Second));

        host.boomboxAudio.timeSamples = 100;
        // Once the follower's own song ends, it rejoins the host at the host's sample, 100 here,
        // rather than drawing from the pool.
        EndSong(follower);
        Assert.Same(host.boomboxAudio.clip, follower.boomboxAudio.clip);
        Assert.Equal(100, follower.boomboxAudio.timeSamples);

        // The host draws the next song while the follower's old one still runs.
        EndSong(host);
        follower.Update();
        Assert.Same(host.boomboxAudio.clip, follower.boomboxAudio.clip);
    }

    [Fact]
    public void LoneSongRepeatsAcrossRefill() {
        BoomboxItem box = Game.Spawn(0f);
        // With a single song, the rule against repeating the previous clip cannot hold, and the
        // refill must still give that song rather than leave the box silent.
        box.musicAudios = new[] { MetalCompanyBase.Clips[1] };
        box.StartMusic(true);
        EndSong(box);
        Assert.Same(MetalCompanyBase.Clips[1], box.boomboxAudio.clip);
        Assert.True(box.boomboxAudio.isPlaying);
    }

    [Fact]
    public void FollowerCopiesHostSampleAndTakesVolumeByDistance() {
        BoomboxItem host = Game.Spawn(0f), follower = Game.Spawn(10f);
        host.StartMusic(true);
        follower.StartMusic(true);
        host.boomboxAudio.volume = 0.3f;
        host.boomboxAudio.timeSamples = 700;
        host.Update();
        follower.Update();
        // On each Update the patch puts the host back at full volume, undoing the 0.3 set above.
        Assert.Equal(1f, host.boomboxAudio.volume);
        Assert.Equal(700, follower.boomboxAudio.timeSamples);
        // 10 units of 35, doubled, is 0.57; the rolloff read at 1 - 0.57 gives 0.57.
        Assert.Equal(20f / 35f, follower.boomboxAudio.volume, 3);
    }

    [Fact]
    public void StoppingHostSilencesItAndNextPlayingBoxActsAsHost() {
        BoomboxItem first = Game.Spawn(0f), second = Game.Spawn(10f);
        first.StartMusic(true);
        second.StartMusic(true);
        first.StartMusic(false);
        Assert.False(first.boomboxAudio.isPlaying);
        Assert.False(first.isPlayingMusic);
        // Stopping still plays one of the box's stop sounds as a one-shot.
        Assert.Contains(first.boomboxAudio.lastOneShot, first.stopAudios);

        second.boomboxAudio.volume = 0.3f;
        // With the first box stopped, the second is the only box still playing, so it now acts as
        // host and is reset to full volume.
        second.Update();
        Assert.Equal(1f, second.boomboxAudio.volume);
    }

    [Fact]
    public void PocketedBoxKeepsPlaying() {
        BoomboxItem box = Game.Spawn(0f);
        box.playerHeldBy = new PlayerControllerB { IsInspectingItem = true };
        box.StartMusic(true);
        // In the game class, PocketItem calls StartMusic(false). The asserts below show that the
        // patched version keeps the music playing while it still hides the meshes, plays the
        // pocket sound and ends inspection.
        box.PocketItem();
        Assert.True(box.boomboxAudio.isPlaying);
        Assert.True(box.isPocketed);
        Assert.False(box.itemMeshesEnabled);
        Assert.Same(box.itemProperties.pocketSFX, box.boomboxAudio.lastOneShot);
        Assert.False(box.playerHeldBy.IsInspectingItem);
    }
}
