// Stand-in for Unity and its Addressables.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null test; Unity's also treats a destroyed object as false.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null;

        internal void CallMessage(string methodName) => GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T obj = new T();
            obj.CallMessage("Awake");
            return obj;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }
    public class Transform : Component { }
    public class MonoBehaviour : Component { }
    public class Renderer : Component { }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Returns only this object's own components, ignoring children and includeInactive, unlike
        /// Unity.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();

        public void SendMessage(string methodName) => components.ForEach((component) => component.CallMessage(methodName));
    }

    public class Shader : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { }
    public class Material : Object
    {
        public Shader shader;
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            return new AssetBundle();
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            // Any name yields an asset, made once and then reused, where Unity returns null for a
            // name not in the bundle.
            assets.TryAdd(name, new T { name = name });
            return (T)assets[name];
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly AssetBundle gameAssets = new AssetBundle();

        public static Task<TObject> LoadAssetAsync<TObject>(string key) where TObject : Object, new() => Task.FromResult(gameAssets.LoadAsset<TObject>(key));
        public static TObject WaitForCompletion<TObject>(this Task<TObject> handle) => handle.Result;
    }
}
