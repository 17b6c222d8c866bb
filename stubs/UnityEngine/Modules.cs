/*
 * Stand-in for the engine's UI, networking and Android bridge modules. UnityWebRequest reads
 * file:// addresses for real. AndroidJavaObject and AndroidJavaClass lead a Java class name to the
 * C# stand-in class of that full name (stubs/Android); the Java side calls a proxy's C# method by
 * name through AndroidJavaProxy.Invoke, as the engine does.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public class AndroidJavaObject
    {
        internal object instance;
        internal Type type;

        internal AndroidJavaObject(object instance)
        {
            this.instance = instance;
            type = instance.GetType();
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Find(className);
            instance = Activator.CreateInstance(type, args.Select(Unwrap).ToArray());
        }

        protected AndroidJavaObject(Type type) => this.type = type;

        internal static Type Find(string className) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
            ?? throw new Exception("java.lang.ClassNotFoundException: " + className);

        internal static object Unwrap(object arg) => arg is AndroidJavaObject o ? o.instance : arg;

        public void Call(string methodName, params object[] args) =>
            type.GetMethod(methodName).Invoke(instance, args.Select(Unwrap).ToArray());

        public T GetStatic<T>(string fieldName)
        {
            object value = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static).GetValue(null);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(value) : (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Find(className)) { }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }

        /// <summary>The Java side calls the proxy's C# method of that name.</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(this, args);
            return null;
        }
    }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
        public Color color { set { } }

        /// <summary>Sizes the image's RectTransform to its texture.</summary>
        public void SetNativeSize()
        {
            if (transform is RectTransform rt && texture) rt.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { set { } }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight }

        public ScaleMode uiScaleMode { set { } }
        public Vector2 referenceResolution { set { } }
        public ScreenMatchMode screenMatchMode { set { } }
        public float matchWidthOrHeight { set { } }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        private readonly string url;

        private UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;
        public string error { get; private set; }

        /// <summary>Reads a file:// address; a missing file or another scheme is a network error.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var uri = new Uri(url);
            if (uri.IsFile && File.Exists(uri.LocalPath)) downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
            else
            {
                isNetworkError = true;
                error = "Cannot connect to destination host: " + url;
            }

            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>Releases the request and its download handler's data.</summary>
        public void Dispose() => downloadHandler.data = null;
    }
}
