// Does BepInEx's and the game's part: loads the plug-in, spawns two boomboxes and runs frames.
using System;
using GameNetcodeStuff;
using HarmonyLib;
using MetalCompany;
using UnityEngine;

// A frame at 60 frames a second, in samples of a 44,100 Hz song.
const int samplesPerFrame = 735;

// AddComponent runs the plug-in's Awake, which the tests show applies the boombox patches. It must
// come before the spawns, because each Spawn calls Start, which the patches change.
new GameObject().AddComponent<MetalCompanyBase>();
BoomboxItem[] boxes = { Game.Spawn(0f), Game.Spawn(10f) };
// songs holds the clip last printed for each box, so Frame prints only when a box's clip changes.
var songs = new AudioClip[boxes.Length];
// The low sprint meter and the heavy carry weight make the carrying patch visible: after one
// frame, both should read 1.
var player = new PlayerControllerB { sprintMeter = 0.25f, carryWeight = 1.5f };
boxes[0].playerHeldBy = player;

boxes[0].StartMusic(true);
Frame();
Console.WriteLine($"Holding box 1: sprintMeter {player.sprintMeter}, carryWeight {player.carryWeight}");
boxes[1].StartMusic(true);
// 600 frames of 735 samples each is 441,000 samples, which is ten seconds of 44,100 Hz audio.
for (int frame = 0; frame < 600; frame++) {
    Frame();
}
boxes[0].PocketItem();
Frame();
Console.WriteLine($"Box 1 pocketed: {boxes[0].isPocketed}, still plays: {boxes[0].boomboxAudio.isPlaying}");
boxes[0].StartMusic(false);
Frame();
// The patch class is reached only through its type name, so its static hostBoombox property is
// read by reflection.
var host = (BoomboxItem)AccessTools.Property(AccessTools.TypeByName("MetalCompany.Patches.BoomboxItemPatch"), "hostBoombox").GetValue(null);
Console.WriteLine($"Box 1 stopped; acting as host: box {Array.IndexOf(boxes, host) + 1} ({host.name})");
boxes[1].StartMusic(false);

void Frame() {
    // timeSamples does not move on its own, so every playing source is advanced one frame before
    // the boxes' Update checks for ended songs.
    foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>()) {
        if (source.isPlaying) source.timeSamples += samplesPerFrame;
    }
    for (int i = 0; i < boxes.Length; i++) {
        AudioSource audio = boxes[i].boomboxAudio;
        boxes[i].Update();
        // Comparing against the clip stored for this box catches any song swap made during Update.
        if (audio.clip != songs[i]) {
            songs[i] = audio.clip;
            Console.WriteLine($"Box {i + 1} ({boxes[i].name}): {audio.clip.name} at sample {audio.timeSamples}, volume {audio.volume:0.00}");
        }
    }
}

public static class Game {
    // The game's boombox: a battery item with a looping AudioSource, x units along.
    public static BoomboxItem Spawn(float x) {
        var gameObject = new GameObject();
        gameObject.transform.position = new Vector3(x, 0f, 0f);
        var box = gameObject.AddComponent<BoomboxItem>();
        box.boomboxAudio = gameObject.AddComponent<AudioSource>();
        box.boomboxAudio.loop = true;
        box.itemProperties = new Item { requiresBattery = true, pocketSFX = new AudioClip("pocket", 4410) };
        box.stopAudios = new[] { new AudioClip("stop", 4410) };
        // Start is called by hand. The patched Start then replaces the looping and battery
        // settings made above and gives the box the bundled songs.
        box.Start();
        return box;
    }
}
