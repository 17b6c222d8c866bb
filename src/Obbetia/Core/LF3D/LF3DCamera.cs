/*
 * Renders a two-view stereoscopic image for a light-field display and hands it to the LF3DRender
 * native plugin. The StartPlayer coroutine picks the device type from whichever compensation image
 * exists and configures the plugin. It then creates the quilt texture and the optional RawImage
 * target, and starts the render loop. In each pass of the loop, the stereo camera renders the left
 * and right eyes into temporary textures. These are drawn side by side into the quilt, and after
 * the end of the frame the plugin event composes the output. Separately, Update moves the camera
 * toward the tracked face, and the editor gizmos draw the panel and depth-zone planes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Obbetia.Core.LF3D;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.UI;



namespace Obbetia.Core.LF3D
{
    public class LF3DCamera : LFBaseCamera
    {
        /// <summary>
        /// Its height sets the vertical field of view in SetCameraFOV, and half of it sets the
        /// default camera height and the vertical offset of the tracked face.
        /// </summary>
        [Header("Screen Metrics")]
        [Tooltip("屏幕物理尺寸（单位：米，默认15.6寸）")]
        public Vector2 displayReferenceSize = new Vector2(0.344f, 0.193f);
        /// <summary>
        /// If either component is zero, the DisplayReferenceResolution getter fills this from the
        /// target display. The result sizes the quilt and every per-eye render.
        /// </summary>
        [Tooltip("屏幕分辨率（单位：pixels），为0时自动获取")]
        public Vector2Int displayReferenceResolution;


        /// <summary>
        /// A single camera that renders both eyes in turn. SetCameraFOV copies the mono camera's
        /// settings into it before each stereo pass, and SetupCam then shifts it sideways per eye.
        /// </summary>
        [Header("Stereo Camera")]
        [Tooltip("3D相机")]
        [SerializeField] private Camera stereoCamera;
        /// <summary>
        /// Cached by the MonoCamera getter. It is disabled once playback starts, but it still
        /// supplies the field of view, aspect ratio and target display.
        /// </summary>
        private Camera _monoCamera;
        /// <summary>
        /// When set, it is rendered explicitly after the plugin event on every pass of the render
        /// loop.
        /// </summary>
        [Header("UI Camera")]
        [Tooltip("设置2D UI Camera，用于显示2D UI")]
        public Camera uiCamera;

        [Header("FaceTracking")]
        public EyeTrackerManager eyeTrackerManager;


        [Header("Stereoscopy")]
        private float interocularDistance = 0.06f;
        [Tooltip("最佳观看距离（（单位：米）")]
        public float viewingDistance = 0.55f;
        [Tooltip("视图缩放比例（默认15）")]
        [Range(0.1f, 1000.0f)] public float ViewerScale = 15f;
        /// <summary>
        /// Depths in metres relative to the panel plane, used here only by the gizmos. With the
        /// defaults, the coupled plane is at 8.25 − 1.95 = 6.3 units and the uncoupled plane at
        /// 8.25 + 4.5 = 12.75 units.
        /// </summary>
        public float CoupledZoneDepth = -0.13f;
        public float UncoupledZoneDepth = 0.3f;


        [Header("Motion")]
        [Tooltip("平滑时间（单位：秒")]
        public float smoothTime = 0.3f;
        [Tooltip("最大速度（单位：米/秒")]
        public float maxSpeed = Mathf.Infinity;

        // 当前速度
        private Vector3 velocity = Vector3.zero;

        /// <summary>
        /// Clamp ranges in metres for the tracked face position, applied before scaling by
        /// ViewerScale.
        /// </summary>
        [Tooltip("x轴运动范围（单位：米")]
        public Vector2 X_axis = new Vector2(-0.25f, 0.25f);
        [Tooltip("y轴运动范围（单位：米")]
        public Vector2 Y_axis = new Vector2(-0.193f, 0.193f);
        [Tooltip("y轴运动范围（单位：米")]
        public Vector2 Z_axis = new Vector2(0.45f, 0.65f);


        [Header("Left Right Texture")]
        [Tooltip("左右格式纹理")]
        [SerializeField] private RenderTexture quiltRT;

        [Tooltip("纹理颜色格式")]
        [SerializeField] private GraphicsFormat graphicsFormat = GraphicsFormat.R8G8B8A8_UNorm;

        // 纹理列数
        private int tileX_num = 2;
        // 纹理行数
        private int tileY_num = 1;
        // 视图总数
        private int viewtotal = 2;

        // 左右视图纹理宽度
        private int quiltX = 3840;
        // 左右视图纹理高度
        private int quiltY = 2160;


        [Header("RenderTarget")]
        [Tooltip("通过RawImage显示，否则直接显示到屏幕")]
        public RawImage renderTarget;
        /// <summary>
        /// Created once by SetRenderTarget, bound before each plugin event, and destroyed in
        /// Release.
        /// </summary>
        private RenderTexture renderTargetTexture;
        
        private RenderTexture compRT;
        /// <summary>
        /// A temporary texture that is valid only within one iteration of the per-view loop in
        /// TakeSteroImage.
        /// </summary>
        private RenderTexture tileLT;

        public Vector2Int DisplayReferenceResolution
        {
            get
            {
                // Filled lazily on the first read and written back into the serialized field, so
                // later changes to the display are not picked up.
                if (displayReferenceResolution.x == 0 || displayReferenceResolution.y == 0)
                {
                    displayReferenceResolution.x = Display.displays[ MonoCamera.targetDisplay].systemWidth;
                    displayReferenceResolution.y  = Display.displays[ MonoCamera.targetDisplay].systemHeight;
                }
                return displayReferenceResolution;
            }
        }

        private Camera MonoCamera
        {
            get
            {
                if (_monoCamera == null) {
                    // Requires a Camera component on this same GameObject.
                    _monoCamera = GetComponent<Camera>();
                }
                return _monoCamera;
            }
        }
        
        public RenderTexture Compensation { 
            get
            {
                // Created on first access at a fixed 3840×2160 size with point filtering, so the
                // compensation texels are sampled without interpolation.
                if (compRT == null) { 
                    compRT = new RenderTexture(3840, 2160, 0, RenderTextureFormat.ARGB32);
                    compRT.graphicsFormat = GraphicsFormat.R8G8B8A8_UNorm;
                    compRT.filterMode = FilterMode.Point;
                    compRT.name = "compensation";
                    compRT.Create();
                }
                return compRT;
            }
        }
        
        private void Awake()
        {
            CheckKey();
        }

        void OnEnable()
        {
            // On Windows with no RawImage target, this activates the target display at its full
            // system resolution so the plugin output fills it.
            if (Application.platform == RuntimePlatform.WindowsPlayer
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (renderTarget == null)
                {
                    Display.displays[MonoCamera.targetDisplay].Activate();
                    Display.displays[MonoCamera.targetDisplay].SetRenderingResolution(Display.displays[ MonoCamera.targetDisplay].systemWidth, Display.displays[ MonoCamera.targetDisplay].systemHeight);
                }
            }
            StartCoroutine(StartPlayer());
        }

        IEnumerator StartPlayer()
        {
            yield return new WaitUntil(() => this != null);
            viewtotal = tileX_num * tileY_num;
            
            // The first file found wins: the 650C image is checked before the 156C image. If
            // neither exists, the default device type is used and no compensation texture is
            // configured.
            string compensation = "";
            string compensation156 = "";
            if (Application.platform == RuntimePlatform.Android)
            {
                compensation = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix.png";
                compensation156 = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix156.png";
            }
            else
            {
                compensation = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"),"pelvarel/CpMatrix.png");
                compensation156 = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"),"pelvarel/CpMatrix156.png");
            }
            
            if (File.Exists(compensation))
            {
                Debug.Log(compensation);
                // Initialises the plugin for this device type before the compensation texture is
                // loaded and passed to it.
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice650C);
                GetCompensation(compensation);
                LF3DRender.ConfigComTexture(Compensation);
                
            }
            else if (File.Exists(compensation156))
            {
                Debug.Log(compensation156);
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice156C);
                GetCompensation(compensation156);
                LF3DRender.ConfigComTexture(Compensation);
            }
            else
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
            }
            
            // 初始化设备
            InitDeviceConfig();
            
            // Tells the plugin the view grid, 2 columns by 1 row.
            LF3DRender.Set3DFormat(tileX_num, tileY_num);
            
            // The mono camera is disabled so that only the explicit stereo renders in the loop
            // produce the image.
            stereoCamera.gameObject.SetActive(true);
            MonoCamera.enabled = false;
            
            // Both textures must exist before the loop starts, because every pass draws into
            // quiltRT and binds renderTargetTexture.
            SetupQuilt();
            SetRenderTarget();
            
            // Started by name so that OnDisable can stop it with StopCoroutine(string).
            yield return StartCoroutine("CallPluginAtEndOfFrames");
        }

        void OnDisable()
        {
            StopCoroutine("CallPluginAtEndOfFrames");
            // Releases the plugin and destroys the quilt and target textures; StartPlayer builds
            // them again on the next OnEnable.
            Release();
        }

        void OnDrawGizmos()
        {
            // Refreshes the field of view and camera pose first, so the gizmo planes match the
            // current inspector values.
            OnValidate();
            float panelDistance = viewingDistance * ViewerScale;
            Vector3 World_p0;
            Vector3 World_p1;
            Vector3 World_p2;
            Vector3 World_p3;
            GetPlaneVector(panelDistance, out World_p0, out World_p1, out World_p2, out World_p3);
            DrawRect(Color.yellow, World_p0, World_p1, World_p2, World_p3);
            Vector3 World_p0_2;
            Vector3 World_p1_2;
            Vector3 World_p2_2;
            Vector3 World_p3_2;
            GetPlaneVector(panelDistance + CoupledZoneDepth * ViewerScale, out World_p0_2, out World_p1_2, out World_p2_2, out World_p3_2);
            DrawRect(Color.green, World_p0_2, World_p1_2, World_p2_2, World_p3_2);
            Gizmos.DrawLine(World_p0, World_p0_2);
            Gizmos.DrawLine(World_p1, World_p1_2);
            Gizmos.DrawLine(World_p2, World_p2_2);
            Gizmos.DrawLine(World_p3, World_p3_2);
            Vector3 World_p0_3;
            Vector3 World_p1_3;
            Vector3 World_p2_3;
            Vector3 World_p3_3;
            GetPlaneVector(panelDistance + UncoupledZoneDepth * ViewerScale, out World_p0_3, out World_p1_3, out World_p2_3, out World_p3_3);
            DrawRect(Color.blue, World_p0_3, World_p1_3, World_p2_3, World_p3_3);
            Gizmos.DrawLine(World_p0, World_p0_3);
            Gizmos.DrawLine(World_p1, World_p1_3);
            Gizmos.DrawLine(World_p2, World_p2_3);
            Gizmos.DrawLine(World_p3, World_p3_3);
        }

        void GetPlaneVector(float panelDistance, out Vector3 World_p0, out Vector3 World_p1, out Vector3 World_p2, out Vector3 World_p3)
        {
            // Half-height = distance × tan(fov / 2), with the degrees converted to radians by the
            // constant; half-width = half-height × aspect. With 8.25 units and about 19.9°, the
            // half-height is about 1.45.
            double y = (double)panelDistance * Mathf.Tan((float)(MonoCamera.fieldOfView * 0.5 * 0.017453292519943295));
            double x = y * MonoCamera.aspect;
            // Shifts the rectangle by the camera's local offset scaled by distance / z. With the
            // default pose (y = 1.4475, z = −8.25), offsetY = −1.4475.
            float offsetX = panelDistance * transform.localPosition.x / transform.localPosition.z;
            float offsetY = panelDistance * transform.localPosition.y / transform.localPosition.z;
            Vector3 local_p0 = new Vector3((float)(-x) + offsetX, (float)y + offsetY, panelDistance);
            Vector3 local_p1 = new Vector3((float)x + offsetX, (float)y + offsetY, panelDistance);
            Vector3 local_p2 = new Vector3((float)(-x) + offsetX, (float)(-y) + offsetY, panelDistance);
            Vector3 local_p3 = new Vector3((float)x + offsetX, (float)(-y) + offsetY, panelDistance);
            World_p0 = transform.TransformPoint(local_p0);
            World_p1 = transform.TransformPoint(local_p1);
            World_p2 = transform.TransformPoint(local_p2);
            World_p3 = transform.TransformPoint(local_p3);
        }

        void DrawRect(Color color, Vector3 World_p0, Vector3 World_p1, Vector3 World_p2, Vector3 World_p3)
        {
            // Corners p0 to p3 are top-left, top-right, bottom-left and bottom-right, so these
            // four lines trace the outline without crossing diagonals.
            Gizmos.color = color;
            Gizmos.DrawLine(World_p0, World_p1);
            Gizmos.DrawLine(World_p1, World_p3);
            Gizmos.DrawLine(World_p0, World_p2);
            Gizmos.DrawLine(World_p2, World_p3);
        }
        
        void Update()
        {
            updateCameraMotion();
        }

        void OnValidate()
        {
            SetCameraFOV();
            updateCameraMotion();
            // Computes the view matrix of the mono camera as a centre view: index 2 with zero eye
            // separation, unlike the indices 0 and 1 that SetupCam uses for the eyes.
            CalculateViewMatrix(MonoCamera, 2, viewingDistance * ViewerScale, 0.0f, transform.localPosition.x, transform.localPosition.y);
        }
    
        
        IEnumerator CallPluginAtEndOfFrames()
        {
            // The loop condition is re-checked only once per frame, after the plugin event and the
            // UI render.
            while (enabled) {
                TakeSteroImage();
                // Waits until the frame is rendered, then optionally binds the RawImage texture as
                // the target, then fires plugin event 1, which uses the quilt drawn earlier.
                yield return new WaitForEndOfFrame();
                if (renderTargetTexture != null ) {
                    Graphics.SetRenderTarget(renderTargetTexture);
                }
                GL.IssuePluginEvent(LF3DRender.GetRenderEvent(), 1);
            
                if (uiCamera) {
                    uiCamera.Render();
                }
            }
        }

        public void TakeSteroImage()
        {
            // 清空画面
            Graphics.SetRenderTarget(quiltRT);
            // Clears colour to black but leaves depth untouched, so tiles from the previous frame
            // cannot show through.
            GL.Clear(false, true, Color.black);

            // Camera.CopyFrom also copies the mono camera's transform, so SetupCam must run after
            // this to apply the eye offset.
            SetCameraFOV();

            // 设置Eye，纹理总数即相机数
            for (int view = 0; view < viewtotal; view++) {
                // 取出临时缓存区
                tileLT = RenderTexture.GetTemporary(new RenderTextureDescriptor(DisplayReferenceResolution.x, DisplayReferenceResolution.y, stereoCamera.allowHDR?RenderTextureFormat.DefaultHDR: RenderTextureFormat.Default) { depthBufferBits = 24 });
                SetupCam(stereoCamera, view);

                // 渲染
                stereoCamera.targetTexture = tileLT;
                stereoCamera.Render();

                Copy2QuiltRT(view, tileLT);

                stereoCamera.targetTexture = null;
                RenderTexture.ReleaseTemporary(tileLT);
            }
        }
        // 设置相机
        void SetupCam(Camera eye, int view)
        {
            // Eye 0 moves left by half the scaled separation and any other index moves right. With
            // the defaults this is ±0.45 units along the parent's x axis.
            float halfIpd = (float)(interocularDistance * ViewerScale * 0.5);
            // 平移
            eye.transform.localPosition = new Vector3(view == 0 ? -halfIpd : halfIpd, 0.0f, 0.0f);
            // 视图量
            float panelDistance = viewingDistance * ViewerScale;
            CalculateViewMatrix(eye, view, panelDistance, halfIpd * 2.0f, transform.localPosition.x, transform.localPosition.y);
        }
        
        void SetCameraFOV()
        {
            // Vertical field of view in degrees = 2 × atan(half screen height / viewing distance).
            // With the defaults, 2 × atan(0.0965 / 0.55) ≈ 19.9°. The aspect ratio comes from the
            // resolution, for example 3840 / 2160 ≈ 1.78.
            float fov = (float)(Mathf.Atan(displayReferenceSize.y / 2 / viewingDistance) * 360f / Math.PI);
            MonoCamera.ResetAspect();
            MonoCamera.aspect = (float)DisplayReferenceResolution.x / DisplayReferenceResolution.y;
            MonoCamera.fieldOfView = fov;
            stereoCamera.CopyFrom(this.MonoCamera);
        }

        void SetupQuilt()
        {
            // The previous quilt is released before a new one is created at the current display
            // resolution.
            if (quiltRT != null)
            {
                quiltRT.Release();
            }

            quiltX = DisplayReferenceResolution.x;
            quiltY = DisplayReferenceResolution.y;
            quiltRT = new RenderTexture(new RenderTextureDescriptor(quiltX, quiltY, RenderTextureFormat.Default)
            {
                graphicsFormat = graphicsFormat, depthBufferBits = 24
            });
            quiltRT.name = "QuiltRT";
            quiltRT.Create();
            int format;
            // Converts the Unity graphics format into the integer code the plugin expects. Any
            // format not listed falls back to the same code as R8G8B8A8_SRGB.
            switch (quiltRT.graphicsFormat)
            {
                case GraphicsFormat.R8G8B8A8_SRGB:
                    format = 29;
                    break;
                case GraphicsFormat.R8G8B8A8_UNorm:
                    format = 28;
                    break;
                case GraphicsFormat.R8G8B8A8_SNorm:
                    format = 31;
                    break;
                case GraphicsFormat.R8G8B8A8_UInt:
                    format = 30;
                    break;
                case GraphicsFormat.R8G8B8A8_SInt:
                    format = 32;
                    break;
                case GraphicsFormat.R16G16B16A16_UNorm:
                    format = 11;
                    break;
                case GraphicsFormat.R16G16B16A16_SNorm:
                    format = 13;
                    break;
                case GraphicsFormat.R16G16B16A16_UInt:
                    format = 12;
                    break;
                case GraphicsFormat.R16G16B16A16_SInt:
                    format = 14;
                    break;
                case GraphicsFormat.R32G32B32A32_UInt:
                    format = 3;
                    break;
                case GraphicsFormat.R32G32B32A32_SInt:
                    format = 4;
                    break;

                case GraphicsFormat.R16G16B16A16_SFloat:
                    format = 10;
                    break;
                case GraphicsFormat.R32G32B32A32_SFloat:
                    format = 2;
                    break;

                default:
                {
                    format = 29;
                    break;
                }
            }
            LF3DRender.ConfigTexture(quiltRT, format);
        }

        void updateCameraMotion()
        {

            float panelDistance = viewingDistance * ViewerScale;
            // A missing tracker or a face depth of zero or less counts as no face. The camera then
            // snaps to a fixed pose: x = 0, y = half the screen height × ViewerScale (1.4475 by
            // default), z = −8.25, with no rotation.
            if (eyeTrackerManager == null || eyeTrackerManager.FacePosition().z <= 0.0f)
            {
                // 设置相机位置
                transform.localPosition = new Vector3(0, displayReferenceSize.y / 2 / viewingDistance * panelDistance, -1f * panelDistance);
                transform.rotation = Quaternion.Euler(0, 0, 0);
                return;
            }

            // Axis signs supplied by the plugin flip the tracker's x and y axes to match the
            // display orientation.
            float signX = LF3DRender.SingX();
            float signY = LF3DRender.SingY();
            
            Vector3 face_position = eyeTrackerManager.FacePosition();
            Debug.Log("face position:" + face_position.ToString("F4"));
            // The face x is clamped, then scaled: for example, 0.3 m clamps to 0.25, which becomes
            // 3.75 units before the sign is applied. The y value also gains half the screen
            // height, so the centred height matches the untracked pose.
            face_position.x = signX * Mathf.Clamp(face_position.x, X_axis.x, X_axis.y) * ViewerScale;
            face_position.y = (float)(signY * Mathf.Clamp(face_position.y, Y_axis.x, Y_axis.y) + displayReferenceSize.y / 2.0) * ViewerScale;
            // Only x and y follow the face; z stays at the panel distance. Unlike the untracked
            // branch, this path does not reset rotation.
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(face_position.x, face_position.y, -1f * panelDistance), ref velocity, smoothTime, maxSpeed);
        }
        
        void SetRenderTarget()
        {
            if (renderTarget == null) return;
            if (!renderTargetTexture) {
                // Sized to the display's system resolution rather than the reference resolution,
                // and created only once across repeated calls.
                RenderTexture renderTexture = new RenderTexture(new RenderTextureDescriptor(Display.displays[ MonoCamera.targetDisplay].systemWidth, Display.displays[ MonoCamera.targetDisplay].systemHeight, RenderTextureFormat.Default)
                {
                    graphicsFormat = graphicsFormat, depthBufferBits = 24
                });
                renderTexture.name = renderTarget.name;
                renderTexture.Create();
                this.renderTargetTexture = renderTexture;
            }
            renderTarget.texture = this.renderTargetTexture;
            // Matches the RawImage size to the texture's pixel size.
            renderTarget.SetNativeSize();
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Direct3D11) {
                // On Direct3D 11, the image is turned 180° about the x axis to flip it vertically.
                renderTarget.transform.rotation = Quaternion.Euler(180, 0, 0);
            }
            // Full alpha makes the image visible; Release sets alpha to zero to hide it.
            renderTarget.color = new Color(1, 1, 1, 1);
        }
        
        void UpdateHDR(Camera camera)
        {
            // Rebuilds the quilt when the camera's HDR flag equals whether the quilt format is
            // DefaultHDR.
            if (camera.allowHDR == (quiltRT.format == RenderTextureFormat.DefaultHDR)) {
                SetupQuilt();
            }
        }

        void Release()
        {
            // Releases the plugin first, then detaches the camera target before the textures it
            // may reference are destroyed.
            LF3DRender.ReleaseLF3DGraphic();
            stereoCamera.targetTexture = null;
            if (quiltRT != null && quiltRT.IsCreated())
            {
                quiltRT.Release();
                DestroyImmediate(quiltRT);
                quiltRT = null;
            }
            if (renderTarget != null) {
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
        
        void Copy2QuiltRT(int view, Texture rt)
        {
            // Row index counted from the opposite end. With a 2×1 grid and a 3840-wide quilt, view
            // 0 lands at (0, 0) and view 1 at (1920, 0), each tile 1920×2160.
            int index = viewtotal - view - 1;
            int x = (view % tileX_num) * quiltX / tileX_num;
            int y = (index / tileX_num) * quiltY / tileY_num;
            Rect rect = new Rect(x, y, quiltX / tileX_num, quiltY / tileY_num);

            if (!quiltRT.IsCreated())
            {
                return;
            }
            Graphics.SetRenderTarget(quiltRT);
            GL.PushMatrix();
            // The top edge is set to 0, so y grows downward in pixel coordinates. The full eye
            // image is squeezed into its tile.
            GL.LoadPixelMatrix(0, quiltX, quiltY, 0);
            Graphics.DrawTexture(rect, rt);
            GL.PopMatrix();
        }

        void SetQuiltRTBackground(Texture rt)
        {
            // Covers the whole quilt with one texture, using the same pixel mapping as
            // Copy2QuiltRT.
            Rect rect = new Rect(0, 0, quiltX, quiltY);

            if (!quiltRT.IsCreated())
            {
                return;
            }
            Graphics.SetRenderTarget(quiltRT);
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, quiltX, quiltY, 0);
            Graphics.DrawTexture(rect, rt);
            GL.PopMatrix();
        }
        
        void GetCompensation(string path) { 
            Debug.Log("load compensation");
            // The image is loaded at 3840×2160 to match the Compensation texture, copied into it
            // on the GPU, and then the CPU-side Texture2D is destroyed.
            Texture2D tex = TextureLoader.LoadImage(path, 3840, 2160);
            RenderTexture.active = Compensation;
            Graphics.Blit(tex, Compensation);
            Destroy(tex);
        }
    }
}
