/*
 * Renders a grid of angled camera views into one tiled texture and hands it to the native display
 * plugin every frame. On enable it picks the display and tile size, then a coroutine looks for a
 * correction map to choose the device type, sizes the tiled texture and registers it with the
 * plugin, and starts the per-frame loop. Update turns the tracked face position into a smoothed
 * eye offset that every view's angle uses. At end of frame the plugin's render event draws to the
 * screen or to the RawImage texture, and the UI camera renders after it.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Obbetia.Core.LF3D
{
	/// <summary>
	/// 全息渲染脚本
	/// </summary>
    public class DeprecatedLF3DCamera : LFBaseCamera
	{
        #region Parameter
        [Header("Max Size")]
        [Tooltip("设置创建纹理尺寸的最大宽度")]
        public int MAX_QUILT_X_SIZE = 3840;
        [Tooltip("设置创建纹理尺寸的最大高度")]
        public int MAX_QUILT_Y_SIZE = 2160;
        [Header("MultiView")]
		[Tooltip("设置视差图的列数（即水平方向视差图数）")] 
		public int tileX_num = 2;
        [Tooltip("设置视差图的行数（即垂直方向视差图数）")]
        public int tileY_num = 1;
        [Header("Unit Picture Size")]
        [Tooltip("设置视差图的单元宽度")]
        public int tileX_size = 1920;
        [Tooltip("设置视差图的单元高度")]
        public int tileY_size = 1080;

        /// <summary>
        /// Recomputed in StartPlayer from the tile counts.
        /// </summary>
        private int viewtotal = 2;
        [Header("Total Size")]
        [Tooltip("设置创建纹理尺寸的宽")]
        [SerializeField]
        private int quiltX = 3840;
        [Tooltip("设置创建纹理尺寸的高")]
        [SerializeField]
        private int quiltY = 2160;

        [Header("Stereo Camera")]
        [Tooltip("3D相机")]
		[SerializeField] 
		private Camera stereoCamera;
        [Header("UI Camera")]
        [Tooltip("设置2D UI Camera，用于显示2D UI")] 
		public Camera uiCamera;
		[Header("Face Position")]
		[Tooltip("人脸位置信息")] 
		public float face_center_x;
        [Tooltip("人脸位置信息")] 
		public float face_center_y;

        [Header("Camera Follow")]
		[Tooltip("是否开启相机跟随")] 
		public bool followEnabled = false;
		[Tooltip("相机跟随速度")] 
		public float zoomVelocity = 1f;
		[Tooltip("相机要到达目标位置的近似时间")] 
		public float zoomTime = 0.5f;
        [Tooltip("视差图的颜色格式")]
        [SerializeField]
        private UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;
        [Header("MultiView Texture")]
        [Tooltip("视差图")]
        [SerializeField]
        private RenderTexture quiltRT;

        [Header("RenderTarget")]
        [Tooltip("通过RawImage显示，否则直接显示到屏幕")]
        public RawImage renderTarget;
        private RenderTexture renderTargetTexture;
        [Header("Target Display")]
        [Tooltip("指定显示器显示")]
        public int displayIndex=0;

        [Header("TrackerManager")]
		[Tooltip("人眼跟踪")] 
		[SerializeField]
		private EyeTrackerManager trackerManager;

        [Header("Other")]
        [Tooltip("立体相机相对于屏幕中心点的夹角，角度越大，三维显示深度越大")] 
		public float LFangle = 8f;
        [Tooltip("相机的采集范围，Size越大，则采集场景范围越大")] 
		public float size = 9.7f;

		private RenderTexture tileLT;
        private float sign_x;
        private float sign_y;
        private float face_center_x_delta = 0;
        private float lefteye_x;
        private float righteye_x;
        /// <summary>
        /// Half the gap between the eye offsets; Update eases it toward the plugin's parallax or
        /// toward zero.
        /// </summary>
        private float parallax_a = 50;
        [Header("Correct Map")]
        public RenderTexture compRT;


        /// <summary>
        /// Created on first read at 3840 by 2160 with point filtering, so texels are not blended
        /// when sampled; later reads return the same texture.
        /// </summary>
        public RenderTexture Compensation
        {
            get
            {
                if (compRT == null)
                {
                    compRT = new RenderTexture(3840, 2160, 0, RenderTextureFormat.ARGB32);
                    compRT.graphicsFormat=UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;
                    compRT.filterMode = FilterMode.Point;
                    compRT.name = "compensation";
                    compRT.Create();
                }

                return compRT;
            }
        }

        #endregion


        private void Awake()
        {
            CheckKey();
        }

        private void OnEnable ()
		{

            if (displayIndex >= Display.displays.Length)
            {
                displayIndex = 0;
            }

            // On Windows with no RawImage target, the chosen display is activated and set to its
            // full system resolution so output goes straight to it.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (renderTarget==null)
                {
                    Display.displays[displayIndex].Activate();
                    Display.displays[displayIndex].SetRenderingResolution(Display.displays[displayIndex].systemWidth, Display.displays[displayIndex].systemHeight);
                }
            }

            if (tileX_size == 0 || tileY_size == 0)
            {
                tileX_size = Display.displays[displayIndex].systemWidth / 2;
                tileY_size = Display.displays[displayIndex].systemHeight / 2;
            }
            StartCoroutine(StartPlayer());
        }

        /// <summary>
        /// 开启3D播放
        /// </summary>
        /// <returns></returns>
        IEnumerator StartPlayer()
        {
            yield return new WaitUntil(() => this != null);

            // Set before SetupQuilt and the frame loop, which both depend on the view count.
            viewtotal = tileX_num * tileY_num;

            string compPath,compPath156;
            // Whichever correction file exists picks the device type: the first path selects one
            // device, the second another, and with neither the default device is used and no
            // correction texture is configured.
            if (Application.platform == RuntimePlatform.Android)
            {
                compPath = "/storage/emulated/0/valroNex/Textures/CpMatrix.png";
                compPath156 = "/storage/emulated/0/valroNex/Textures/CpMatrix156.png";
            }
            else
            {
                compPath = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/CpMatrix.png");
                compPath156 = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/CpMatrix156.png");
            }

            if (File.Exists(compPath))
            {
                Debug.Log(compPath);
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice650C);
                GetCompensation(compPath);
                LF3DRender.ConfigComTexture(Compensation);
            }
            else if (File.Exists(compPath156))
            {
                Debug.Log(compPath156);
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice156C);
                GetCompensation(compPath156);
                LF3DRender.ConfigComTexture(Compensation);
            }
            else
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
            }

            InitDeviceConfig();

            LF3DRender.Set3DFormat(tileX_num, tileY_num);
            SetupQuilt();
            SetRenderTarget();
            // Read only after the device type is set above; until then the signs are zero, so
            // Update produces zero face offsets.
            sign_x = LF3DRender.SingX();
            sign_y = LF3DRender.SingY();

            // Hands over to the frame loop, which runs until the component is disabled.
            yield return StartCoroutine("CallPluginAtEndOfFrames");
        }

        private void Update()
        {
            if (!followEnabled) { return; }
            if (!trackerManager)
            {
                Debug.Log("trackerManager = null");
                return;
            }
                face_center_x = trackerManager.FacePosition().x;
                // Example with sign_x 1: x = 0.013 gives 0.013 * 50000 = 650, divided by 1.3 gives
                // 500, floored 500, divided by 50 gives 10.
                face_center_x = Mathf.Floor(face_center_x * 50000 / 1.3f) * sign_x / 50;
                face_center_y = trackerManager.FacePosition().y;
                // Example with sign_y 1: y = 0.002 gives 100 after scaling and flooring, then 2.
                face_center_y = Mathf.Floor(face_center_y * 50000) * sign_y / 50;


                // Easing with 1 - 0.0001^(dt * k) keeps the speed the same at any frame rate: at
                // 60 fps the factor is about 0.014 per frame toward the plugin parallax when z_l
                // is 1, about 0.13 toward zero when z_l is 0, and any other value drops to zero at
                // once.
                if (trackerManager.Z_L() == 1)
                {
                    parallax_a = Mathf.Lerp(parallax_a, LF3DRender.Parallax(), 1 - Mathf.Pow(0.0001f, Time.deltaTime * 0.09f));
                }
                else if (trackerManager.Z_L() == 0)
                {
                    parallax_a = Mathf.Lerp(parallax_a, 0f, 1 - Mathf.Pow(0.0001f, Time.deltaTime * 0.9f));
                }
                else
                {
                    parallax_a = 0f;
                }

                face_center_x_delta = Mathf.SmoothDamp(face_center_x_delta, face_center_x, ref zoomVelocity, zoomTime);

                // lefteye_x is the eye offset that TakeSteroImage passes to every view.
                lefteye_x = face_center_x_delta - parallax_a;
                righteye_x = face_center_x_delta + parallax_a;
			}

        //绘制相机采集范围（photoshoot range）
        void OnDrawGizmos()
        {
            float nearClip = stereoCamera.nearClipPlane;
            float farClip = stereoCamera.farClipPlane;

            // Example: field of view 60 and near clip 0.3 give a height of 2 * 0.3 * tan 30 =
            // 0.346, and width is that times aspect.
            float nearHeight = 2 * nearClip * Mathf.Tan(stereoCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nearWidth = nearHeight * stereoCamera.aspect;
            float farHeight = 2 * farClip * Mathf.Tan(stereoCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float farWidth = farHeight * stereoCamera.aspect;

            Vector3 nearTopLeft = new Vector3(stereoCamera.transform.localPosition.x - nearWidth / 2, stereoCamera.transform.localPosition.y + nearHeight / 2, stereoCamera.transform.localPosition.z + nearClip);
            Vector3 nearTopRight = new Vector3(stereoCamera.transform.localPosition.x + nearWidth / 2, stereoCamera.transform.localPosition.y + nearHeight / 2, stereoCamera.transform.localPosition.z + nearClip);
            Vector3 nearBottomLeft = new Vector3(stereoCamera.transform.localPosition.x - nearWidth / 2, stereoCamera.transform.localPosition.y - nearHeight / 2, stereoCamera.transform.localPosition.z + nearClip);
            Vector3 nearBottomRight = new Vector3(stereoCamera.transform.localPosition.x + nearWidth / 2, stereoCamera.transform.localPosition.y - nearHeight / 2, stereoCamera.transform.localPosition.z + nearClip);
            Vector3 farTopLeft = new Vector3(stereoCamera.transform.localPosition.x - farWidth / 2, stereoCamera.transform.localPosition.y + farHeight / 2, stereoCamera.transform.localPosition.z + farClip);
            Vector3 farTopRight = new Vector3(stereoCamera.transform.localPosition.x + farWidth / 2, stereoCamera.transform.localPosition.y + farHeight / 2, stereoCamera.transform.localPosition.z + farClip);
            Vector3 farBottomLeft = new Vector3(stereoCamera.transform.localPosition.x - farWidth / 2, stereoCamera.transform.localPosition.y - farHeight / 2, stereoCamera.transform.localPosition.z + farClip);
            Vector3 farBottomRight = new Vector3(stereoCamera.transform.localPosition.x + farWidth / 2, stereoCamera.transform.localPosition.y - farHeight / 2, stereoCamera.transform.localPosition.z + farClip);

            Vector3 nTL = stereoCamera.transform.parent.transform.TransformPoint(nearTopLeft);
            Vector3 nTR = stereoCamera.transform.parent.transform.TransformPoint(nearTopRight);
            Vector3 nBL = stereoCamera.transform.parent.transform.TransformPoint(nearBottomLeft);
            Vector3 nBR = stereoCamera.transform.parent.transform.TransformPoint(nearBottomRight);
            Vector3 fTL = stereoCamera.transform.parent.transform.TransformPoint(farTopLeft);
            Vector3 fTR = stereoCamera.transform.parent.transform.TransformPoint(farTopRight);
            Vector3 fBL = stereoCamera.transform.parent.transform.TransformPoint(farBottomLeft);
            Vector3 fBR = stereoCamera.transform.parent.transform.TransformPoint(farBottomRight);
            Gizmos.DrawLine(nTL, fTL);
            Gizmos.DrawLine(nTR, fTR);
            Gizmos.DrawLine(nBL, fBL);
            Gizmos.DrawLine(nBR, fBR);
            Gizmos.DrawLine(nTL, nTR);
            Gizmos.DrawLine(nTR, nBR);
            Gizmos.DrawLine(nTL, nBL);
            Gizmos.DrawLine(nBL, nBR);
            Gizmos.DrawLine(fTL, fTR);
            Gizmos.DrawLine(fTR, fBR);
            Gizmos.DrawLine(fTL, fBL);
            Gizmos.DrawLine(fBL, fBR);
        }


        private void OnDisable()
        {
            Release();
        }

        /// <summary>
        /// Each frame: render all views into the tiled texture, wait for Unity to finish rendering,
        /// point output at the RawImage texture if there is one, fire the plugin's render event,
        /// then draw the UI camera over the result.
        /// </summary>
        IEnumerator CallPluginAtEndOfFrames()
        {
            // Setting enabled to false does not stop a Unity coroutine by itself; this check ends
            // the loop on the next pass.
            while (this.enabled)
            {
                TakeSteroImage();
                // Wait until all frame rendering is done
                yield return new WaitForEndOfFrame();
                if (renderTargetTexture != null)
                {
                    // With no RawImage texture the render event runs with whatever target is
                    // active at end of frame.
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
        /// Clears the tiled texture's colour to black, keeping depth, then renders each view into a
        /// temporary tile and draws it into its cell; the camera target is reset and the tile
        /// released before the next view.
        /// </summary>
        public void TakeSteroImage()
        {
            Graphics.SetRenderTarget(quiltRT);
            GL.Clear(false, true, Color.black);
            for (int view = 0; view < viewtotal; ++view)
            {
                stereoCamera.ResetAspect();
                // The aspect comes from one tile, e.g. 1920 / 1080 = 1.778, and SetupCam uses it
                // to scale the horizontal projection shift.
                stereoCamera.aspect = (float)tileX_size / tileY_size;
                // HDR cameras get an HDR descriptor, but the graphicsFormat field then sets the
                // colour format either way.
                tileLT = RenderTexture.GetTemporary(new RenderTextureDescriptor(tileX_size, tileY_size, stereoCamera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default)
                {
                    graphicsFormat = graphicsFormat,
                    depthBufferBits = 24
                });
                // Every view gets the same eye offset; only the view index changes its angle.
                SetupCam(stereoCamera, view, lefteye_x, face_center_y);
                stereoCamera.targetTexture = tileLT;

                stereoCamera.Render();
                Copy2QuiltRT(view, tileLT);
                stereoCamera.targetTexture = null;
                RenderTexture.ReleaseTemporary(tileLT);

            }
        }

        /// <summary>
        /// Resets both matrices first so offsets never pile up across views or frames. The angle
        /// for view v is LFangle/2 - v/(viewtotal-1)*LFangle + 15*J_L with J_L = -x/250, and the
        /// offset is -50*tan(angle). Example: LFangle 8, two views, x 0: view 0 gets 4 degrees and
        /// an offset of about -3.50, view 1 gets -4 degrees and about +3.50. The vertical offset
        /// uses 5*L_L degrees in the same way.
        /// </summary>
        private void SetupCam(Camera eye, int view, float eyePositionX, float eyePositionY)
        {
            eye.ResetWorldToCameraMatrix();
            eye.ResetProjectionMatrix();

            float P_virtual = -1f * 50;

            float J_L = (-1 * eyePositionX / 250);
            float L_L = (-1 * eyePositionY / 250);

            float thatAngle_L = (float)(LFangle * 0.5 - (float)view / (viewtotal - 1) * LFangle + J_L * 15);
            float G_L = L_L * 5;
            float offset_XL = P_virtual * Mathf.Tan(thatAngle_L * Mathf.Deg2Rad);
            float offset_YL = P_virtual * Mathf.Tan(G_L * Mathf.Deg2Rad);
            Matrix4x4 worldMatrix = eye.worldToCameraMatrix;

            // The view matrix moves the camera by the offset, and the projection's m02 and m12
            // terms add a lens shift of offset/(size*aspect) and offset/size. Example: offset
            // -3.5, size 9.7, aspect 1.778 raise m02 by about 0.203.
            worldMatrix.m03 -= offset_XL;
            worldMatrix.m13 -= offset_YL;
            eye.worldToCameraMatrix = worldMatrix;
            Matrix4x4 projMatrix = eye.projectionMatrix;
            projMatrix.m02 -= offset_XL / (size * eye.aspect);
            projMatrix.m12 -= offset_YL / size;
            eye.projectionMatrix = projMatrix;
        }

        /// <summary>
        /// Sizes the tiled texture to the tile grid, shrinking both sides by one factor when it
        /// exceeds the maximums, then gives the texture and a format code to the plugin.
        /// </summary>
        private void SetupQuilt()
		{
			if (quiltRT != null) {
				quiltRT.Release();
			}

            int x = tileX_size * tileX_num;
            int y = tileY_size * tileY_num;
            if (x <= MAX_QUILT_X_SIZE && y <= MAX_QUILT_Y_SIZE)
            {
                quiltX = x;
                quiltY = y;
            }
            else
            {
                // Example: 1920 by 1080 tiles in 4 by 1 make 7680 by 1080; 7.11 is at least 1.78,
                // so the width caps at 3840 and the height becomes 3840 / 7680 * 1080 = 540.
                if ((float)x / y >= (float)MAX_QUILT_X_SIZE / MAX_QUILT_Y_SIZE)
                {
                    quiltX = MAX_QUILT_X_SIZE;
                    quiltY = (int)((float)MAX_QUILT_X_SIZE / x * y);
                }
                else
                {
                    quiltX = (int)((float)MAX_QUILT_Y_SIZE / y * x);
                    quiltY = MAX_QUILT_Y_SIZE;
                }
            }     

            // Always created with the Default format; the graphicsFormat field affects only the
            // per-view tiles and the RawImage texture.
            quiltRT = new RenderTexture(new RenderTextureDescriptor(quiltX, quiltY, RenderTextureFormat.Default)
            {
                depthBufferBits = 24
            });

            quiltRT.Create();

            // The plugin takes an integer code for the texture's graphics format; formats not
            // listed get the same code as R8G8B8A8_SRGB.
            int format;
            switch (quiltRT.graphicsFormat)
            {
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm:
                    format = 28;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB:
                    format = 29;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SNorm:
                    format = 31;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UInt:
                    format = 30;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SInt:
                    format = 32;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_UNorm:
                    format = 11;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SNorm:
                    format = 13;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_UInt:
                    format = 12;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SInt:
                    format = 14;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_UInt:
                    format = 3;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SInt:
                    format = 4;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat:
                    format = 10;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat:
                    format = 2;
                    break;
                default:
                    format = 29;
                    break;
            }

            LF3DRender.ConfigTexture(quiltRT, format);
        }

        /// <summary>
        /// With a RawImage, output goes to a texture at the display's system size, created once and
        /// reused on later calls; SetNativeSize then sizes the image to it. Under Direct3D11 the
        /// image is rotated 180 degrees about x.
        /// </summary>
        private void SetRenderTarget()
        {
            if (renderTarget != null)
            {
                if (!renderTargetTexture)
                {
                    RenderTexture renderTexture = new RenderTexture(new RenderTextureDescriptor(Display.displays[displayIndex].systemWidth, Display.displays[displayIndex].systemHeight, RenderTextureFormat.Default)
                    {
                        graphicsFormat = graphicsFormat,
                        depthBufferBits = 24
                    });
                    renderTexture.Create();
                    renderTargetTexture = renderTexture;
                }
                renderTarget.texture = renderTargetTexture;

                renderTarget.SetNativeSize();
                if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Direct3D11)
                {
                    renderTarget.transform.rotation = Quaternion.Euler(180f, 0, 0);
                }
            }
        }

        private void UpdateHDR(Camera camera)
        {
            bool cameraHDR = camera.allowHDR;
            bool quiltHDR = quiltRT.format == RenderTextureFormat.DefaultHDR;
            if (cameraHDR != (!quiltHDR))
            {
                SetupQuilt();
            }
        }


        /// <summary>
        /// Shuts down the native graphics first, then frees the tiled texture if it exists and was
        /// created.
        /// </summary>
        private void Release()
		{
			LF3DRender.ReleaseLF3DGraphic();
			if (quiltRT && quiltRT.IsCreated())
			{
				quiltRT.Release();
				DestroyImmediate(quiltRT);
			}
		}
        #region CopyTexture
        private void CopyToQuiltRT(int view, Texture rt)
        {
            int index = viewtotal - view - 1;
            int tileX = view % tileX_num;
            int tileY = index / tileX_num;

            Rect srcRect = new Rect(tileX * tileX_size, tileY * tileY_size, tileX_size, tileY_size);

            if (!quiltRT.IsCreated())
            {
                return;
            }

            Graphics.SetRenderTarget(quiltRT);

            GL.PushMatrix();
            GL.LoadPixelMatrix(0, quiltX, quiltY, 0);
            Graphics.DrawTexture(srcRect, rt);
            GL.PopMatrix();
        }

        /// <summary>
        /// Column is view % tileX_num and row is (viewtotal - view - 1) / tileX_num, so rows fill
        /// from the end of the view list. Example with a 2 by 2 grid: view 0 goes to column 0 row
        /// 1, view 2 to column 0 row 0, view 3 to column 1 row 0.
        /// </summary>
        private void Copy2QuiltRT(int view, Texture rt)
        {
            int index = viewtotal - view - 1;
            int tileX = view % tileX_num;
            int tileY = index / tileX_num;

            // Cell sizes come from the final texture size with integer division, so a scaled-down
            // texture still gets whole cells: 3840 by 540 over 4 by 1 gives 960 by 540 cells.
            Rect srcRect = new Rect(tileX * quiltX / tileX_num, tileY * quiltY / tileY_num, quiltX / tileX_num, quiltY / tileY_num);

            // If the tiled texture is not created, this view is not drawn this frame.
            if (!quiltRT.IsCreated())
            {
                return;
            }

            Graphics.SetRenderTarget(quiltRT);

            GL.PushMatrix();
            // Maps (0, 0) to the top left and (quiltX, quiltY) to the bottom right, in the same
            // pixel units as srcRect.
            GL.LoadPixelMatrix(0, quiltX, quiltY, 0);
            Graphics.DrawTexture(srcRect, rt);
            GL.PopMatrix();
        }
        #endregion


        /// <summary>
        /// Loads the correction image at 3840 by 2160 and blits it into Compensation; StartPlayer
        /// then passes that texture to the plugin.
        /// </summary>
        private void GetCompensation(string path)
        {
            Debug.Log("load compensation");
            Texture2D correction = TextureLoader.LoadImage(path, 3840, 2160);

            RenderTexture.active = Compensation;
            Graphics.Blit(correction, Compensation);
            Destroy(correction);
        }
    }
}
