/*
 * Renders a stereo camera into separate color and depth targets, blurs a quarter-size copy of the
 * depth, and combines color with the blurred depth through a material into a color-plus-depth
 * texture that is handed to the LF3DRender plugin. OnEnable starts StartPlayer, which builds the
 * render targets, picks a device type by which compensation image exists, registers textures with
 * the plugin and then runs a per-frame loop. Each frame that loop pushes the depth settings, draws
 * the image, and at end of frame fires the plugin render event followed by an optional UI camera
 * render. OnDisable releases the render targets.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace Obbetia.Core.LF3D
{
    public class LRDepth3DCamera : LFBaseCamera
    {
        /// <summary>
        /// Number of downsample/upsample step pairs in BlurFun; the loops run while i &lt;
        /// blurSize, so a fractional value rounds up, e.g. 1.5 gives two pairs and 0 skips blurring
        /// entirely.
        /// </summary>
        [Header("Blur size")]
        [Range(0, 4)]
        public float blurSize = 1.0f;
        /// <summary>
        /// Sent to the blur material as _BlurOffset before every blur.
        /// </summary>
        [Header("Blur offset")]
        [Range(-3, 3)]
        public float blurOffset = 1.0f;
        /// <summary>
        /// fDpt and dD3 are pushed to the plugin through SetDepthAndZeroPlane every frame, so
        /// inspector changes apply on the next frame.
        /// </summary>
        [Header("Depth factor")]
        [Range(0.01f, 0.1f)]
        public float fDpt = 0.03f;
        [Header("Zero Plane")]
        [Range(0.1f, 1f)]
        public float dD3 = 0.5f;
        /// <summary>
        /// Divides the camera's clip range to give the depth material's _alpha, e.g. near 0.3, far
        /// 100 and 10 m give 9.97; it is read only in StartPlayer, so a change takes effect after
        /// the component is enabled again.
        /// </summary>
        [Header("Depth effective distance")]
        [Tooltip("深度信息对应有效距离（单位：米）")]
        public float depth_effective_distance = 10.0f;

        /// <summary>
        /// Created in StartPlayer at the stereo camera's pixel size; the camera draws color here
        /// and depth into depthRT through SetTargetBuffers.
        /// </summary>
        RenderTexture colorRT;
        RenderTexture depthRT;

        [Header("Stereo Camera")]
        [Tooltip("3D相机")]
        [SerializeField] Camera stereoCamera;
        [Header("UI Camera")]
        [Tooltip("设置2D UI Camera，用于显示2D UI")]
        public Camera uiCamera;
        [Header("Depth Matrial")]
        [SerializeField] Material depthMat;
        [Header("Blur Matrial")]
        [SerializeField] Material blurMat;
        /// <summary>
        /// Any texture assigned here is released and replaced in SetupQuilt by one sized to the
        /// stereo camera.
        /// </summary>
        [Header("2dzView Texture")]
        [Tooltip("深度图")]
        [SerializeField] RenderTexture quiltRT;
        [Header("Correct Map")]
        public RenderTexture compRT;
        /// <summary>
        /// Lazily creates a 3840x2160 point-filtered sRGB target on first access when compRT is
        /// unset; an assigned compRT is returned as is.
        /// </summary>
        public RenderTexture Compensation
        {
            get
            {
                if (compRT == null)
                {
                    compRT = new RenderTexture(3840, 2160, 0, RenderTextureFormat.ARGB32);
                    compRT.graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB;
                    compRT.filterMode = FilterMode.Point;
                    compRT.name = "compensation";
                    compRT.Create();
                }
                return compRT;
            }
        }
        /// <summary>
        /// Only used on the Windows player; an index past the connected displays falls back to 0.
        /// </summary>
        [Header("Target Display")]
        [Tooltip("指定显示器显示")]
        public int displayIndex = 0;

        private void Awake()
        {
            CheckKey();
        }

        void OnEnable()
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (displayIndex >= Display.displays.Length)
                {
                    displayIndex = 0;
                }
                Display.displays[displayIndex].Activate();
                // Renders at the display's native system resolution.
                Display.displays[displayIndex].SetRenderingResolution(Display.displays[displayIndex].systemWidth, Display.displays[displayIndex].systemHeight);
                print(Display.displays[displayIndex].renderingWidth);
            }
            StartCoroutine(StartPlayer());
        }

        IEnumerator StartPlayer()
        {
            // Waits while Unity reports the component as destroyed, using its overloaded null
            // check.
            yield return new WaitUntil(() => this != null);
            // These targets must exist before stereoCamera.Render runs in TakeSteroImage, which is
            // why the frame loop starts only at the end of this coroutine.
            colorRT = new RenderTexture(stereoCamera.pixelWidth, stereoCamera.pixelHeight, 0);
            colorRT.name = "rgb";
            depthRT = new RenderTexture(stereoCamera.pixelWidth, stereoCamera.pixelHeight, 24, RenderTextureFormat.Depth);
            depthRT.name = "depth";
            stereoCamera.SetTargetBuffers(colorRT.colorBuffer, depthRT.depthBuffer);

            float alpha = (stereoCamera.farClipPlane - stereoCamera.nearClipPlane) / depth_effective_distance;
            depthMat.SetTexture("_MainTex", colorRT);
            depthMat.SetFloat("_alpha", alpha);

            // Android always uses the default device type; elsewhere the device type follows which
            // compensation image exists, CpMatrix.png taking priority over CpMatrix156.png.
            if (Application.platform == RuntimePlatform.Android)
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
            }
            else
            {
                // Both paths resolve two folders above persistentDataPath.
                string compPath = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/CpMatrix.png");

                string compPath156 = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/CpMatrix156.png");
                if (File.Exists(compPath))
                {
                    // The plugin is initialised before the compensation texture is loaded and
                    // configured.
                    LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice650C);
                    GetCompensation(compPath);
                    LF3DRender.ConfigComTexture(Compensation);
                }
                else if (File.Exists(compPath156))
                {
                    LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice156C);
                    GetCompensation(compPath156);
                    LF3DRender.ConfigComTexture(Compensation);
                }
                else
                {
                    LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
                }
            }
            // InitDeviceConfig and SetupQuilt run after the plugin is initialised, and SetupQuilt
            // registers the new quilt texture with it.
            InitDeviceConfig();
            SetupQuilt();
            // Runs the per-frame loop; this coroutine finishes only when that loop ends.
            yield return StartCoroutine("CallPluginAtEndOfFrames");
        }

        void OnDisable()
        {
            Release();
        }

        /// <summary>
        /// 屏幕截取，callback
        /// </summary>
        /// <returns></returns>
        IEnumerator CallPluginAtEndOfFrames()
        {
            // Checks enabled because disabling the component does not itself stop coroutines, and
            // by then OnDisable has released the targets.
            while (enabled)
            {
                LF3DRender.Set3DFormat(2, -1);
                LF3DRender.SetDepthAndZeroPlane(fDpt, dD3);
                TakeSteroImage();
                // The plugin event is issued only after the frame has finished rendering, and the
                // UI camera draws after it.
                yield return new WaitForEndOfFrame();
                // GL.IssuePluginEvent runs the plugin's callback on the render thread with event
                // id 1.
                GL.IssuePluginEvent(LF3DRender.GetRenderEvent(), 1);
                if (uiCamera)
                {
                    uiCamera.Render();
                }
            }
        }

        /// <summary>
        /// Renders the stereo camera by hand into colorRT and depthRT, shrinks depth to a quarter
        /// size (1920x1080 becomes 480x270), blurs it, then blits color through depthMat with the
        /// blurred depth as _DepthTex into quiltRT. StartPlayer must have created the targets
        /// first.
        /// </summary>
        public void TakeSteroImage()
        {
            stereoCamera.Render();

            RenderTexture depthTempRT = RenderTexture.GetTemporary(Mathf.FloorToInt(depthRT.width / 4), depthRT.height / 4);
            RenderTexture blurRT = RenderTexture.GetTemporary(Mathf.FloorToInt(depthRT.width / 4), depthRT.height / 4);

            Graphics.Blit(depthRT, depthTempRT);
            BlurFun(depthTempRT, blurRT, blurSize, blurOffset);

            depthMat.SetTexture("_DepthTex", blurRT);

            Graphics.Blit(colorRT, quiltRT, depthMat);
            // Both temporaries go back to the pool every frame.
            ReleaseRT(depthTempRT);
            ReleaseRT(blurRT);
        }


        /// <summary>
        /// Each texture is released and destroyed only if it exists and is still created on the
        /// GPU.
        /// </summary>
        void Release()
        {
            if (quiltRT && quiltRT.IsCreated())
            {
                quiltRT.Release();
                DestroyImmediate(quiltRT);
            }
            if (colorRT && colorRT.IsCreated())
            {
                colorRT.Release();
                DestroyImmediate(colorRT);
            }
            if (depthRT && depthRT.IsCreated())
            {
                depthRT.Release();
                DestroyImmediate(depthRT);
            }
        }

        /// <summary>
        /// Replaces quiltRT with a new sRGB, point-filtered texture the size of the stereo camera,
        /// without mipmaps, and registers it with the plugin.
        /// </summary>
        void SetupQuilt()
        {
            if (quiltRT != null)
            {
                quiltRT.Release();
            }

            var rt = new RenderTexture(stereoCamera.pixelWidth, stereoCamera.pixelHeight, 0, RenderTextureFormat.ARGB32);
            rt.graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB;
            rt.filterMode = FilterMode.Point;
            rt.autoGenerateMips = false;
            rt.useMipMap = false;
            rt.name = "2dz";
            this.quiltRT = rt;
            this.quiltRT.Create();
            LF3DRender.ConfigTexture(this.quiltRT, 28);
        }

        /// <summary>
        /// Decodes the image file into a Texture2D, copies it into Compensation with a blit, then
        /// destroys the Texture2D; the compensation target is left as the active render texture.
        /// </summary>
        void GetCompensation(string path)
        {
            Debug.Log("load compensation");
            var texture = TextureLoader.LoadImage(path, 3840, 2160);
            RenderTexture.active = Compensation;
            Graphics.Blit(texture, Compensation);
            Destroy(texture);
        }


        /// <summary>
        /// Each step of the first loop does two halving blits, pass 0 then pass 1 of blurMat, and
        /// the second loop mirrors it with doubling sizes. Sizes are tracked as floats so the chain
        /// returns to the source size: 480x270 with one step goes 240x135, 120x67, then back to
        /// 240x135 and 480x270. No size drops below 1 pixel.
        /// </summary>
        void BlurFun(RenderTexture source, RenderTexture destination, float blurTime, float offset)
        {
            blurMat.SetFloat("_BlurOffset", offset);
            float width = source.width;
            float height = source.height;
            int lastw = Mathf.FloorToInt(width);
            int lasth = Mathf.FloorToInt(height);
            RenderTexture rt1 = RenderTexture.GetTemporary(lastw, lasth);
            RenderTexture rt2 = RenderTexture.GetTemporary(lastw, lasth);

            // rt2 starts as a full-size temporary that is released at the top of the first loop;
            // with blurTime 0 both loops are skipped and source is copied straight to destination.
            Graphics.Blit(source, rt1);

            for (int i = 0; i < blurTime; ++i)
            {
                ReleaseRT(rt2);
                width = width / 2.0f;
                height = height / 2.0f;
                rt2 = RenderTexture.GetTemporary(Mathf.FloorToInt(Mathf.Max(1, width)), Mathf.FloorToInt(Mathf.Max(1, height)));
                Graphics.Blit(rt1, rt2, blurMat, 0);
                width = width / 2.0f;
                height = height / 2.0f;
                var lastw1 = Mathf.FloorToInt(Mathf.Max(1, width));
                var lasth1 = Mathf.FloorToInt(Mathf.Max(1, height));
                ReleaseRT(rt1);
                rt1 = RenderTexture.GetTemporary(lastw1, lasth1);
                Graphics.Blit(rt2, rt1, blurMat, 1);
            }

            for (int i = 0; i < blurTime; ++i)
            {
                ReleaseRT(rt2);
                width = width * 2.0f;
                height = height * 2.0f;
                rt2 = RenderTexture.GetTemporary(Mathf.FloorToInt(Mathf.Max(1, width)), Mathf.FloorToInt(Mathf.Max(1, height)));
                Graphics.Blit(rt1, rt2, blurMat, 0);
                width = width * 2.0f;
                height = height * 2.0f;
                var lastw1 = Mathf.FloorToInt(Mathf.Max(1, width));
                var lasth1 = Mathf.FloorToInt(Mathf.Max(1, height));
                ReleaseRT(rt1);
                rt1 = RenderTexture.GetTemporary(lastw1, lasth1);
                Graphics.Blit(rt2, rt1, blurMat, 1);
            }
            Graphics.Blit(rt1, destination);
            ReleaseRT(rt1);
            ReleaseRT(rt2);
        }

        /// <summary>
        /// Null-safe wrapper that returns a temporary to Unity's pool.
        /// </summary>
        void ReleaseRT(RenderTexture rt)
        {
            if (rt == null)
            {
                return;
            }
            RenderTexture.ReleaseTemporary(rt);
        }

    }
}
