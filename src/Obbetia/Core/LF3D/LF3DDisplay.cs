/*
 * Drives a light-field display by handing Unity render textures to a native plugin and firing its
 * render event once per frame. When enabled, it picks the target display and starts a coroutine
 * that picks a device type from whichever compensation image exists, passes config, tile layout
 * and the quilt texture to the plugin, and then loops. Each pass of that loop waits for the end of
 * the frame, binds the optional RawImage texture, issues the plugin event and then draws the UI
 * camera on top. Disabling stops the loop and releases the plugin and the textures this component
 * created.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Obbetia.Core.LF3D
{
/// <summary>
/// Awake checks the license through the base class before OnEnable starts the player coroutine, so
/// the key reaches the plugin before graphics init when it is read from a file.
/// </summary>
public class LF3DDisplay : LFBaseCamera
{
    #region MultiView
    /// <summary>
    /// Number of views across and down in the quilt. They are passed unchanged to
    /// LF3DRender.Set3DFormat, so 2 and 1 describe a side-by-side pair.
    /// </summary>
    [Header("MultiView")]
    [Tooltip("设置视差图的列数（即水平方向视差图数）")]
    public int tileX_num = 2;
    [Tooltip("设置视差图的行数（即垂直方向视差图数）")]
    public int tileY_num = 1;
    #endregion
    #region UI Camera
    [Header("UI Camera")]
    [Tooltip("设置2D UI Camera，用于显示2D UI")]
    public Camera uiCamera;
    #endregion
    [Header("Target Display")]
    [Tooltip("指定显示器显示")]
    public int displayIndex;
    #region Texture Size
    /// <summary>
    /// Size of the quilt texture. If either is 0, inputView replaces both with the target display's
    /// system resolution on first access.
    /// </summary>
    [Header("Total Size")]
    [Tooltip("设置创建纹理尺寸的宽")]
    [SerializeField]
    int quiltX = 3840;
    [Tooltip("设置创建纹理尺寸的高")]
    [SerializeField]
    int quiltY = 2160;
    /// <summary>
    /// Format for the quilt and the RawImage texture. SetupQuilt turns it into the plugin's integer
    /// code, so the default SNorm becomes 31.
    /// </summary>
    [Header("GraphicsFormat")]
    [Tooltip("视差图的颜色格式")]
    [SerializeField]
    UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SNorm;
    #endregion
    #region RenderTarget
    /// <summary>
    /// When set, output goes to a texture shown by this RawImage. When null, the plugin draws to
    /// whatever target is bound at the end of the frame.
    /// </summary>
    [Header("RenderTarget")]
    [Tooltip("通过RawImage显示，否则直接显示到屏幕")]
    public RawImage renderTarget;
    /// <summary>
    /// Created by SetRenderTarget at the display's system resolution and destroyed in Release. Only
    /// ever non-null when renderTarget is set.
    /// </summary>
    RenderTexture renderTargetTexture;
    #endregion

    private RenderTexture inputRT;
    private RenderTexture compRT;

    /// <summary>
    /// Lazily creates the quilt texture that the scene renders into and the plugin reads. It is
    /// recreated on the next access after Release sets inputRT to null.
    /// </summary>
    public RenderTexture inputView
    {
        get
        {
            if (inputRT == null)
            {
                if(quiltX==0 || quiltY == 0)
                {
                    quiltX = Display.displays[displayIndex].systemWidth;
                    quiltY = Display.displays[displayIndex].systemHeight;
                }

                inputRT = new RenderTexture(quiltX, quiltY, 24, RenderTextureFormat.Default);
                inputRT.graphicsFormat = graphicsFormat;
                inputRT.filterMode = FilterMode.Bilinear;
                inputRT.useDynamicScale = true;
                inputRT.name = "RenderTextureVideo";
                inputRT.Create();
            }
            return inputRT;
        }

    }


    /// <summary>
    /// Compensation texture, always 3840x2160 with point filtering. It is filled by LoadCompTex2D
    /// and passed to the plugin with ConfigComTexture.
    /// </summary>
    public RenderTexture CompRT
    {
        get
        {
            if (compRT == null)
            {
                compRT = new RenderTexture(3840, 2160, 0, RenderTextureFormat.ARGB32);
                compRT.graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;
                compRT.filterMode = FilterMode.Point;
                compRT.name = "compRT";
                compRT.Create();
            }
            return compRT;
        }
    }


    /// <summary>
    /// Forwards depth and zero-plane values straight to the plugin. It can be called at any time
    /// after init.
    /// </summary>
    public void resetDepth(float fDpt, float dD3)
    {
        LF3DRender.SetDepthAndZeroPlane(fDpt, dD3);
    }

    void Awake()
    {
        CheckKey();
    }
    void OnEnable()
    {
        // An index beyond the connected displays falls back to the primary one, so later
        // Display.displays lookups stay in range.
        if (displayIndex >= Display.displays.Length)
        {
            displayIndex = 0;
        }
        // Display activation only happens on Windows and only when there is no RawImage, that is,
        // when the plugin draws straight to the screen.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (renderTarget == null)
            {
                //此处须修改显示屏 不然会出现CameraTarget is already rendering to d3d swap chain issue
                Display.displays[displayIndex].Activate();
                Display.displays[displayIndex].SetRenderingResolution(Display.displays[displayIndex].systemWidth, Display.displays[displayIndex].systemHeight);
            }
        }
        // Started without a string name. OnDisable stops the string-started
        // CallPluginAtEndOfFrames loop instead.
        StartCoroutine(StartPlayer());
    }

    void OnDisable()
    {
        StopCoroutine("CallPluginAtEndOfFrames");
        Release();
    }

    /// <summary>
    /// Runs the plugin setup in a fixed order. Init must come before config, format, textures and
    /// the render loop, because all of them talk to the initialized plugin.
    /// </summary>
    IEnumerator StartPlayer()
    {
        yield return new WaitUntil(() => this != null);


        // The UI camera is switched off so Unity does not draw it on its own. The loop renders it
        // by hand after the plugin event, so UI sits above the 3D output.
        if (uiCamera)
        {
            uiCamera.enabled = false;
        }

        string compPath = "";
        string compPath156 = "";
        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            compPath = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix.png";
            compPath156 = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix156.png";
        }
        else
        {
            compPath = System.IO.Path.Combine(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "../../"), "pelvarel/CpMatrix.png");
            compPath156 = System.IO.Path.Combine(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "../../"), "pelvarel/CpMatrix156.png");
        }

        // The first image found wins. CpMatrix.png selects the 650C device, CpMatrix156.png
        // selects the 156C device, and with neither the default device runs without a compensation
        // texture.
        if (System.IO.File.Exists(compPath))
        {
            Debug.Log(compPath);
            LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice650C);
            LoadCompTex2D(compPath);
            LF3DRender.ConfigComTexture(CompRT);
        }
        else if (System.IO.File.Exists(compPath156))
        {
            Debug.Log(compPath156);
            LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice156C);
            LoadCompTex2D(compPath156);
            LF3DRender.ConfigComTexture(CompRT);
        }
        else
        {
            LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
        }

        InitDeviceConfig();
        LF3DRender.Set3DFormat(tileX_num, tileY_num);

        // SetupQuilt touches inputView and so creates the quilt texture here if it does not exist
        // yet.
        SetupQuilt();
        SetRenderTarget();

        yield return StartCoroutine("CallPluginAtEndOfFrames");
    }

    /// <summary>
    /// Maps the quilt's graphics format to the integer code the plugin expects, then registers the
    /// texture. Formats not listed fall back to 29, the same code as R8G8B8A8_SRGB.
    /// </summary>
    void SetupQuilt()
    {

        int color_format;
        switch (inputView.graphicsFormat)
        {
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB:
                color_format = 29;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm:
                color_format = 28;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SNorm:
                color_format = 31;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UInt:
                color_format = 30;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SInt:
                color_format = 32;
                break;

            case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_UNorm:
                color_format = 11;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SNorm:
                color_format = 13;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_UInt:
                color_format = 12;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SInt:
                color_format = 14;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_UInt:
                color_format = 3;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SInt:
                color_format = 4;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat:
                color_format = 10;
                break;
            case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat:
                color_format = 2;
                break;
            default:
                color_format = 29;
                break;
        }

        LF3DRender.ConfigTexture(inputView, color_format);
    }

    IEnumerator CallPluginAtEndOfFrames()
    {

        // Keeps running only while the component is enabled. Unity also stops coroutines when the
        // component is disabled.
        while (this.enabled)
        {
            // The plugin must run after the scene has rendered into the quilt for this frame.
            yield return new WaitForEndOfFrame();

            // Binding the RawImage texture makes the plugin's output land there. Without it, the
            // current frame target is used.
            if (renderTargetTexture != null)
            {
                Graphics.SetRenderTarget(renderTargetTexture);
            }
            GL.IssuePluginEvent(LF3DRender.GetRenderEvent(), 1);

            if (uiCamera)
            {
                uiCamera.Render();
            }
        }
    }

    /// <summary>
    /// A null RawImage means screen output, so nothing is created. Otherwise the texture is built
    /// once and reused across later calls.
    /// </summary>
    void SetRenderTarget()
    {
        if (renderTarget == null)
        {
            return;
        }

        if (!renderTargetTexture)
        {
            var rt = new RenderTexture(new RenderTextureDescriptor(Display.displays[displayIndex].systemWidth, Display.displays[displayIndex].systemHeight, RenderTextureFormat.Default)
            {
                graphicsFormat = graphicsFormat,
                depthBufferBits = 24
            });
            rt.name = renderTarget.name;
            rt.Create();
            renderTargetTexture = rt;
        }
        renderTarget.texture = renderTargetTexture;
        renderTarget.SetNativeSize();
        // On Direct3D11 the RawImage is rotated 180 degrees about X, which shows the texture
        // flipped vertically.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Direct3D11)
        {
            renderTarget.transform.rotation = Quaternion.Euler(180, 0, 0);
        }
        // Full alpha makes the image visible again after Release has set it transparent.
        renderTarget.color = new Color(1, 1, 1, 1);
    }


    /// <summary>
    /// Loads the compensation image at 3840x2160 and blits it into CompRT. The temporary Texture2D
    /// is destroyed afterwards, since only CompRT is kept.
    /// </summary>
    void LoadCompTex2D(string path)
    {
        Debug.Log("load compensation texture");
        Texture2D tex2d = TextureLoader.LoadImage(path,3840,2160);
        RenderTexture.active = CompRT;
        Graphics.Blit(tex2d, CompRT);
        Destroy(tex2d);
    }

    /// <summary>
    /// The plugin is released first, then the textures it was given. inputRT is nulled so inputView
    /// builds a fresh one on the next enable.
    /// </summary>
    void Release()
    {
        LF3DRender.ReleaseLF3DGraphic();

        if (inputRT)
        {
            inputRT.Release();
            DestroyImmediate(inputRT);
            inputRT = null;
        }

        if (renderTarget != null)
        {
            renderTarget.texture = null;
            renderTarget.color = new Color(1, 1, 1, 0);
        }

        if (renderTargetTexture != null && renderTargetTexture.IsCreated())
        {
            renderTargetTexture.Release();
            DestroyImmediate(renderTargetTexture);
            renderTargetTexture = null;
        }
    }
}

}
