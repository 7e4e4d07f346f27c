// Stand-in for the Unity engine: the members the game code calls, with coroutines run as Unity runs
// them and one call, MonoBehaviour.Frame, that plays one frame. Nothing is rendered: a loaded bundle's
// main asset is a blank GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Does nothing here, while in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object
        {
            // This is a shallow member copy and it is not added to the scene list, so Find cannot
            // see it; Unity copies the whole object with its components and puts it in the scene.
            T clone = (T)original.MemberwiseClone();
            clone.name += "(Clone)";
            return clone;
        }

        /// <summary>
        /// Only a GameObject is taken out of the scene list, and it is taken out at once; Unity
        /// waits until the end of the frame and also destroys components and assets.
        /// </summary>
        public static void Destroy(Object obj) => GameObject.scene.Remove(obj as GameObject);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        public static GameObject Find(string name) => scene.Find(o => o.name == name);

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            MonoBehaviour.behaviours.Add(component);
            return component;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    public class AssetBundle : Object
    {
        public Object mainAsset;

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) Destroy(mainAsset);
        }
    }

    public class MonoBehaviour : Object
    {
        internal static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<Coroutine> running = new();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this };
            c.stack.Push(routine);
            if (!c.Step()) running.Add(c);
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in running.FindAll(c => c.owner == this)) c.done = true;
            running.RemoveAll(c => c.done);
        }

        /// <summary>Plays one frame: every Update, then every coroutine. Tells whether a coroutine is left.</summary>
        public static bool Frame()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            foreach (Coroutine c in running.ToArray())
                if (!c.done && c.Step()) running.Remove(c);
            return running.Count > 0;
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal bool done;
        object waitFor;
        float until;

        /// <summary>Runs to the next yield; nested enumerators run in place. True when it has ended.</summary>
        internal bool Step()
        {
            if (waitFor is Coroutine c && !c.done || Time.realtimeSinceStartup < until) return false;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator e = stack.Peek();
                    if (!e.MoveNext()) stack.Pop();
                    else if (e.Current is IEnumerator nested) stack.Push(nested);
                    else
                    {
                        waitFor = e.Current;
                        // The wait runs on the real-time clock, while Unity's WaitForSeconds
                        // counts scaled game time.
                        until = e.Current is WaitForSeconds w ? Time.realtimeSinceStartup + w.seconds : 0;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return done = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    /// <summary>Fetches an http:// or file:// address in the background.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient http = new();
        readonly Task<byte[]> task;
        readonly string url;

        public WWW(string url)
        {
            this.url = url;
            task = url.StartsWith("file://") ? Task.Run(() => File.ReadAllBytes(new Uri(url).LocalPath)) : http.GetByteArrayAsync(url);
        }

        public override bool keepWaiting => !isDone;
        public bool isDone => task.IsCompleted;
        public string error => task.IsFaulted ? task.Exception.InnerException.Message : null;
        public byte[] bytes => task.IsCompletedSuccessfully ? task.Result : new byte[0];
        public AssetBundle assetBundle => error == null ? new AssetBundle { mainAsset = new GameObject(Path.GetFileNameWithoutExtension(url)) } : null;
    }

    public static class Application
    {
        /// <summary>
        /// This is a field that can be set, so tests can point it at their own folders; in Unity it
        /// is a read-only property.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Soldevio");
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Prefs live only in memory for this process, while Unity also keeps them on disk.
        /// </summary>
        static readonly Dictionary<string, string> prefs = new();
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static string GetString(string key) => prefs.GetValueOrDefault(key, "");
        public static void SetString(string key, string value) => prefs[key] = value;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
