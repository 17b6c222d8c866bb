/*
 * Stand-in for the engine's cameras, textures and drawing. It draws no pixels: cameras compute
 * their matrices and rays for real, textures keep their sizes, formats and a stable native handle,
 * images are decoded for real, and GL.IssuePluginEvent calls the native function it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using StbImageSharp;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Depth = 3 }

    public sealed class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }

        private Matrix4x4? _projection, _worldToCamera;
        private float? _aspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// The value is dropped in this stub; Unity keeps it and clears the target by it before
        /// drawing.
        /// </summary>
        public CameraClearFlags clearFlags { set { } }
        public bool allowHDR { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public int renderCount { get; private set; }

        public int pixelWidth => (int)(rect.width * (targetTexture ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture ? targetTexture.height : Screen.height));

        /// <summary>The pixel aspect until set; ResetAspect goes back to it.</summary>
        public float aspect { get => _aspect ?? (float)pixelWidth / pixelHeight; set => _aspect = value; }
        public void ResetAspect() => _aspect = null;

        /// <summary>Computed from fieldOfView, aspect and the clip planes until set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => _projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => _projection = value;
        }

        public void ResetProjectionMatrix() => _projection = null;

        /// <summary>Computed from the transform until set; camera space looks down -z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get => _worldToCamera ?? Matrix4x4.Scale(new Vector3(1, 1, -1)) *
                Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            set => _worldToCamera = value;
        }

        public void ResetWorldToCameraMatrix() => _worldToCamera = null;

        /// <summary>Copies the other camera's settings and places this camera where it is.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            _aspect = other._aspect;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            rect = other.rect;
            cullingMask = other.cullingMask;
            allowHDR = other.allowHDR;
            targetTexture = other.targetTexture;
            targetDisplay = other.targetDisplay;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>The ray from the near plane through a screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (position.x - rect.x * (pixelWidth / rect.width)) / pixelWidth * 2f - 1f;
            float y = (position.y - rect.y * (pixelHeight / rect.height)) / pixelHeight * 2f - 1f;
            Matrix4x4 toWorld = (projectionMatrix * worldToCameraMatrix).inverse;
            Vector3 near = toWorld.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = toWorld.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }

        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) => targetTexture = colorBuffer.texture;

        /// <summary>
        /// Only counts calls here; Unity renders the camera's view into its target at once.
        /// </summary>
        public void Render() => renderCount++;
    }

    public enum FilterMode { Point, Bilinear }

    public enum RenderTextureFormat { ARGB32, Depth, Default, DefaultHDR }

    public class Texture : Object
    {
        private static int nextHandle;
        private readonly IntPtr handle = new IntPtr(++nextHandle);

        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        /// <summary>
        /// Ignored in this stub; Unity keeps the mode, has a getter too, and samples the texture by
        /// it.
        /// </summary>
        public FilterMode filterMode { set { } }

        /// <summary>A handle that stays the same for the texture's life.</summary>
        public IntPtr GetNativeTexturePtr() => handle;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and flags are ignored here; Unity creates the texture in that format, with a
        /// mip chain when asked.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height)
        {
        }

        /// <summary>Decodes a PNG or JPEG; the texture takes the image's size.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public struct RenderBuffer
    {
        internal RenderTexture texture;
    }

    public struct RenderTextureDescriptor
    {
        /// <summary>
        /// depthBufferBits is dropped here, and its setter below does nothing; Unity's descriptor
        /// keeps the depth bits.
        /// </summary>
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits = 0)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            graphicsFormat = RenderTexture.FormatOf(colorFormat);
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public int depthBufferBits { set { } }
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
            : this(new RenderTextureDescriptor(width, height, format, depth))
        {
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            width = desc.width;
            height = desc.height;
            format = desc.colorFormat;
            graphicsFormat = desc.graphicsFormat;
        }

        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public GraphicsFormat graphicsFormat { get; set; }
        /// <summary>
        /// These three setters do nothing in this stub; Unity stores each setting on the texture.
        /// </summary>
        public bool useDynamicScale { set { } }
        public bool autoGenerateMips { set { } }
        public bool useMipMap { set { } }
        public RenderBuffer colorBuffer => new RenderBuffer { texture = this };
        public RenderBuffer depthBuffer => new RenderBuffer { texture = this };

        /// <summary>The graphics format that a colour format gets in a gamma-space project.</summary>
        internal static GraphicsFormat FormatOf(RenderTextureFormat format) => format switch
        {
            RenderTextureFormat.DefaultHDR => GraphicsFormat.R16G16B16A16_SFloat,
            RenderTextureFormat.Depth => GraphicsFormat.None,
            _ => GraphicsFormat.R8G8B8A8_UNorm
        };

        /// <summary>
        /// Only sets a flag; Unity allocates the texture on the graphics device here.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created && !destroyed;

        /// <summary>
        /// Always builds a new texture; Unity may hand back a pooled one that was released before.
        /// </summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            if (desc.width <= 0 || desc.height <= 0)
                throw new ArgumentException("RenderTextureDesc width and height must be greater than zero.", nameof(desc));
            var rt = new RenderTexture(desc);
            rt.Create();
            return rt;
        }

        public static RenderTexture GetTemporary(int width, int height) =>
            GetTemporary(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default));

        public static void ReleaseTemporary(RenderTexture temp) => temp.Release();
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out object v) ? v as Texture : null;
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) ? (float)v : 0f;
    }

    /// <summary>Draws nothing: blits change the active render target, and DrawTexture keeps its rectangles.</summary>
    public static class Graphics
    {
        internal static readonly List<Rect> drawn = new List<Rect>();

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => RenderTexture.active = dest;
        public static void DrawTexture(Rect screenRect, Texture texture) => drawn.Add(screenRect);
    }

    public static class GL
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RenderEvent(int eventId);

        /// <summary>Calls the native render-event function with the event id, as the render thread would.</summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID) =>
            Marshal.GetDelegateForFunctionPointer<RenderEvent>(callback)(eventID);

        /// <summary>
        /// GL.Clear and the matrix calls do nothing in this stub; in Unity they clear the active
        /// target and change the GL matrix stack.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    /// <summary>Keeps the lines drawn, for EngineHost.DrawGizmos.</summary>
    public static class Gizmos
    {
        internal static readonly List<(Vector3, Vector3, Color)> lines = new List<(Vector3, Vector3, Color)>();

        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to, color));
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always Null here; Unity reports the graphics API the player actually runs on.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }

    public static class Resources
    {
        /// <summary>An image under the data folder's Resources, by its path without extension.</summary>
        public static Object Load(string path)
        {
            string dir = Path.Combine(EngineHost.DataFolder, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null) return null;
            var texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Direct3D11 }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None, R8G8B8A8_SRGB, R8G8B8A8_UNorm, R8G8B8A8_SNorm, R8G8B8A8_UInt, R8G8B8A8_SInt,
        R16G16B16A16_UNorm, R16G16B16A16_SNorm, R16G16B16A16_UInt, R16G16B16A16_SInt,
        R32G32B32A32_UInt, R32G32B32A32_SInt, R16G16B16A16_SFloat, R32G32B32A32_SFloat
    }

    public enum TextureCreationFlags { MipChain }
}
