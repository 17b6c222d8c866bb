/*
 * Drives two eye cameras that render side by side into one shared texture, which a native plugin
 * reads after each frame finishes rendering. On enable, a coroutine picks the device type from
 * whichever calibration image exists and loads that image into a compensation texture. It then
 * hands the format and textures to LF3DRender, switches from the main camera to the two eyes and
 * starts a loop that raises a plugin event at the end of every frame. Every LateUpdate moves the
 * main camera toward the tracked or last known face, sets its field of view from the scaled
 * physical screen, and copies its settings into both eyes spread by the interocular distance.
 * OnDisable detaches the eyes, releases the plugin graphics and destroys the textures this class
 * created.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Obbetia.Core.LF3D
{
    public class UrpLF3DCamera2: LFBaseCamera
    {
        #region Leia SR Camera properities
        [Header("Screen Metrics")]
        [Tooltip("屏幕物理尺寸（单位：米，默认15.6寸）")]
        public Vector2 displayReferenceSize = new Vector2(0.344f, 0.193f);
        [Tooltip("屏幕分辨率（单位：pixels），为0时自动获取")]
        public Vector2Int displayReferenceResolution;
        /// <summary>
        /// On the first read where either component is zero, both components are filled from the
        /// target display's system resolution and written back into the serialized field. Later
        /// reads return that stored value even if the display changes.
        /// </summary>
        public Vector2Int DisplayReferenceResolution
        {
            get
            {
                if (displayReferenceResolution.x == 0 || displayReferenceResolution.y == 0)
                {
                    // 为0时自动获取，反之采用当前值
                    displayReferenceResolution.x = Display.displays[MonoCamera.targetDisplay].systemWidth;
                    displayReferenceResolution.y = Display.displays[MonoCamera.targetDisplay].systemHeight;
                }

                return displayReferenceResolution;
            }
        }

        [Tooltip("最佳观看距离（（单位：米）")]
        public float viewingDistance = 0.55f;
        /// <summary>
        /// Offsets in meters from the camera's distance, scaled by ViewerScale and used only by the
        /// gizmos. With the defaults at scale 15, the green plane sits 1.95 units nearer than the
        /// screen plane and the blue plane 4.5 units beyond it.
        /// </summary>
        public float CoupledZoneDepth = -0.13f;
        public float UncoupledZoneDepth = 0.3f;
        [Tooltip("开关3D显示")]
        public bool stereo = true;
        [Header("Stereo Camera")]
        [Tooltip("左眼相机")] 
        [SerializeField]
        private Camera leftEye;
        [Tooltip("右眼相机")] 
        [SerializeField]
        private Camera rightEye;
        [Tooltip("左眼剔除层")]
        public int[] leftEyeExcludeLayers;
        [Tooltip("右眼剔除层")]
        public int[] rightEyeExcludeLayers;
        [Tooltip("双目融合纹理的颜色格式")] [SerializeField]
        private GraphicsFormat graphicsFormat = GraphicsFormat.R8G8B8A8_SRGB;
        
        [Header("Stereoscopy")] 
        private float interocularDistance = 0;
        /// <summary>
        /// Rate in meters per second at which the separation ramps up or down. At 0.001, going from
        /// 0 to 0.06 takes 60 seconds.
        /// </summary>
        public float v_interocular = 0.001f;
        
        
        [Tooltip("视图缩放比例（默认15）")]
        [Range(0.1f, 1000f)]
        public float ViewerScale = 15f;

        [Header("FaceTracking")]
        public EyeTrackerManager eyeTrackerManager;
        /// <summary>
        /// SmoothDamp state shared by both branches of updateCameraMotion, so switching between a
        /// tracked face and a lost face keeps the camera's current speed.
        /// </summary>
        private Vector3 velocity = Vector3.zero;
        [Header("Motion")]
        [Tooltip("平滑时间（单位：秒")]
        public float smoothTime = 0.01f;
        [Tooltip("x轴运动范围（单位：米")]
        public Vector2 X_axis = new Vector2(-0.25f, 0.25f);
        [Tooltip("y轴运动范围（单位：米")]
        public Vector2 Y_axis = new Vector2(-0.193f, 0.193f);
        [Tooltip("y轴运动范围（单位：米")]
        public Vector2 Z_axis = new Vector2(0.45f, 0.65f);
        [Tooltip("锁定相机Z轴运动")]
        public bool frozenZ_axis = false; 
        public bool enableMotion;
        
        
        /// <summary>
        /// Tile layout passed to Set3DFormat: two tiles across and one down, which matches the two
        /// half-width eye viewports.
        /// </summary>
        private int tileX_num = 2;
        private int tileY_num = 1;
        /// <summary>
        /// SetupQuilt overwrites both values from the display resolution before they are used.
        /// </summary>
        private int quiltX = 3840;
        private int quiltY = 2160;
        
        [Header("MultiView Texture")] 
        [Tooltip("双目融合纹理")]
        [SerializeField]
        private RenderTexture quiltRT;
        [Tooltip("HDR")]
        public bool HDR = false;

        [Header("RenderTarget")]
        [Tooltip("通过RawImage显示，否则直接显示到屏幕")]
        public RawImage renderTarget;
        private RenderTexture renderTargetTexture;

        private Camera _monoCamera;
        private Camera MonoCamera
        {
            get
            {
                if (_monoCamera == null)
                {
                    _monoCamera = GetComponent<Camera>();
                }

                return _monoCamera;
            }
        }

        private RenderTexture compRT = null;
        /// <summary>
        /// Created on first access at a fixed 3840x2160 with point filtering, whatever the display
        /// resolution; GetCompensation fills it.
        /// </summary>
        public RenderTexture Compensation
        {
            get
            {
                if (compRT == null)
                {
                    compRT = new RenderTexture(3840, 2160, 0, RenderTextureFormat.ARGB32);
                    compRT.graphicsFormat = GraphicsFormat.R8G8B8A8_UNorm;
                    compRT.filterMode = FilterMode.Point;
                    compRT.name = "compensation";
                    compRT.Create();
                }

                return compRT;
            }
        }

        void Awake()
        {
            CheckKey();
        }

        void OnEnable()
        {
            // When output goes straight to the screen rather than to a RawImage, the target
            // display is activated at its native resolution.
            if (Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.WindowsEditor)
            {
                // 不通过renderTarget显示、直接显示到屏幕时，需要手动激活目标displays
                if (renderTarget == null)
                {
                    Display.displays[MonoCamera.targetDisplay].Activate();
                    Display.displays[MonoCamera.targetDisplay].SetRenderingResolution(
                        Display.displays[MonoCamera.targetDisplay].systemWidth,
                        Display.displays[MonoCamera.targetDisplay].systemHeight);
                }
            }

            StartCoroutine(StartPlayer());
        }

        void OnDisable()
        {
            // Stopping by name matches the name-started loop in StartPlayer; the loop also ends by
            // itself once enabled turns false.
            StopCoroutine("CallPluginAtEndOfFrames");
            Release();
        }

        IEnumerator StartPlayer()
        {
            yield return new WaitUntil(() => this != null);
            string file, file156;
            // The first image takes priority over the second. When neither exists, the default
            // device is used and no compensation texture is configured.
            if (Application.platform == RuntimePlatform.Android)
            {
                file = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix.png";
                file156 = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix156.png";
            }
            else
            {
                string finalPath = Path.Combine(Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/");
                file = Path.Combine(finalPath, "CpMatrix.png");
                file156 = Path.Combine(finalPath, "CpMatrix156.png");
            }

            if (File.Exists(file))
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice650C);
                GetCompensation(file);
                LF3DRender.ConfigComTexture(Compensation);
            }
            else if(File.Exists(file156))
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice156C);
                GetCompensation(file156);
                LF3DRender.ConfigComTexture(Compensation);
            }
            else
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
            }
            InitDeviceConfig();
            // Set3DFormat runs only after the plugin graphics are initialized.
            LF3DRender.Set3DFormat(tileX_num, tileY_num);
            
            leftEye.gameObject.SetActive(true);
            rightEye.gameObject.SetActive(true);
            leftEye.enabled  = true;
            rightEye.enabled = true;
            // The main camera stops rendering but stays the source of settings that UpdateCamera
            // copies into each eye.
            MonoCamera.enabled = false;
            // The shared texture must exist before the plugin loop starts, because the eyes and
            // the plugin both use it.
            SetupQuilt();
            SetRenderTarget();
            // StartPlayer stays suspended on this loop until the loop exits.
            yield return StartCoroutine("CallPluginAtEndOfFrames");
        }

        private void OnDrawGizmos()
        {
            // Gizmos are drawn only in edit mode, where updateMonoCamera first brings the camera
            // up to date.
            if (Application.isPlaying)
            {
                return;
            }
            updateMonoCamera();
            float cameraDistance = Mathf.Abs(transform.localPosition.z);
            
            GetPlaneVector(cameraDistance, out Vector3 panel1, out Vector3 panel2, out Vector3 panel3,
                out Vector3 panel4);
            DrawRect(Color.yellow, panel1, panel2, panel3, panel4);
            
            // Green rectangle: the coupled depth plane. The connecting lines outline a frustum
            // slice joining it to the yellow screen plane.
            GetPlaneVector(cameraDistance + CoupledZoneDepth*ViewerScale, out Vector3 coupled1, out Vector3 coupled2, out Vector3 coupled3,
                out Vector3 coupled4);
            DrawRect(Color.green, coupled1, coupled2, coupled3, coupled4);

            Gizmos.DrawLine(panel1, coupled1);
            Gizmos.DrawLine(panel2, coupled2);
            Gizmos.DrawLine(panel3, coupled3);
            Gizmos.DrawLine(panel4, coupled4);
            
            GetPlaneVector(cameraDistance + UncoupledZoneDepth*ViewerScale, out Vector3 uncoupled1, out Vector3 uncoupled2, out Vector3 uncoupled3,
                out Vector3 uncoupled4);
            DrawRect(Color.blue, uncoupled1, uncoupled2, uncoupled3, uncoupled4);
            
            Gizmos.DrawLine(panel1, uncoupled1);
            Gizmos.DrawLine(panel2, uncoupled2);
            Gizmos.DrawLine(panel3, uncoupled3);
            Gizmos.DrawLine(panel4, uncoupled4);
        }
        
        /// <summary>
        /// Half height comes from the vertical field of view and half width from the aspect ratio.
        /// The rectangle's center is shifted by distance times x/z and y/z. With z negative, as
        /// updateCameraMotion sets it, a plane at distance |z| gets an offset of -x: a camera at
        /// (1,0,-8) gives xDis = -1, which centers that plane on the parent's origin.
        /// </summary>
        private void GetPlaneVector(float panelDistance, out Vector3 World_p0,out Vector3 World_p1,out Vector3 World_p2,out Vector3 World_p3)
        {
            //计算pane1的四顶点
            double h = panelDistance * Mathf.Tan(MonoCamera.fieldOfView * (0.5f * Mathf.Deg2Rad));
            double w = h * MonoCamera.aspect;
            float xDis = panelDistance * transform.localPosition.x / transform.localPosition.z;
            float yDis = panelDistance * transform.localPosition.y / transform.localPosition.z;
            
            Vector3 local_p0 = new Vector3(-(float) w + xDis, (float) h + yDis, panelDistance);
            Vector3 local_p1 = new Vector3((float) w + xDis, (float) h + yDis, panelDistance);
            Vector3 local_p2 = new Vector3(-(float) w + xDis, -(float) h + yDis, panelDistance);
            Vector3 local_p3 = new Vector3((float) w + xDis, -(float) h + yDis, panelDistance);

            World_p0 = transform.TransformPoint(local_p0);
            World_p1 = transform.TransformPoint(local_p1);
            World_p2 = transform.TransformPoint(local_p2);
            World_p3 = transform.TransformPoint(local_p3);
        }

        /// <summary>
        /// Corners arrive as top-left, top-right, bottom-left and bottom-right, so edges 0-1, 1-3,
        /// 0-2 and 2-3 trace the outline without drawing diagonals.
        /// </summary>
        private void DrawRect(Color color,Vector3 World_p0, Vector3 World_p1, Vector3 World_p2, Vector3 World_p3)
        {
            Gizmos.color = color;
            Gizmos.DrawLine(World_p0, World_p1);
            Gizmos.DrawLine(World_p1, World_p3);
            Gizmos.DrawLine(World_p0, World_p2);
            Gizmos.DrawLine(World_p2, World_p3);
        }

        /// <summary>
        /// HDR is updated first so any rebuilt shared texture exists before the eyes target it.
        /// Motion runs before UpdateCamera so the eyes copy this frame's position.
        /// </summary>
        void LateUpdate()
        {
            UpdateHDR();
            this.updateCameraMotion();
            UpdateCamera();
        }
        
        void OnValidate()
        {
            if (Application.isPlaying)
            {
                return;
            }

            this.updateMonoCamera();
        }

        /// <summary>
        /// The field of view is derived from the scaled screen height and the camera distance. For
        /// example, at scale 15 the height is 2.895 units; at a distance of 8.25, tan = 1.4475 /
        /// 8.25 ≈ 0.175, which gives a field of view of about 19.9 degrees.
        /// </summary>
        private void updateMonoCamera()
        {
            this.updateCameraMotion();
            float cameraDistance = Mathf.Abs(transform.localPosition.z);
            Vector2 currentScreenSize = displayReferenceSize * ViewerScale; 
            
            float tanHalfFov = currentScreenSize.y / 2f / cameraDistance;
            float fovInRadians = Mathf.Atan(tanHalfFov) * 2.0f;
            float Fov = fovInRadians * Mathf.Rad2Deg;
            // ResetAspect drops any earlier override before the aspect is set from the reference
            // resolution.
            MonoCamera.ResetAspect();
            MonoCamera.aspect = (float)DisplayReferenceResolution.x/ DisplayReferenceResolution.y;
            MonoCamera.fieldOfView = Fov;
            CalculateProjectMatrix2(MonoCamera, 0, currentScreenSize, transform.localPosition); 
        }

        IEnumerator CallPluginAtEndOfFrames()
        {
            while (enabled)
            {
                // Wait until all frame rendering is done
                yield return new WaitForEndOfFrame();
                // Issue a plugin event with arbitrary integer identifier.
                // The plugin can distinguish between different
                // things it needs to do based on this ID.
                // For our simple plugin, it does not matter which ID we pass here.
                if (renderTargetTexture != null)
                {
                    // Binds the RawImage's texture as the active target before the plugin event.
                    // Without a RawImage, whatever target is currently active stays bound.
                    Graphics.SetRenderTarget(renderTargetTexture);
                }
                GL.IssuePluginEvent(LF3DRender.GetRenderEvent(),1);
            }
        }

        private void UpdateHDR()
        {
            // Acts only when any of the three cameras disagrees with HDR, and then rebuilds the
            // shared texture.
            if (MonoCamera.allowHDR == HDR && leftEye.allowHDR == HDR && rightEye.allowHDR == HDR)
            {
                return;
            }

            leftEye.allowHDR = HDR;
            rightEye.allowHDR = HDR;
            MonoCamera.allowHDR = HDR;
            SetupQuilt();
        }
        
        private void UpdateCamera()
        {
            // Each eye sits half the scaled separation from center; 0.06 × 15 × 0.5 = 0.45 units
            // to each side.
            float halfDistance = interocularDistance * ViewerScale * 0.5f;
            // CopyFrom resets the eye every frame, including its culling mask, viewport and
            // target. That is why the rect, layer exclusions and target texture are all applied
            // after it, every frame.
            leftEye.CopyFrom(MonoCamera);
            leftEye.transform.localPosition = new Vector3(-halfDistance, 0, 0);
            leftEye.transform.localRotation = Quaternion.Euler(0, 0, 0);
            leftEye.rect = new Rect(0, 0, 0.5f, 1);
            foreach (var layer in leftEyeExcludeLayers)
            {
                leftEye.cullingMask &= ~(1 << layer);
            }

            rightEye.CopyFrom(MonoCamera);
            rightEye.transform.localPosition = new Vector3(halfDistance, 0, 0);
            rightEye.transform.localRotation = Quaternion.Euler(0, 0, 0);
            rightEye.rect = new Rect(0.5f, 0, 0.5f, 1);
            foreach (var layer in rightEyeExcludeLayers)
            {
                rightEye.cullingMask &= ~(1 << layer);
            }

            // Both eyes write into one texture, each into its own half through its viewport rect.
            leftEye.targetTexture = quiltRT;
            rightEye.targetTexture = quiltRT;
            Vector2 currentScreenSize = displayReferenceSize * ViewerScale; 
            // The eye index and the full scaled separation are passed along with the shared screen
            // size and the camera position.
            CalculateProjectMatrix2(leftEye, 0, currentScreenSize, transform.localPosition, halfDistance * 2);
            CalculateProjectMatrix2(rightEye, 1, currentScreenSize, transform.localPosition, halfDistance * 2);
        }

        private void updateCameraMotion()
        {
            if (!stereo)
            {
                interocularDistance = 0;
            }

            // With motion off, the camera position is left untouched and the separation snaps to
            // 0.06 or 0.
            if (!enableMotion)
            {
                interocularDistance = stereo ? 0.06f : 0;
                return;
            }

            float scaledViewingDistance = viewingDistance * ViewerScale;
            // The face counts as lost when there is no tracker or the reported depth is zero or
            // negative; the camera then eases toward the last known position.
            if (eyeTrackerManager == null || eyeTrackerManager.FacePosition().z <= 0)
            {
                // 用户离开相机或跟踪不到
                float signX = LF3DRender.SingX();
                float signY = LF3DRender.SingY();
                Vector3 lastFace = eyeTrackerManager != null ? eyeTrackerManager.LastFacePosition() : Vector3.zero;
                lastFace.x = signX * Mathf.Clamp(lastFace.x, X_axis.x, X_axis.y) * ViewerScale;
                // Vertical target: the clamped y plus half the screen height, scaled. A face at y
                // = 0 gives 0.0965 × 15 = 1.4475 units.
                lastFace.y = (signY * Mathf.Clamp(lastFace.y, Y_axis.x, Y_axis.y) + displayReferenceSize.y / 2) * ViewerScale;
                lastFace.z = Mathf.Clamp(lastFace.z, Z_axis.x, Z_axis.y) * ViewerScale;
                // The camera sits on the negative z side. When Z is frozen it uses
                // viewingDistance, e.g. 0.55 × 15 = 8.25 units, in place of the tracked depth.
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new   Vector3(lastFace.x, lastFace.y, frozenZ_axis ? (-1f*scaledViewingDistance) : (-1f * lastFace.z)), ref velocity, smoothTime);  
                transform.localRotation = Quaternion.Euler(0, 0, 0);
                // 看不到人
                if (interocularDistance > 0 && stereo)
                {
                    // While no one is seen, the separation shrinks toward zero and is clamped so
                    // it does not go negative.
                    interocularDistance -= Time.deltaTime * v_interocular;
                    if (interocularDistance < 0)
                    {
                        interocularDistance = 0;
                    }
                }
                return;
            }
            // While a face is tracked, the separation grows back toward 0.06 and is clamped there.
            if (interocularDistance < 0.06 && stereo)
            {
                interocularDistance += Time.deltaTime * v_interocular;
                if (interocularDistance > 0.06 )
                {
                    interocularDistance = 0.06f;
                }
            }
            float faceSignX = LF3DRender.SingX();
            float faceSignY = LF3DRender.SingY();
            Vector3 face = eyeTrackerManager.FacePosition();
            face.x = faceSignX * Mathf.Clamp(face.x, X_axis.x, X_axis.y) * ViewerScale;
            face.y = (faceSignY * Mathf.Clamp(face.y, Y_axis.x, Y_axis.y) + displayReferenceSize.y / 2) * ViewerScale;
            face.z = Mathf.Clamp(face.z, Z_axis.x, Z_axis.y) * ViewerScale;
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new   Vector3(face.x, face.y, frozenZ_axis ? (-1f*scaledViewingDistance) : (-1f * face.z)), ref velocity, smoothTime);  
            transform.localRotation = Quaternion.Euler(0, 0, 0);
        }

        /// <summary>
        /// Destroys any previous texture and creates one with the display's full width and half its
        /// height. A 3840x2160 display gives 3840x1080, which leaves each eye a 1920x1080 half.
        /// </summary>
        private void SetupQuilt()
        {
            if (quiltRT != null)
            {
                quiltRT.Release();
                DestroyImmediate(quiltRT);
            }

            quiltX = DisplayReferenceResolution.x;
            quiltY = DisplayReferenceResolution.y/2;
            
            RenderTextureDescriptor tDescriptor = new RenderTextureDescriptor(quiltX, quiltY, HDR?RenderTextureFormat.DefaultHDR:RenderTextureFormat.Default);
            tDescriptor.graphicsFormat = graphicsFormat;
            tDescriptor.depthBufferBits = 24;
            quiltRT = new RenderTexture(tDescriptor);
            quiltRT.name = "QuiltRT";
            quiltRT.Create();
            int format;
            // Translates the texture's graphics format into an integer code for ConfigTexture.
            // Formats not listed fall back to the same code as R8G8B8A8_SRGB.
            switch (quiltRT.graphicsFormat)
            {
                case GraphicsFormat.R8G8B8A8_SRGB:
                {
                    format = 29;
                    break;
                }
                case GraphicsFormat.R8G8B8A8_UNorm:
                {
                    format = 28;
                    break;
                }
                case GraphicsFormat.R8G8B8A8_SNorm:
                {
                    format = 31;
                    break;
                }
                case GraphicsFormat.R8G8B8A8_UInt:
                {
                    format = 30;
                    break;
                }
                case GraphicsFormat.R8G8B8A8_SInt:
                {
                    format = 32;
                    break;
                }
                case GraphicsFormat.R16G16B16A16_UNorm:
                {
                    format = 11;
                    break;
                }
                case GraphicsFormat.R16G16B16A16_SNorm:
                {
                    format = 13;
                    break;
                }
                case GraphicsFormat.R16G16B16A16_UInt:
                {
                    format = 12;
                    break;
                }
                case GraphicsFormat.R16G16B16A16_SInt:
                {
                    format = 14;
                    break;
                }
                case GraphicsFormat.R32G32B32A32_UInt:
                {
                    format = 3;
                    break;
                }
                case GraphicsFormat.R32G32B32A32_SInt:
                {
                    format = 4;
                    break;
                }
                case GraphicsFormat.R16G16B16A16_SFloat:
                {
                    format = 10;
                    break;
                }
                case GraphicsFormat.R32G32B32A32_SFloat:
                {
                    format = 2;
                    break;
                }
                default:
                {
                    format = 29;
                    break;
                }
            }
            
            LF3DRender.ConfigTexture(quiltRT, format);
        }

        /// <summary>
        /// Used only when a RawImage is assigned. The texture is created once at the display's
        /// system resolution and reused on later calls.
        /// </summary>
        private void SetRenderTarget()
        {
            if (renderTarget == null)
            {
                return;
            }
            if (!renderTargetTexture)
            {
                RenderTextureDescriptor tDescriptor =
                    new RenderTextureDescriptor(Display.displays[MonoCamera.targetDisplay].systemWidth,
                        Display.displays[MonoCamera.targetDisplay].systemHeight, RenderTextureFormat.Default);
                tDescriptor.graphicsFormat = graphicsFormat;
                tDescriptor.depthBufferBits = 24;
                RenderTexture renderTexture = new RenderTexture(tDescriptor);
                renderTexture.name = renderTarget.name;
                renderTexture.Create();
                renderTargetTexture = renderTexture;
            }
            renderTarget.texture = renderTargetTexture;
            renderTarget.SetNativeSize();
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Direct3D11)
            {
                // Under Direct3D11 the image is turned 180 degrees about the x axis, which flips
                // it vertically.
                renderTarget.transform.rotation = Quaternion.Euler(180, 0, 0);
            }

            // Full alpha makes the image visible; Release sets the alpha back to zero.
            renderTarget.color = new Color(1, 1, 1,1);
            Debug.Log("Setup renderTarget success!");
        }

        /// <summary>
        /// The image is loaded at 3840x2160 to match Compensation, copied into it on the GPU, and
        /// the temporary texture is then destroyed.
        /// </summary>
        private void GetCompensation(string path)
        {
            Debug.Log("load compensation");
            Texture2D texture2D = TextureLoader.LoadImage(path, 3840, 2160);
            RenderTexture.active = Compensation;
            Graphics.Blit(texture2D, Compensation);
            Destroy(texture2D);
        }

        /// <summary>
        /// The eyes are detached from the shared texture and the plugin graphics are released
        /// before that texture is destroyed.
        /// </summary>
        void Release()
        {
            leftEye.targetTexture = null;
            leftEye.enabled = false;
            rightEye.targetTexture = null;
            rightEye.enabled = false;
            LF3DRender.ReleaseLF3DGraphic();
            if (quiltRT && quiltRT.IsCreated())
            {
                quiltRT.Release();
                DestroyImmediate(quiltRT);
                quiltRT = null;
            }

            if (renderTarget != null)
            {
                // Image
                renderTarget.texture = null;
                renderTarget.color = new Color(1, 1, 1,0);
            }

            if (renderTargetTexture != null && renderTargetTexture.IsCreated())
            {
                renderTargetTexture.Release();
                DestroyImmediate(renderTargetTexture);
                renderTargetTexture = null;
            }
        }
        #endregion
    }
}
