// Stand-in for the Unity engine (namespaces UnityEngine, UnityEngine.Events, UnityEngine.UI and
// TMPro), not the engine itself: objects and components, a transform tree, a frame loop that the
// host drives, and audio playback that moves with the frame clock, with only the members that the
// plug-in and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine
{
    // The frame loop: the host calls RunFrame once a frame.
    public static class Engine
    {
        public const int FramesPerSecond = 60;
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        public static int Frame { get; private set; }

        // Calls Update on every live MonoBehaviour, then moves the clock on by one frame.
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                if (behaviour != null)
                {
                    behaviour.Call("Update");
                }
            }
            Frame++;
        }
    }

    public class Object
    {
        private bool destroyed;

        public virtual string name { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = (object)a == null || a.destroyed;
            bool bGone = (object)b == null || b.destroyed;
            return (aGone && bGone) || ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Copies the original's object, with its children and their components, under parent and
        // returns the copy's counterpart of original. Components are copied field by field, so
        // a copied Slider or Toggle carries the original's listeners.
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            List<Component> parts = original.gameObject.components;
            return (T)Copy(original.gameObject, parent).components[parts.IndexOf(original)];
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name);
            copy.transform.SetParent(parent, false);
            foreach (Component part in original.components.Skip(1))
            {
                Component clone = (Component)part.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        // Takes a GameObject out of its parent at once; it, its children and their components
        // then compare equal to null, and their MonoBehaviours leave the frame loop.
        public static void Destroy(Object obj)
        {
            GameObject gone = (GameObject)obj;
            gone.transform.SetParent(null, false);
            foreach (Component part in gone.transform.GetComponentsInChildren<Component>(true))
            {
                part.destroyed = true;
                part.gameObject.destroyed = true;
                if (part is MonoBehaviour behaviour)
                {
                    Engine.Behaviours.Remove(behaviour);
                    behaviour.Call("OnDestroy");
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        // A MonoBehaviour joins the frame loop and gets its Awake at once.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Behaviours.Add(behaviour);
                behaviour.Call("Awake");
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        // In tree order: the object's own components, then each child's in sibling order. Nothing
        // here is ever inactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        // A direct child by name.
        public Transform Find(string name)
        {
            return children.Find(child => child.name == name);
        }

        public int GetSiblingIndex()
        {
            return parent == null ? 0 : parent.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }
    }

    public class MonoBehaviour : Component
    {
        // Awake, Update and OnDestroy are called by name, whatever their access.
        internal void Call(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class AudioClip : Object
    {
        private float[] data;

        // Frames per channel.
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return (float)samples / frequency; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, data.Length);
            return true;
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
    }

    // Plays against the frame clock: the position moves on by frequency / 60 samples a frame.
    public class AudioSource : Component
    {
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float dopplerLevel = 1f;

        private bool playing;
        private int startSample;
        private int startFrame;
        private int oneShotsEnd;
        private AudioClip current;

        // A new clip stops the source and starts at its beginning.
        public AudioClip clip
        {
            get { return current; }
            set
            {
                current = value;
                playing = false;
                startSample = 0;
            }
        }

        public int timeSamples
        {
            get
            {
                if (!playing)
                {
                    return startSample;
                }
                long at = startSample + (long)(Engine.Frame - startFrame) * clip.frequency / Engine.FramesPerSecond;
                return (int)(loop ? at % clip.samples : Math.Min(at, clip.samples));
            }
            set
            {
                startSample = value;
                startFrame = Engine.Frame;
            }
        }

        public bool isPlaying
        {
            get { return (playing && (loop || timeSamples < clip.samples)) || Engine.Frame < oneShotsEnd; }
        }

        // Starts clip at timeSamples.
        public void Play()
        {
            startFrame = Engine.Frame;
            playing = true;
        }

        // Plays a clip over whatever else this source plays, leaving clip as it is.
        public void PlayOneShot(AudioClip clip)
        {
            oneShotsEnd = Math.Max(oneShotsEnd,
                Engine.Frame + (int)((long)clip.samples * Engine.FramesPerSecond / clip.frequency));
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float Round(float f)
        {
            return MathF.Round(f);
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private Action<T0> calls;

        public void AddListener(Action<T0> call)
        {
            calls += call;
        }

        public void Invoke(T0 arg0)
        {
            calls?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    // Setting value fires onValueChanged; SetValueWithoutNotify does not.
    public class Slider : Component
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        private float current;

        public float value
        {
            get { return current; }
            set
            {
                SetValueWithoutNotify(value);
                onValueChanged.Invoke(current);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            current = Mathf.Clamp(input, minValue, maxValue);
        }
    }

    // Setting isOn fires onValueChanged; SetIsOnWithoutNotify does not.
    public class Toggle : Component
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            on = value;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text { get; set; }
    }
}
