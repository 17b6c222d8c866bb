/*
 * Drives a two-eye stereo camera rig for a light-field 3D display, and feeds its output to a
 * native LF3D renderer. StartPlayer chooses the device type from whichever compensation image
 * exists, then configures the renderer and builds a quilt texture. The left and right eye cameras
 * render side by side into that quilt, and after each frame CallPluginAtEndOfFrames issues the
 * renderer's plugin event. Each LateUpdate moves the rig toward the tracked face, blends the eye
 * separation between zero and DefaultIpd as stereo turns on or off, and copies the main camera
 * into both eyes. FixedUpdate maps window focus onto the stereo flag, and OnDisable frees every
 * texture and the renderer.
 */
using System;
using System.Diagnostics;
using System.Collections;
using Obbetia.Core.Utility;
using Obbetia.Core.LF3D;
using Obbetia.Core.StereoCore;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.IO;
using Debug = UnityEngine.Debug;

namespace Obbetia.Core
{
    public class ObbetiaCameraT2B : LFBaseCamera
    {
        /// <summary>
        /// When either component is zero, the DisplayReferenceResolution getter replaces both with
        /// the target display's system size the first time it is read.
        /// </summary>
        [Tooltip("屏幕分辨率（单位：pixels），为0时自动获取")]
        public UnityEngine.Vector2Int         displayReferenceResolution = new UnityEngine.Vector2Int();

        [Header("Screen Metrics")]
        [Tooltip("屏幕物理尺寸（单位：米，默认15.6寸）")]
        public UnityEngine.Vector2            displayReferenceSize = new UnityEngine.Vector2(0.344f, 0.193f);

        [Tooltip("最佳观看距离（（单位：米）")]
        public float                          viewingDistance = 0.55f;
        /// <summary>
        /// These copy the ObbetiaFrustum zone depths and are used only by the gizmo drawing, scaled
        /// by ViewerScale.
        /// </summary>
        public float                          CoupledZoneDepth = ObbetiaFrustum.CoupledZoneDepth;
        public float                          UncoupledZoneDepth = ObbetiaFrustum.UncoupledZoneDepth;

        [Header("Stereo Camera")]

        [Tooltip("左眼相机")]
        [UnityEngine.HideInInspector]public UnityEngine.Camera                  leftEye = null;

        [Tooltip("右眼相机")]
        [UnityEngine.HideInInspector]public UnityEngine.Camera                  rightEye = null;
        [Tooltip("左眼剔除层")]
        public int[]                          leftEyeExcludeLayers;
        [Tooltip("右眼剔除层")]
        public int[]                          rightEyeExcludeLayers;
        private UnityEngine.Camera                       _monoCamera = null;
 
        [Header("Motion")]
        [Tooltip("平滑时间（单位：秒")]
        public float                          smoothTime = 0.3f;
 
        /// <summary>
        /// Holds the SmoothDamp velocity between frames, so it must persist and must not be reset
        /// each frame or the motion would restart from rest.
        /// </summary>
        private Vector3                       velocity = Vector3.zero;
        [Tooltip("x轴运动范围（单位：米")]

        private UnityEngine.Vector2              X_axis = new UnityEngine.Vector2(-0.45f, 0.45f);
        [Tooltip("y轴运动范围（单位：米")]
        private UnityEngine.Vector2              Y_axis = new UnityEngine.Vector2(-0.393f, 0.393f);
        /// <summary>
        /// Clamp range for the face distance; the camera z becomes the negative of the clamped
        /// value, so the camera always stays between 0.28 and 0.88 in front of the screen plane.
        /// </summary>
        [Tooltip("y轴运动范围（单位：米")]
        private UnityEngine.Vector2             Z_axis = new UnityEngine.Vector2(0.28f, 0.88f);

        [Header("Stereoscopy")]
    
        private float                         interocularDistance;

        public float                          v_interocular = 0.001f;

        /// <summary>
        /// Multiplier from physical meters to scene units; nothing in this class assigns it after
        /// initialisation, so it stays 1.
        /// </summary>
        private float                         ViewerScale = 1f;

        [Header("FaceTracking")]
        public EyeTrackerManager              eyeTrackerManager;
        [Tooltip("锁定相机Z轴运动")]
        private bool                           frozenZ_axis = false;
        public bool                            enableMotion;

        /// <summary>
        /// Seconds since a valid face was last seen; it is reset to zero whenever one is seen.
        /// </summary>
        private float                          faceLostTimer;
        private float                          transitionTimer;
        /// <summary>
        /// While true, isInStereoMode gives the direction: true means the blend is heading to mono,
        /// false means it is heading to stereo.
        /// </summary>
        private bool                           isTransitioning;
        private bool                           isInStereoMode;
        /// <summary>
        /// Lets updateCameraMotion detect the frame on which the stereo flag changes.
        /// </summary>
        private bool                           wasStereoPreviously;
        // Types Of Output Textures
        [Header("MultiView Texture")]

        [Tooltip("双目融合纹理")]
        [SerializeField] 
        private UnityEngine.RenderTexture     quiltRT;
        [Tooltip("双目融合纹理的颜色格式")]
        [SerializeField]
        private UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB;
        [Tooltip("HDR")]
        public bool                           HDR = false;
        /// <summary>
        /// A 2x1 tile layout matches the two half-width eye viewports; quiltX and quiltY are
        /// overwritten by SetupQuilt.
        /// </summary>
        int tileX_num = 2,
            tileY_num = 1,
            quiltX = 3840, 
            quiltY = 2160;
        [Header("RenderTarget")]
        [Tooltip("通过RawImage显示，否则直接显示到屏幕")]
        public RawImage                      renderTarget = null;
        /// <summary>
        /// Created only when a RawImage is assigned; the plugin output is then drawn into it
        /// instead of the screen.
        /// </summary>
        RenderTexture                        renderTargetTexture;
        /// <summary>
        /// Created lazily by the Compensation getter and freed by Release.
        /// </summary>
        RenderTexture                        compRT;
        /// <summary>
        /// The getter writes the field back, so the display lookup happens once. For example, a 0x0
        /// setting on a 3840x2160 display becomes 3840x2160 and stays that way.
        /// </summary>
        public UnityEngine.Vector2Int         DisplayReferenceResolution
        {
            get
            {
                if (displayReferenceResolution.x == 0 || displayReferenceResolution.y == 0)
                {
                    displayReferenceResolution.x = Display.displays[ObbetiaCamera.ThisCam.targetDisplay].systemWidth;
                    displayReferenceResolution.y = Display.displays[ObbetiaCamera.ThisCam.targetDisplay].systemHeight;
                }
                return displayReferenceResolution;
            }
        }
        [UnityEngine.HideInInspector]
        [Tooltip("开关3D显示")]
        public bool                              stereo = true;
        /// <summary>
        /// Runs CheckKey before OnEnable starts the setup coroutine.
        /// </summary>
        private void                          Awake()
        {
            CheckKey();
        }

        private void                          OnEnable()
        {
            // On Windows without a RawImage, the target display is activated at its native size so
            // the plugin output goes straight to that display.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (renderTarget == null)
                {
                    Display.displays[ObbetiaCamera.ThisCam.targetDisplay].Activate();
                    Display.displays[ObbetiaCamera.ThisCam.targetDisplay].SetRenderingResolution(Display.displays[ObbetiaCamera.ThisCam.targetDisplay].systemWidth, Display.displays[ObbetiaCamera.ThisCam.targetDisplay].systemHeight);
                }
            }
            StartCoroutine(StartPlayer());
        }

        private void                          OnDisable()
        {
            // The stop is by string name, which matches only because StartPlayer starts this
            // coroutine with the string overload (nameof); the loop also ends once enabled is
            // false.
            StopCoroutine("CallPluginAtEndOfFrames");
            Release();
        }

        /// <summary>
        /// The setup order matters: it initialises the renderer, uploads compensation if found,
        /// applies the device config and tile format, switches rendering from the main camera to
        /// the eyes, builds the quilt, and then starts the per-frame plugin loop.
        /// </summary>
        private System.Collections.IEnumerator StartPlayer()
        {
            yield return new WaitUntil(() => this != null);
            string compensation = "";
            string compensation156 = "";

            // Android reads the images from a fixed folder on external storage; other platforms go
            // two directories above persistentDataPath.
            if(Application.platform == RuntimePlatform.Android)
            {
                compensation = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix.png";
                compensation156 = "/storage/emulated/0/ylDeviceConfig/Textures/CpMatrix156.png";
            }
            else
            {
                compensation = Path.Combine((Path.Combine(Application.persistentDataPath, "../../")), "pelvarel/CpMatrix.png");
                compensation156 = Path.Combine((Path.Combine(Application.persistentDataPath, "../../")), "pelvarel/CpMatrix156.png");
            }

            // The 650C image wins when both files exist; with neither, the default device is used
            // and no compensation texture is configured.
            if (File.Exists(compensation))
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice650C);
                GetCompensation(compensation);
                LF3DRender.ConfigComTexture(Compensation); 
            }
            else if (File.Exists(compensation156))
            {                
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDevice156C);
                GetCompensation(compensation156);
                LF3DRender.ConfigComTexture(Compensation);
            }
            else
            {
                LF3DRender.InitLF3DGraphic(LF3DRender.LF3DDeviceType.kLF3DDeviceDefault);
            }
            InitDeviceConfig();
            LF3DRender.Set3DFormat(tileX_num, tileY_num);
            leftEye.gameObject.SetActive(true);
            rightEye.gameObject.SetActive(true);
            leftEye.enabled = true;
            rightEye.enabled = true;
            // The main camera stops rendering; it is only a template for the FOV, aspect and
            // projection that UpdateCamera copies into each eye.
            ObbetiaCamera.ThisCam.enabled = false;
            // SetupQuilt calls ConfigTexture, so it runs after InitLF3DGraphic.
            SetupQuilt();
            SetRenderTarget();
            _myProcessId = Process.GetCurrentProcess().Id;
            // Started by name so that OnDisable can stop it by the same name.
            yield return StartCoroutine(nameof(CallPluginAtEndOfFrames));
        }
        #region Draw Panel
        /// <summary>
        /// In the Scene view, draws the screen plane at the camera's distance (orange), the coupled
        /// zone (blue) and the uncoupled zone (green) further out, with lines joining the matching
        /// corners.
        /// </summary>
        private void OnDrawGizmos()
        {
            updateMonoCamera();
            float distance = Mathf.Abs(this.transform.localPosition.z);

            GetPlaneVector(distance, out Vector3 panel_LeftTop, out Vector3 panel_RightTop, out Vector3 panel_LeftBottom, out Vector3 panel_RightBottom);
            DrawRect(new Color32(200, 125, 0, 255), panel_LeftTop, panel_RightTop, panel_LeftBottom, panel_RightBottom);

            GetPlaneVector(distance + CoupledZoneDepth * ViewerScale, out Vector3 coupled_LeftTop, out Vector3 coupled_RightTop, out Vector3 coupled_LeftBottom, out Vector3 coupled_RightBottom);
            DrawRect(new Color32(30, 144, 255, 255), coupled_LeftTop, coupled_RightTop, coupled_LeftBottom, coupled_RightBottom);
            Gizmos.DrawLine(panel_LeftTop, coupled_LeftTop);
            Gizmos.DrawLine(panel_RightTop, coupled_RightTop);
            Gizmos.DrawLine(panel_LeftBottom, coupled_LeftBottom);
            Gizmos.DrawLine(panel_RightBottom, coupled_RightBottom);

            GetPlaneVector(distance + UncoupledZoneDepth * ViewerScale, out Vector3 uncoupled_LeftTop, out Vector3 uncoupled_RightTop, out Vector3 uncoupled_LeftBottom, out Vector3 uncoupled_RightBottom);
            DrawRect(new Color32(60, 179, 113, 255), uncoupled_LeftTop, uncoupled_RightTop, uncoupled_LeftBottom, uncoupled_RightBottom);
            Gizmos.DrawLine(panel_LeftTop, uncoupled_LeftTop);
            Gizmos.DrawLine(panel_RightTop, uncoupled_RightTop);
            Gizmos.DrawLine(panel_LeftBottom, uncoupled_LeftBottom);
            Gizmos.DrawLine(panel_RightBottom, uncoupled_RightBottom);
        }
        
        /// <summary>
        /// Builds a rectangle at panelDistance in camera-local space: half-height h = d*tan(fov/2)
        /// and half-width w = h*aspect. It is then shifted by d*x/z and d*y/z so it stays centred
        /// on the ray from the camera toward its parent's origin. For example, with the camera at
        /// (0.1, 0, -0.5) and d = 0.5, move_x = -0.1, so the panel centre lands on the parent
        /// origin. A localPosition.z of zero makes these offsets infinite.
        /// </summary>
        private void GetPlaneVector(float panelDistance, out Vector3 World_p0, out Vector3 World_p1, out Vector3 World_p2, out Vector3 World_p3)
        {
            double h = panelDistance * Mathf.Tan((float)(ObbetiaCamera.ThisCam.fieldOfView * 0.5 * (Math.PI / 180)));
            double w = h * ObbetiaCamera.ThisCam.aspect;
            float move_x = panelDistance * this.transform.localPosition.x / this.transform.localPosition.z;
            float move_y = panelDistance * this.transform.localPosition.y / this.transform.localPosition.z;

            Vector3 panel_p0 = new Vector3((float)(-w) + move_x, (float)(h) + move_y, panelDistance);
            Vector3 panel_p1 = new Vector3((float)(w)  + move_x, (float)(h) + move_y, panelDistance);
            Vector3 panel_p2 = new Vector3((float)(-w) + move_x, (float)(-h) + move_y, panelDistance);
            Vector3 panel_p3 = new Vector3((float)(w)  + move_x, (float)(-h) + move_y, panelDistance);

            World_p0 = this.transform.TransformPoint(panel_p0);
            World_p1 = this.transform.TransformPoint(panel_p1);
            World_p2 = this.transform.TransformPoint(panel_p2);
            World_p3 = this.transform.TransformPoint(panel_p3);
        }

        /// <summary>
        /// Draws the four edges of a quad; the corners are expected as left-top, right-top,
        /// left-bottom, right-bottom.
        /// </summary>
        private void DrawRect(Color color, Vector3 World_LeftTop, Vector3 World_RightTop, Vector3 World_LeftBottom, Vector3 World_RightBottom)
        {
            Gizmos.color = color;
            Gizmos.DrawLine(World_LeftTop, World_RightTop);
            Gizmos.DrawLine(World_RightTop, World_RightBottom);
            Gizmos.DrawLine(World_LeftTop, World_LeftBottom);
            Gizmos.DrawLine(World_LeftBottom, World_RightBottom);
        }

        #endregion

        /// <summary>
        /// Order matters: HDR may rebuild the quilt first, then the rig moves and the main camera's
        /// FOV is updated, and only then does UpdateCamera copy that camera into the eyes.
        /// </summary>
        private void                        LateUpdate()
        {

            UpdateHDR();
           
            updateMonoCamera();
            UpdateCamera();
        }

        private void                        FixedUpdate()
        {
            bool focus = HasFocus();
            // This overwrites the inspector value every physics step, so displayReferenceSize
            // follows ObbetiaProvider.DisplaySize times fovScaleFactor.
            displayReferenceSize = ObbetiaProvider.DisplaySize*fovScaleFactor;
            // Focus changes turn stereo on or off only while enableStereo is set; otherwise the
            // stored focus state is left unchanged.
            if (focus != _isFocused && enableStereo)
            {
                Debug.Log("Focus:" + focus);
                _isFocused = focus;
                SwitchScreen3D(focus);
            }
        }


        private void                       OnValidate()
        {
            // In the editor this keeps the preview camera in step with inspector edits; during
            // play LateUpdate already does this.
            if (Application.isPlaying)
            {
                return;
            }
           
            updateMonoCamera();
        }



        private void                       updateMonoCamera()
        {
            // The motion update runs first, so camDist below uses this frame's position.
            updateCameraMotion();
            
            float camDist = Mathf.Abs(this.transform.localPosition.z);
            
            // Adjust mono cam fov to cover the viewing volume
            
            UnityEngine.Vector2 viewSize = displayReferenceSize * ViewerScale;
            
            // The vertical FOV makes the frustum exactly span the screen height at the camera's
            // distance. For example, a height of 0.193 at a distance of 0.55 gives
            // 2*atan(0.0965/0.55), about 19.9 degrees.
            float FOV = (float)(Mathf.Atan(viewSize.y / 2 / camDist) * 2.0 * Mathf.Rad2Deg);
            // ResetAspect clears any earlier override before the aspect is set from the reference
            // resolution.
            ObbetiaCamera.ThisCam.ResetAspect();
            ObbetiaCamera.ThisCam.aspect = (float)((double)DisplayReferenceResolution.x / DisplayReferenceResolution.y);
            ObbetiaCamera.ThisCam.fieldOfView = FOV;
            
            // The centre camera gets eye index 0 and zero separation.
            CalculateProjectMatrix2(ObbetiaCamera.ThisCam, 0, viewSize, base.transform.localPosition, 0f);
        }
        #region Handing

        // Plugin function to handle a specific rendering event

        private IEnumerator                CallPluginAtEndOfFrames()
        {
           
            while (this.enabled)
            {
                // Wait until all frame rendering is done
                yield return new WaitForEndOfFrame();

                //Set final render target
                if (this.renderTargetTexture != null)
                {
                    // With a RawImage, the plugin draws into renderTargetTexture; otherwise it
                    // draws into whatever target is active at the end of the frame.
                    Graphics.SetRenderTarget(this.renderTargetTexture);
                }
                // Issue a plugin event with arbitrary integer identifier.
                // The plugin can distinguish between different
                // things it needs to do based on this ID.
                // For our simple plugin, it does not matter which ID we pass here.
                GL.IssuePluginEvent(LF3DRender.GetRenderEvent(), 1);
            }
            
        }

        /// <summary>
        /// A small state machine for the eye separation. Turning stereo on starts a mono-to-stereo
        /// blend, and turning it off zeroes the separation at once. A lost face starts a
        /// stereo-to-mono blend after stereoToMonoDelay, and a returning face starts a blend back.
        /// </summary>
        private void                      updateCameraMotion()
        {
    
            if (stereo != wasStereoPreviously)
            {
                wasStereoPreviously = stereo;
                if (stereo)
                {
                    isInStereoMode = false;
                    isTransitioning = true;
                    transitionTimer = 0;
                }
            }
            // This early return also skips UpdateCameraTransform, so in mono the camera stops
            // following the face.
            if (!stereo)
            {
                interocularDistance = 0;
                isInStereoMode = false;
                return;
            }
            // Validity uses FacePosition().z > 0, while UpdateCameraTransform follows
            // LastFacePosition, so the camera keeps aiming at the last known face after tracking
            // is lost.
            bool isFacePosValid = (eyeTrackerManager != null && eyeTrackerManager.FacePosition().z > 0.0);

            if (isFacePosValid)
            {
                // 有效人脸出现，重置计时器
                faceLostTimer = 0;

                // 如果不在立体模式且没有正在进行过渡
                if (!isInStereoMode && !isTransitioning)
                {
                    // 开始过渡到立体模式
                    isTransitioning = true;
                    transitionTimer = 0;
                }
            }
            else
            {
                // 无有效人脸
                faceLostTimer += Time.deltaTime;

                // 如果丢失人脸超过设定的延迟时间，且当前处于立体模式
                if (faceLostTimer >= stereoToMonoDelay && isInStereoMode && !isTransitioning)
                {
                    // 开始从立体模式过渡到单目模式
                    isTransitioning = true;
                    transitionTimer = 0;
                }
            }

            // 如果正在过渡
            if (isTransitioning)
            {
                transitionTimer += Time.deltaTime;

                // 根据当前模式选择合适的过渡时间
                float currentTransitionDuration = isInStereoMode ? stereoToMonoDuration : monoToStereoDuration;

                // 如果达到过渡时间，完成过渡
                if (transitionTimer >= currentTransitionDuration)
                {
                    // 过渡完成
                    isTransitioning = false;
                    isInStereoMode = !isInStereoMode;
                        
                    // 设置目标双目间距
                    interocularDistance = isInStereoMode ? ObbetiaFrustum.DefaultIpd : 0;
                }
                else
                {
                    // 过渡中，计算插值比例
                    float t = transitionTimer / currentTransitionDuration;

                    // 根据当前模式和进度设置插值的目标值
                    interocularDistance = isInStereoMode ?
                        Mathf.Lerp(ObbetiaFrustum.DefaultIpd, 0, t) :
                        Mathf.Lerp(0, ObbetiaFrustum.DefaultIpd, t);
                }
            }        
            // 更新相机位置和旋转
            UpdateCameraTransform();
        }

       /// <summary>
       /// The face is clamped to the axis ranges, mirrored by the renderer's SingX/SingY signs, and
       /// placed at negative z in front of the screen plane; SmoothDamp then eases toward that
       /// point over about smoothTime. For example, a face at (0.6, 0.1, 0.2) with both signs 1
       /// targets (0.45, 0.1, -0.28).
       /// </summary>
       private void UpdateCameraTransform()
        {
            float scaledViewingDistance = viewingDistance * ViewerScale;
  
            float signX = LF3DRender.SingX();
            float signY = LF3DRender.SingY();
            UnityEngine.Vector3 face = eyeTrackerManager != null ? eyeTrackerManager.LastFacePosition() : Vector3.zero;

            face.x = signX*Mathf.Clamp(face.x, X_axis.x, X_axis.y) * ViewerScale;
            face.y = signY * Mathf.Clamp(face.y, Y_axis.x, Y_axis.y);
            face.z = Mathf.Clamp(face.z, Z_axis.x, Z_axis.y) * ViewerScale;                 
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new UnityEngine.Vector3(face.x, face.y, frozenZ_axis ? -1f*scaledViewingDistance: -1f*face.z), ref velocity, smoothTime);
            // Rotation is forced to identity, so the projection handles off-axis viewing rather
            // than turning the camera.
            transform.localRotation = Quaternion.Euler(0, 0, 0);
        }
        #endregion
        #region Camera
        /// <summary>
        /// Each eye copies the main camera, sits at half the separation either side of it, and
        /// renders into its own half of the quilt. It then gets a projection computed for eye index
        /// 0 or 1.
        /// </summary>
        private void                   UpdateCamera()
        {
            float halfEyeDistance = (float)(interocularDistance * ViewerScale * 0.5);

            leftEye.CopyFrom(ObbetiaCamera.ThisCam);
            leftEye.transform.localPosition = new UnityEngine.Vector3(-halfEyeDistance, 0, 0);
            leftEye.transform.localRotation = Quaternion.Euler(0, 0, 0);
            leftEye.rect = new UnityEngine.Rect(0, 0, 0.5f, 1);
            foreach (int layer in leftEyeExcludeLayers)
            {
                // CopyFrom restores the main camera's culling mask every frame, so the excluded
                // layer bits are cleared again each time. For example, layer 8 clears bit 256.
                leftEye.cullingMask &= ~(1 << layer);
            }

            rightEye.CopyFrom(ObbetiaCamera.ThisCam);
            rightEye.transform.localPosition = new UnityEngine.Vector3(halfEyeDistance, 0, 0);
            rightEye.transform.localRotation = Quaternion.Euler(0, 0, 0);
            rightEye.rect = new UnityEngine.Rect(0.5f, 0, 0.5f, 1);
            foreach (int layer in rightEyeExcludeLayers)
            {
                rightEye.cullingMask &= ~(1 << layer);
            }

            // The targets are assigned after CopyFrom, so the copied settings cannot replace them.
            leftEye.targetTexture = quiltRT;
            rightEye.targetTexture = quiltRT;

            UnityEngine.Vector2 viewSize = displayReferenceSize * ViewerScale;
            CalculateProjectMatrix2(leftEye, 0, viewSize, base.transform.localPosition, halfEyeDistance * 2);
            CalculateProjectMatrix2(rightEye, 1, viewSize, base.transform.localPosition, halfEyeDistance * 2);
        }

        /// <summary>
        /// Rebuilds the quilt at full display width and half display height. For example, 3840x2160
        /// gives 3840x1080, which is 1920x1080 per eye. HDR forces a 16-bit float format over the
        /// graphicsFormat field, and the renderer is told about the new texture through an integer
        /// format code.
        /// </summary>
        private void                   SetupQuilt()
        {
            // Destroy if it exists
            if (quiltRT != null)
            {
                quiltRT.Release();
                DestroyImmediate(quiltRT);
            }
            // Calculate Quilt Resolution
            quiltX = DisplayReferenceResolution.x;
            quiltY = DisplayReferenceResolution.y / 2;
            quiltRT = new RenderTexture(new RenderTextureDescriptor(quiltX, quiltY, HDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default)
            {
                graphicsFormat = HDR ? UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat : this.graphicsFormat, depthBufferBits = 24
            });
            
            quiltRT.name = "QuiltRT";
            quiltRT.Create();
            int format = 0;
            // Formats without a case, such as R8G8B8A8_SFloat-free variants or depth formats, get
            // the same code as R8G8B8A8_SRGB.
            switch(quiltRT.graphicsFormat)
            {
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB:
                    format = 0x1D;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm:
                    format = 0x1C;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SNorm:
                    format = 0x1F;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UInt:
                    format = 0x1E;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SInt:
                    format = 0x20;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_UNorm:
                    format = 0x0B;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SNorm:
                    format = 0x0D;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_UInt:
                    format = 0x0C;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SInt:
                    format = 0x0E;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_UInt:
                    format = 0x03;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SInt:
                    format = 0x04;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R16G16B16A16_SFloat:
                    format = 0x0A;
                    break;
                case UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat:
                    format = 0x02;
                    break;
                default:
                    format = 0x1D;
                    break;
            }

            LF3D.LF3DRender.ConfigTexture(quiltRT, format);
      
        }
        #endregion
        #region MonoView
        /// <summary>
        /// This only sets the flag; updateCameraMotion reacts to the change on its next run.
        /// </summary>
        public override void SwitchScreen3D(bool focus)
        {
            stereo = focus;
        }
        #endregion

        #region HDR
        /// <summary>
        /// The quilt is rebuilt only when any of the three cameras disagrees with HDR, because the
        /// quilt's format depends on it.
        /// </summary>
        void UpdateHDR()
        {
            if (ObbetiaCamera.ThisCam.allowHDR != HDR 
                || leftEye.allowHDR != HDR
                || rightEye.allowHDR != HDR)
            {
                leftEye.allowHDR = HDR;
                rightEye.allowHDR =HDR;

                ObbetiaCamera.ThisCam.allowHDR = HDR;
                
                SetupQuilt();
            }
        }
        #endregion
        #region Render Target
        /// <summary>
        /// Only used in RawImage mode. The texture is created once at the display's system size,
        /// and the image is sized to it. On Direct3D11 the image is flipped by a 180-degree x
        /// rotation. Alpha is set to 1 to show it, which Release reverses with alpha 0.
        /// </summary>
        private void                       SetRenderTarget()
        {
            if (renderTarget == null) return;
            if (!renderTargetTexture)
            {
                RenderTexture tmpTexture = new RenderTexture(new RenderTextureDescriptor(Display.displays[ObbetiaCamera.ThisCam.targetDisplay].systemWidth, Display.displays[ObbetiaCamera.ThisCam.targetDisplay].systemHeight, RenderTextureFormat.Default)
                {
                    graphicsFormat = this.graphicsFormat, depthBufferBits = 24
                });
                tmpTexture.name = renderTarget.name;
                tmpTexture.Create();
                renderTargetTexture = tmpTexture;
            }
            renderTarget.texture = renderTargetTexture;
            renderTarget.SetNativeSize();

            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Direct3D11)
                renderTarget.transform.rotation = Quaternion.Euler(180, 0, 0);

            renderTarget.color = new Color(1, 1, 1, 1);
            Debug.Log("Setup renderTarget success!");
        }
        #endregion

        #region Compensation

        /// <summary>
        /// A fixed 3840x2160 texture with point filtering, so compensation texels are read as-is
        /// rather than blended.
        /// </summary>
        public RenderTexture                   Compensation
        {
            get
            {
                if (compRT == null)
                {
                    compRT = new RenderTexture(3840, 2160, 0, RenderTextureFormat.ARGB32);

                    compRT.graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm;
                    compRT.filterMode = FilterMode.Point;
                    compRT.name = "compensation";
                    compRT.Create();
                }
                return compRT;
            }
        }



        private void                           GetCompensation(string path)
        {
            Debug.Log("load compensation");
            // The image is loaded at 3840x2160 to match Compensation, copied in with Blit, and the
            // temporary texture is destroyed.
            var compensation = TextureLoader.LoadImage(path, 3840, 2160);

            RenderTexture.active = Compensation;
            Graphics.Blit(compensation, Compensation);
            Destroy(compensation);
        }
        #endregion

        /// <summary>
        /// The eyes are detached from the quilt before it is destroyed. Each texture is destroyed
        /// only if it was actually created, and the cleared fields let later calls create fresh
        /// ones.
        /// </summary>
        private void                            Release()
        {
            leftEye.targetTexture = null;
            leftEye.enabled = false;
            rightEye.targetTexture = null;
            rightEye.enabled = false;
            LF3DRender.ReleaseLF3DGraphic();

            if (quiltRT != null && quiltRT.IsCreated())
            {
                quiltRT.Release();
                DestroyImmediate(quiltRT);
                quiltRT = null;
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

            if (compRT != null && compRT.IsCreated())
            {
                compRT.Release();
                DestroyImmediate(compRT);
                compRT = null;
            }
        }
    }
}
