// Stand-in for the Unity engine: objects, components, vectors and audio, as far as the plug-in uses them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
    private static readonly List<Object> objects = new List<Object>();

    public string name;

    public Object() {
        objects.Add(this);
    }

    /// <summary>
    /// Returns every object ever constructed, clips included, because none is ever removed; Unity
    /// returns only loaded, active objects.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object => objects.OfType<T>().ToArray();
}

public class GameObject : Object {
    public Transform transform = new Transform();
    private readonly List<Component> components = new List<Component>();

    public T AddComponent<T>() where T : Component, new() {
        T component = new T { gameObject = this };
        components.Add(component);
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Transform {
    public Vector3 position;
}

public class Component : Object {
    public GameObject gameObject;
}

public class MonoBehaviour : Component { }

public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static float Distance(Vector3 a, Vector3 b) => System.Numerics.Vector3.Distance(new(a.x, a.y, a.z), new(b.x, b.y, b.z));
}

public static class Mathf {
    public static float Clamp01(float value) => System.Math.Clamp(value, 0f, 1f);
}

public static class Random {
    public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
}

public class AudioClip : Object {
    public AudioClip(string name, int samples) {
        this.name = name;
        this.samples = samples;
    }

    public int samples { get; }
}

public enum AudioSourceCurveType { CustomRolloff }

public class AnimationCurve {
    // A plain rolloff: full volume at 0, silent at 1.
    public float Evaluate(float time) => Mathf.Clamp01(1f - time);
}

public class AudioSource : Component {
    public AudioClip clip, lastOneShot;
    /// <summary>
    /// Here timeSamples never advances by itself, unlike in Unity; callers must move it.
    /// </summary>
    public int timeSamples;
    /// <summary>
    /// pitch starts at 0 here, whereas Unity defaults it to 1.
    /// </summary>
    public float volume = 1f, pitch, maxDistance = 500f, dopplerLevel = 1f;
    public bool loop;
    private bool played;

    // Without looping, a clip ends when timeSamples reaches its length.
    public bool isPlaying => played && clip != null && (loop || timeSamples < clip.samples);

    public void Play() => played = true;
    public void Stop() => played = false;
    /// <summary>
    /// Only records the clip; Unity also plays it.
    /// </summary>
    public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    /// <summary>
    /// Always returns a new linear curve, where Unity returns the source's own curve.
    /// </summary>
    public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => new AnimationCurve();
}

public class AssetBundle : Object {
    private readonly Object[] assets;

    private AssetBundle(Object[] assets) => this.assets = assets;

    // A bundle here is plain text, one song a line: its name and its length in samples.
    public static AssetBundle LoadFromFile(string path) => !File.Exists(path) ? null
        : new AssetBundle(File.ReadAllLines(path).Select((line) => line.Split(' ')).Select((song) => new AudioClip(song[0], int.Parse(song[1]))).ToArray());

    public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
}
