// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), which no registry serves: the types and
// members that the scripts in src/Assets, the example and the tests call, and a player loop that runs the
// scripts as the Unity player does. It is not Unity: it renders nothing, and clicks are method calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Clones the whole hierarchy; fields and listeners that point into it point into the clone.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var clone = Copy(original, map);
            foreach (var component in map.Values.OfType<Component>())
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(component, Remap(field.GetValue(component), map));
            clone.transform.SetParent(parent);
            if (clone.activeInHierarchy)
                foreach (var behaviour in Player.Behaviours(Player.Tree(clone))) Player.Call(behaviour, "Awake");
            return clone;
        }

        static object Remap(object value, Dictionary<object, object> map) =>
            value is Delegate listener && listener.Target != null && map.TryGetValue(listener.Target, out var target)
                ? Delegate.CreateDelegate(listener.GetType(), target, listener.Method)
                : value != null && map.TryGetValue(value, out var copy) ? copy : value;

        static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            // The clone keeps the original's name, whereas Unity's Instantiate appends "(Clone)"
            // to it.
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components.Skip(1))
            {
                var clone = (Component)((Object)component).MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>
        /// Unity's Destroy removes the object at the end of the frame and also accepts components;
        /// here a GameObject is only detached from the scene at once, and any other Object is left
        /// as it is.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject) gameObject.transform.SetParent(null, false);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => Player.Active().Contains(this);
        public bool active { get => activeSelf; set => SetActive(value); }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Player.roots.Add(transform);
        }

        /// <summary>
        /// Only the flag changes: unlike Unity, activation here calls no Awake or OnEnable, so a
        /// script on an object first activated this way gets Start in the next Frame but never
        /// Awake.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) Player.Call(behaviour, "Awake");
            return component;
        }

        // Only active objects of the running scene.
        public static GameObject Find(string name) => Player.Active().FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // Out of the scene when the parent is null and it is not kept as a root.
        public void SetParent(Transform parent, bool inScene = true)
        {
            (this.parent?.children ?? Player.roots).Remove(this);
            this.parent = parent;
            if (parent != null || inScene) (parent?.children ?? Player.roots).Add(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: switching it calls no OnEnable or OnDisable, as Unity's property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Player.Step(routine);
    }

    public class Canvas : Behaviour { }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public record struct Rect(float x, float y, float width, float height);

    public class Texture2D
    {
        public int width, height;

        public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

        /// <summary>
        /// Unlike Unity's, only the width and height of the decoded image are kept, not its pixels.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data);
                (width, height) = (image.Width, image.Height);
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public class Sprite
    {
        public Texture2D texture;

        /// <summary>
        /// Rect, pivot and pixelsPerUnit are ignored; the sprite holds only the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture };
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    // The player's log: standard error, so that standard output shows the screen.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Prints the URL to standard output instead of opening it in a browser as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);
    }

    // Kept in a per-user file outside the project, as Unity keeps them; tests set folder to one of their own.
    public static class PlayerPrefs
    {
        public static string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "HttpMatrix");
        static string file => Path.Combine(folder, "prefs");

        static Dictionary<string, string> Read() => File.Exists(file)
            ? File.ReadAllLines(file).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        public static string GetString(string key) => Read().GetValueOrDefault(key, "");

        /// <summary>
        /// Every call rereads and rewrites the whole file at once, whereas Unity keeps changes in
        /// memory until PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(folder);
            File.WriteAllLines(file, prefs.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSeconds : CustomYieldInstruction
    {
        readonly DateTime until;
        /// <summary>
        /// Counts wall-clock time from construction, not Unity's scaled game time.
        /// </summary>
        public WaitForSeconds(float seconds) => until = DateTime.Now.AddSeconds(seconds);
        public override bool keepWaiting => DateTime.Now < until;
    }

    // A real HTTP GET of its URL.
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<(byte[] bytes, string error)> request;

        public WWW(string url) => request = Get(url);

        static async Task<(byte[], string)> Get(string url)
        {
            try
            {
                using var response = await client.GetAsync(url);
                var bytes = await response.Content.ReadAsByteArrayAsync();
                return (bytes, response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}");
            }
            catch (Exception e) { return (new byte[0], e.Message); }
        }

        public bool isDone => request.IsCompleted;
        public string error => isDone ? request.Result.error : null;
        public override bool keepWaiting => !isDone;

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(8, 8);
                texture.LoadImage(request.Result.bytes);
                return texture;
            }
        }
    }

    // The host's part of the Unity player: the scene, Awake, Start, Update and coroutines, frame by frame.
    public static class Player
    {
        public const int frameRate = 30;
        public static readonly List<Transform> roots = new List<Transform>();
        static readonly List<IEnumerator> routines = new List<IEnumerator>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public static void Reset()
        {
            roots.Clear();
            routines.Clear();
            started.Clear();
        }

        public static IEnumerable<GameObject> Active() => roots.SelectMany(root => Tree(root.gameObject));

        internal static IEnumerable<GameObject> Tree(GameObject top) => top.activeSelf
            ? top.transform.children.SelectMany(child => Tree(child.gameObject)).Prepend(top)
            : Enumerable.Empty<GameObject>();

        internal static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects) =>
            objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        // A click or typing reaches only the topmost enabled canvas.
        public static bool Reaches(Component target) =>
            target.gameObject.activeInHierarchy && target.GetComponentInParent<Canvas>() ==
            Active().Select(g => g.GetComponent<Canvas>()).LastOrDefault(canvas => canvas != null && canvas.enabled);

        // An exception in a script is printed, and the player goes on.
        public static void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.Log(e is TargetInvocationException ? e.InnerException : e); }
        }

        internal static void Call(MonoBehaviour behaviour, string method) => Safely(() =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null));

        internal static void Step(IEnumerator routine) => Safely(() =>
        {
            if (routine.MoveNext()) routines.Add(routine);
        });

        public static void Frame()
        {
            var behaviours = Behaviours(Active());
            foreach (var behaviour in behaviours)
                if (started.Add(behaviour)) Call(behaviour, "Start");
            foreach (var behaviour in behaviours) Call(behaviour, "Update");
            foreach (var routine in routines.ToList())
                if (!(routine.Current is CustomYieldInstruction wait && wait.keepWaiting))
                {
                    routines.Remove(routine);
                    Step(routine);
                }
        }

        // Frames at a steady rate until keepRunning, asked after each frame, says no.
        public static void Run(Func<bool> keepRunning)
        {
            var next = DateTime.Now;
            do
            {
                Frame();
                next = next.AddSeconds(1.0 / frameRate);
                var wait = next - DateTime.Now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            } while (keepRunning());
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class RawImage : Behaviour
    {
        public Texture2D texture;
    }

    public class Button : Behaviour
    {
        public Action onClick;

        public void Click()
        {
            if (Player.Reaches(this)) Player.Safely(onClick);
        }
    }

    public class InputField : Behaviour
    {
        public Text textComponent;
        public Action<string> onEndEdit;

        public void Type(string value)
        {
            if (!Player.Reaches(this)) return;
            textComponent.text = value;
            if (onEndEdit != null) Player.Safely(() => onEndEdit(value));
        }
    }
}
