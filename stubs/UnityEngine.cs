// Stand-in for the Unity engine's core (UnityEngine): objects and components, the prefab's filled
// [SerializeField] fields, the frame (Engine.Frame), the renderer (Engine.Render, a plain print)
// and the input (Engine.Click). Written from the callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void Destroy(Object obj)
        {
            // This stub destroys at once, and given a component it removes that component's whole
            // object. Unity delays destruction until after the current Update loop and, on a
            // component, removes only that component.
            var gameObject = obj is Component component ? component.gameObject : (GameObject)obj;
            foreach (var child in gameObject.transform.Children)
            {
                Destroy(child.gameObject);
            }
            gameObject.transform.SetParent(null);
            GameObject.All.Remove(gameObject);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            All.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; in Unity, switching an object on or off also runs OnEnable
        /// or OnDisable on its scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            // This stub also searches inactive children, while Unity's GetComponentInChildren
            // skips inactive objects unless asked to include them.
            return GetComponent<T>() ?? transform.Children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public T[] GetComponents<T>()
        {
            return _components.OfType<T>().ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// In place of the prefab: what RequireComponent names is added first, then each null
        /// [SerializeField] field of a Component or GameObject type gets a new child object.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!_components.Any(require.Type.IsInstanceOfType))
                {
                    AddComponent(require.Type);
                }
            }
            // No Awake or OnEnable runs here, unlike Unity, where AddComponent calls Awake, and
            // OnEnable on an active object, before it returns.
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            for (var t = type; t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var filled = field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType);
                    if (filled && field.IsDefined(typeof(SerializeField)) && field.GetValue(component) == null)
                    {
                        var child = new GameObject(field.Name.TrimStart('_'));
                        child.transform.SetParent(transform);
                        field.SetValue(component, field.FieldType == typeof(GameObject) ? child
                            : field.FieldType == typeof(Transform) ? child.transform : child.AddComponent(field.FieldType));
                    }
                }
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount => _children.Count;

        internal IEnumerable<Transform> Children => _children.ToList();

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public void SetParent(Transform newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type Type;

        public RequireComponent(Type type)
        {
            Type = type;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("ERROR: " + message);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        public static int Range(int min, int max)
        {
            return Generator.Next(min, max);
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// This stub fills public properties, which Unity's JsonUtility ignores, and leaves private
        /// [SerializeField] fields unset, which Unity's JsonUtility fills.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }

    /// <summary>
    /// What the engine itself does each frame, on screen and on input.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// One frame: the clock moves on and Update runs on each active MonoBehaviour that has one.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.time += seconds;
            foreach (var behaviour in GameObject.All.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<MonoBehaviour>()))
            {
                var update = behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (behaviour.enabled && update != null)
                {
                    update.Invoke(behaviour, null);
                }
            }
        }

        /// <summary>
        /// The active hierarchy with its texts, sprite names, buttons and widths, one object a line.
        /// </summary>
        public static string Render(GameObject root)
        {
            var text = new StringBuilder();
            Render(root, 0, text);
            return text.ToString();
        }

        private static void Render(GameObject gameObject, int depth, StringBuilder text)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            var label = gameObject.GetComponent<Text>()?.text;
            var image = gameObject.GetComponent<Image>();
            var button = gameObject.GetComponent<Button>();
            var layout = gameObject.GetComponent<LayoutElement>();
            if (label == string.Empty && gameObject.transform.childCount == 0)
            {
                return;
            }
            text.Append(new string(' ', depth * 2)).Append(gameObject.name);
            if (!string.IsNullOrEmpty(label)) text.Append(" \"").Append(label).Append('"');
            if (image?.sprite != null) text.Append(" <").Append(image.sprite.name).Append('>');
            if (button != null) text.Append(button.interactable ? " [button]" : " [button, disabled]");
            if (layout != null) text.Append(" width=").Append(layout.preferredWidth);
            text.AppendLine();
            foreach (var child in gameObject.transform.Children)
            {
                Render(child.gameObject, depth + 1, text);
            }
        }

        /// <summary>
        /// A click on what shows the text: the nearest interactable button on that object or an
        /// ancestor, or on an active child of one. Returns false when nothing was clicked.
        /// </summary>
        public static bool Click(GameObject root, string shown)
        {
            var target = Find(root, o => o.GetComponent<Text>()?.text == shown);
            for (var t = target?.transform; t != null; t = t.parent)
            {
                var button = t.GetComponent<Button>() ?? t.Children.Where(c => c.gameObject.activeSelf).Select(c => c.GetComponent<Button>()).FirstOrDefault(b => b != null);
                if (button != null)
                {
                    if (button.interactable)
                    {
                        button.onClick.Invoke();
                    }
                    return button.interactable;
                }
            }
            return false;
        }

        private static GameObject Find(GameObject gameObject, Func<GameObject, bool> match)
        {
            if (!gameObject.activeSelf)
            {
                return null;
            }
            return match(gameObject) ? gameObject : gameObject.transform.Children.Select(c => Find(c.gameObject, match)).FirstOrDefault(o => o != null);
        }
    }
}
