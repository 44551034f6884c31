// Stand-in for the game's own classes that the plug-in patches and reads: the player, items and the boombox.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff {
    public class PlayerControllerB {
        public float carryWeight, sprintMeter;
        public bool IsInspectingItem;
    }
}

public class Item {
    public bool requiresBattery;
    public AudioClip pocketSFX;
}

public class GrabbableObject : NetworkBehaviour {
    public Item itemProperties;
    public PlayerControllerB playerHeldBy;
    public bool isPocketed, isBeingUsed, itemMeshesEnabled = true;

    public void EnableItemMeshes(bool enable) => itemMeshesEnabled = enable;

    public virtual void Start() { }

    public virtual void Update() { }

    public virtual void PocketItem() {
        isPocketed = true;
        EnableItemMeshes(false);
    }
}

// Harmony patches these methods by name on BoomboxItem itself, so each is declared here and kept from
// being inlined.
public class BoomboxItem : GrabbableObject {
    public AudioClip[] musicAudios, stopAudios;
    public AudioSource boomboxAudio;
    public bool isPlayingMusic;
    public System.Random musicRandomizer = new System.Random();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Start() => base.Start();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update() => base.Update();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void PocketItem() {
        StartMusic(false);
        base.PocketItem();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartMusic(bool startMusic, bool pitchDown = false) {
        if (startMusic) {
            boomboxAudio.clip = musicAudios[musicRandomizer.Next(0, musicAudios.Length)];
            boomboxAudio.Play();
        } else {
            boomboxAudio.Stop();
        }
        isBeingUsed = isPlayingMusic = startMusic;
    }
}
