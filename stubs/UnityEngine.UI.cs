// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events) and scenes
// (UnityEngine.SceneManagement): plain components that hold what the renderer prints.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action listener) => _listeners.Add(listener);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke() => Array.ForEach(_listeners.ToArray(), l => l());
    }

    public class UnityEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener) => _listeners.Add(listener);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T value) => Array.ForEach(_listeners.ToArray(), l => l(value));
    }
}

namespace UnityEngine.UI
{
    public class Sprite : Object
    {
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Button : MonoBehaviour
    {
        public readonly Events.UnityEvent onClick = new Events.UnityEvent();
        public bool interactable = true;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth;
    }

    public class ScrollRect : MonoBehaviour
    {
        public readonly Events.UnityEvent<Vector2> onValueChanged = new Events.UnityEvent<Vector2>();
        private Vector2 _normalizedPosition;

        public Vector2 normalizedPosition
        {
            get => _normalizedPosition;
            // Setting the position raises onValueChanged at once in this stub; Unity raises it
            // later, from the scroll rect's LateUpdate, once the content has moved.
            set
            {
                _normalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        private static Scene _active;

        public static Scene GetActiveScene() => _active;

        /// <summary>
        /// In place of loading a scene: the host names the scene that is active.
        /// </summary>
        public static void SetActiveScene(string name, int buildIndex)
        {
            _active = new Scene { name = name, buildIndex = buildIndex };
        }
    }
}
