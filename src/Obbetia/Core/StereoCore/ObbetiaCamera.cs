using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;
using System.IO;
using Obbetia.Core.Extensions;
using Obbetia.Core.LF3D;
using Obbetia.Core.Utility;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using WindowsDisplayAPI;

namespace Obbetia.Core.StereoCore
{
    [ExecuteInEditMode, DefaultExecutionOrder(ScriptPriority), RequireComponent(typeof(Camera))]
    public class ObbetiaCamera : MonoBehaviour
    {
        protected enum DevicePlatform
        {
            T1,
            T2B,
            T2A,
            PC,
            U3,
            U2,
            U1
        }

        public enum TrackingMethod
        {
            EEServerThread,
            None
        }

        public enum StereoMode
        {
            Mono,
            SideBySide,
        }

        public enum SRGBConversionMode
        {
            EnableBasedOnUnityColorSpace,
            Enable,
            Disable,
        }

        public enum RenderMode
        {
            SingleCamera,
            MultiCamera,
        }

        public enum TrackingDevice
        {
            SingleCamera,
            StereoCamera,
            Tobii,
            Himax
        }
        private float fov = 27.5f;
        [Tooltip("Whether to draw virtual screen and comfort zone in scene view")]
        public bool showGizmos = true;

        [SerializeField]
        protected bool enableStereo = true;

        public Camera leftCamera;
        public Camera rightCamera;

        [HideInInspector]
        [Tooltip("EEServerThread，None")]
        public TrackingMethod trackingMethod = TrackingMethod.EEServerThread;

        [HideInInspector, Tooltip("in meter; eg. 0.4m for 16inch; 0.6m for 27inch; 0.8m for 32 inch 1.6m for 65inch")]
        public float viewDistance = 0.5f;
        [HideInInspector, Tooltip("SideBySide,Mono")]
        public StereoMode stereoMode = StereoMode.SideBySide;
        [HideInInspector,Space()]
        [Tooltip("IP of the eye tracking data provider")]
        [Header("Device")]
        public string iP = "127.0.0.1";

        [HideInInspector]
        protected int port = 9647;

        [HideInInspector,Range(10f, 60f), Tooltip("horizontal for safe tracking region")]
        public float eyeTrackFOVHor = 40f;
        [HideInInspector,Range(20f, 80), Tooltip("vertical for safe tracking region")]
        public float eyeTrackFOVVer = 51.5f;

        [Space()]
        [Header("Advance")]
        [HideInInspector,Tooltip(" 0-5 the larger the more smoother, set to smaller value if eye tracking speed is higher; also has impact on Gray Screen timing if used")]
        public float compensationParam = 0.5f;

        [HideInInspector,Tooltip("use the following default IPD as the most trustful and stable ipd value")]
        public float useStereobasis = 1f;

        [HideInInspector,Tooltip("virtual stereo camera's z value is always the same")]
        public float ignoreHeadRotation = 1f;
        
        [Range(0.5f, 3)]
        public float fovScaleFactor = 1.0f;
        public float stereoToMonoDelay = 5f;
        public float stereoToMonoDuration = 1f;
        public float monoToStereoDuration = 1f;
        //selectable layers where the 3D effect takes place
        public LayerMask cameraMaskLayers = (LayerMask) (-1);

        [Range(0.01f, 1f), Tooltip("Adjust the near plane cutoff position to your eyes, in order to get rid of the unconfortable view experience when game object might poping out too much")]
        public float NearClamp = 0.4f;

        [SerializeField]
        [Header("Editor"), Tooltip("If checked, Obbetia SDK will display the output and interact with related logs")]
        public bool debugMode;

        public static ObbetiaCamera Instance;

        protected ObbetiaCameraRig rig;

        [HideInInspector]
        public float trueScreenSize;

        [Obsolete("this field is Obsolete,use \"ThisCam\" replace it")]
        public static Camera thisCam;

        public static Camera ThisCam;
        public const int ScriptPriority = -980;
        protected float stereoStrength = 1.0f;
        public static float width_m = 0;
        public static float height_m = 0;
        public static float defaultDistance = 1f;
        public static float stereoScaleFactor = 1f;
        public static bool enableDebugging = false;
        public static float stereoBasis = 0.065f;
        protected DevicePlatform Platform;
        protected static string detectedEDID = "";
        protected static string[] supportedEDID = { "LUPUS", "ObbetiaVISION", "65SRObbetia", "27 3D", "BOE DEMO", "DIM7791", "LQ156D1JX01B", "HDMI(2.0)", "Belsavik-T1", "HS-140KP", "" };
        protected List<WindowHandler.DisplayInfo> allDisplays = new List<WindowHandler.DisplayInfo>();
        protected List<WindowHandler.MyMonitor> allScreens = new List<WindowHandler.MyMonitor>();

        protected int winDisplayIdx;

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        protected bool _isFocused = true;

        protected float nearClipPlaneAdj = 0;

        protected int _myProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

        protected int displayCount = 0;

        private ObbetiaCameraT2B _obbetiaCameraT2B;

        public bool EnableStereo
        {
            get { return enableStereo; }
            set
            {
                enableStereo = value;

                SwitchScreen3D(enableStereo);
            }
        }

        public Camera Camera
        {
            get
            {
                if (thisCam == null || ThisCam == null)
                {
                    thisCam = transform.GetComponent<Camera>();
                    ThisCam = transform.GetComponent<Camera>();
                }

                return ThisCam;
            }
        }

        public Vector3 WorldScale
        {
            get
            {
                if (rig == null)
                {
                    rig = FindObjectOfType<ObbetiaCameraRig>();
                    return Vector3.one;
                }

                if (null == rig.Frame) return Vector3.one;
                return rig.Frame.ViewerScale * Vector3.one;
            }
        }

        public Vector3 CameraOffset
        {
            get
            {
                if (rig == null)
                {
                    rig = transform.parent.GetComponent<ObbetiaCameraRig>();
                }

                return rig.Frame.ViewerScale * Vector3.back;
            }
        }

        public Matrix4x4 CameraToWorldMatrix
        {
            get
            {
                return transform.localToWorldMatrix;
            }
        }

        public Matrix4x4 ZeroParallaxLocalToWorldMatrix
        {
            get
            {
                if (transform.parent != null)
                {
                    return transform.parent.localToWorldMatrix;
                }
                else
                {
                    return Matrix4x4.identity;
                }
            }
        }

        public Pose ZeroParallaxPose
        {
            get
            {
                if (transform.parent != null)
                {
                    return transform.parent.ToPose();
                }
                else
                {
                    return new Pose(Vector3.zero, Quaternion.identity);
                }
            }
        }

        public Plane ZeroParallaxPlane
        {
            get
            {
                if (transform.parent != null)
                {
                    return new Plane(-transform.parent.forward, transform.parent.position);
                }
                else
                {
                    return new Plane(Vector3.back, Vector3.zero);
                }
            }
        }

        public float StereoWeight
        {
            get
            {
                return stereoStrength;
            }
            set
            {
                stereoStrength = value;
            }
        }

        public static void AdjustCameraPosition()
        {
            if (ThisCam == null)
            {
                return;
            }

            ThisCam.transform.localPosition = Vector3.back * ObbetiaProvider.WindowSize.magnitude;
        }

        public void SetFov(float fov)
        {
        }

        private void Awake()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            Cursor.visible = false;
            ThisCam = GetComponent<Camera>();
            thisCam = GetComponent<Camera>();
            ObbetiaPlugin.Instance.isU3 = false;
            if (Platform != DevicePlatform.U3)
            {
                displayCount = CheckMultiScreen();
            }

            ObbetiaLog.Log("Current Platform：" +  Platform);
            if (Platform == DevicePlatform.T2B)
            {
                ThisCam.clearFlags = CameraClearFlags.Depth;
                ThisCam.cullingMask = cameraMaskLayers;
                
                ObbetiaCameraT2B newCamera = transform.gameObject.AddComponent<ObbetiaCameraT2B>();
                newCamera.enableStereo = enableStereo; 
                newCamera.fovScaleFactor = fovScaleFactor;
                newCamera.stereoToMonoDelay = stereoToMonoDelay;
                newCamera.stereoToMonoDuration = stereoToMonoDuration;
                newCamera.monoToStereoDuration = monoToStereoDuration;
                newCamera.displayReferenceResolution = ObbetiaProvider.DisplayReferenceResolution*2;
                newCamera.debugMode = debugMode;
                newCamera.showGizmos = showGizmos;
                newCamera.NearClamp = NearClamp;
                newCamera.leftCamera = leftCamera;
                newCamera.rightCamera = rightCamera;
                newCamera.leftEye = leftCamera;
                newCamera.rightEye = rightCamera;
                newCamera.leftEyeExcludeLayers = new int[0];
                newCamera.rightEyeExcludeLayers = new int[0];
                newCamera.v_interocular = 0.040f;
                leftCamera.enabled = true;
                rightCamera.enabled = true;
                newCamera.Platform = DevicePlatform.T2B;
                newCamera.smoothTime = 0.25f;
                ThisCam.projectionMatrix = leftCamera.projectionMatrix;
                ThisCam.enabled = false;
                
                //diable motion as it is more noisy than helpful in this version
                newCamera.enableMotion = false;
                newCamera.gameObject.AddComponent<LensCtrol>();
                newCamera.eyeTrackerManager = transform.gameObject.AddComponent<EyeTrackerManager>();
                CopyPropertiesToChild(newCamera);
                
                ObbetiaProvider.ObbetiaCamera = newCamera;
                Destroy(this);
            }
            else if (Platform == DevicePlatform.T1)
            {
                ObbetiaCameraT1 newCamera = transform.gameObject.AddComponent<ObbetiaCameraT1>();
                newCamera.enableStereo = enableStereo; 
                newCamera.fovScaleFactor = fovScaleFactor;
                newCamera.stereoToMonoDelay = stereoToMonoDelay;
                newCamera.stereoToMonoDuration = stereoToMonoDuration;
                newCamera.monoToStereoDuration = monoToStereoDuration;
                newCamera.leftCamera = leftCamera;
                newCamera.rightCamera = rightCamera;
                newCamera.debugMode = debugMode;
                newCamera.showGizmos = showGizmos;
                newCamera.NearClamp = NearClamp;
                newCamera.Platform = DevicePlatform.T1;
                
                CopyPropertiesToChild(newCamera);
                
                ObbetiaProvider.ObbetiaCamera = newCamera;
                Destroy(this);
            }
            else if (Platform == DevicePlatform.T2A)
            {
                ObbetiaCameraT2A newCamera = transform.gameObject.AddComponent<ObbetiaCameraT2A>();
                newCamera.enableStereo = enableStereo; 
                newCamera.fovScaleFactor = fovScaleFactor;
                newCamera.stereoToMonoDelay = stereoToMonoDelay;
                newCamera.stereoToMonoDuration = stereoToMonoDuration;
                newCamera.monoToStereoDuration = monoToStereoDuration;
                newCamera.leftCamera = leftCamera;
                newCamera.rightCamera = rightCamera;
                rightCamera.enabled = true;
                rightCamera.rect = new Rect(0, 0, 1, 1);
                newCamera.debugMode = debugMode;
                newCamera.showGizmos = showGizmos;
                newCamera.NearClamp = NearClamp;
                newCamera.Platform = DevicePlatform.T2A;
                transform.gameObject.AddComponent<EyeModelManager>();
                CopyPropertiesToChild(newCamera);
                ObbetiaProvider.ObbetiaCamera = newCamera;
                Destroy(this);
            }
            else if (Platform == DevicePlatform.U3)
            {
                ObbetiaPlugin.Instance.isU3 = true;
                using StreamReader sr = new StreamReader(Application.streamingAssetsPath + "/data.txt");
                while (!sr.EndOfStream)
                {
                    float.Parse(sr.ReadLine());
                   
                }
                RawImage display = CreateFullScreenCanvas();
                GPR.GPRCamera _camera = this.gameObject.GetComponent<GPR.GPRCamera>();
                _camera._displayUGUI = display;
                _camera.enabled = true;
                _camera._leftCamera = this.leftCamera;
                _camera._rightCamera = this.rightCamera;
                this.enabled = false;
            }
            else
            {
                ObbetiaProvider.ObbetiaCamera = this;
                ThisCam.ResetProjectionMatrix();
                leftCamera.ResetProjectionMatrix();
                leftCamera.cullingMask = cameraMaskLayers;
            }  
        }

        private RawImage CreateFullScreenCanvas()
        {
            GameObject imgGameObject = new GameObject("ScreenOutput");

            Canvas canvas = imgGameObject.AddComponent<Canvas>();
            canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceOverlay;
            
            var scaler = canvas.gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = ObbetiaProvider.DisplayReferenceResolution;
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            
            GameObject imgObject = new GameObject("ScreenImage");
            RawImage img = imgObject.AddComponent<RawImage>();
            img.transform.SetParent(canvas.transform, false);
            RectTransform rt = img.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            return img;
        }

        protected Vector3 viewerPosition = Vector3.zero;

        protected float pixelSize_m;

        private Vector3 EyeLeftDefault;

        private Vector3 EyeRightDefault;

        private void Update()
        {
            pixelSize_m = ObbetiaProvider.PixelsizeScreen_mm / 1000f;
            int resolutionX = ObbetiaProvider.DisplayResolution.x;
            int resolutionY = ObbetiaProvider.DisplayResolution.y;

            width_m = resolutionX * pixelSize_m;
            height_m = resolutionY * pixelSize_m;

            viewerPosition.z = ObbetiaProvider.WindowSize.magnitude;

            EyeLeftDefault = new Vector3((viewerPosition.x - stereoBasis / 2) * stereoScaleFactor, viewerPosition.y, viewerPosition.z);
            EyeRightDefault = new Vector3((viewerPosition.x + stereoBasis / 2) * stereoScaleFactor, viewerPosition.y, viewerPosition.z);

            float near_clip_plane = Camera.nearClipPlane;
            float far_clip_plane = Camera.farClipPlane;

            Vector3 eye_pos = (EyeLeftDefault + EyeRightDefault) / 2;

            Vector3 lowerLeft = new Vector3(-width_m / 2, -height_m / 2, 0) * fovScaleFactor;
            Vector3 lowerRight = new Vector3(width_m / 2, -height_m / 2, 0) * fovScaleFactor;
            Vector3 upperLeft = new Vector3(-width_m / 2, height_m / 2, 0) * fovScaleFactor; 

            UpdateEyeProjection(Camera.MonoOrStereoscopicEye.Left, eye_pos, lowerLeft, lowerRight, upperLeft, near_clip_plane, far_clip_plane);
            UpdateEyeProjection(Camera.MonoOrStereoscopicEye.Right, eye_pos, lowerLeft, lowerRight, upperLeft, near_clip_plane, far_clip_plane);
            UpdateEyeProjection(Camera.MonoOrStereoscopicEye.Mono, eye_pos, lowerLeft, lowerRight, upperLeft, near_clip_plane, far_clip_plane);
            
        }

        protected void UpdateEyeProjection(Camera.MonoOrStereoscopicEye eye, Vector3 EyePos, Vector3 pa, Vector3 pb,
            Vector3 pc, float NearClipPlane, float FarClipPlane)
        {
            Vector3 pa1 = new Vector3(pa.x, pa.y, 0f);
            Vector3 pb1 = new Vector3(pb.x, pb.y, 0f);
            Vector3 pc1 = new Vector3(pc.x, pc.y, 0f);
            Vector3 va; // from pe to pa
            Vector3 vb; // from pe to pb
            Vector3 vc; // from pe to pc

            va = pa1 - EyePos;
            vb = pb1 - EyePos;
            vc = pc1 - EyePos;

            float d = -Vector3.Dot(va, Vector3.forward); // distance from eye to screen
            float l = Vector3.Dot(Vector3.right, va) * NearClipPlane / d;
            float r = Vector3.Dot(Vector3.right, vb) * NearClipPlane / d;
            float b = Vector3.Dot(Vector3.up, va) * NearClipPlane / d;
            float t = Vector3.Dot(Vector3.up, vc) * NearClipPlane / d;
            Matrix4x4 m = PerspectiveOffCenter(l, r, b, t, NearClipPlane, FarClipPlane);
            if (eye == Camera.MonoOrStereoscopicEye.Left)
            {
                leftCamera.projectionMatrix = m;
            }
            else if (eye == Camera.MonoOrStereoscopicEye.Right)
            {
                rightCamera.projectionMatrix = m;
            }
            else
            {
                ThisCam.projectionMatrix = m;
            }
        }

        protected Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
        {
            float x = (2.0F * near) / (right - left);
            float y = (2.0F * near) / (top - bottom);
            float a = (right + left) / (right - left);
            float b = (top + bottom) / (top - bottom);
            float c = -(far + near) / (far - near);
            float d = -(2.0F * far * near) / (far - near);
            float e = -1.0F;
            Matrix4x4 m = new Matrix4x4();
            m[0, 0] = x;
            m[0, 1] = 0;
            m[0, 2] = a;
            m[0, 3] = 0;
            m[1, 0] = 0;
            m[1, 1] = y;
            m[1, 2] = b;
            m[1, 3] = 0;
            m[2, 0] = 0;
            m[2, 1] = 0;
            m[2, 2] = c;
            m[2, 3] = d;
            m[3, 0] = 0;
            m[3, 1] = 0;
            m[3, 2] = e;
            m[3, 3] = 0;
            return m;
        }

        protected void CopyPropertiesToChild(ObbetiaCamera child)
        {
            // Copy fields using reflection
            foreach (FieldInfo field in this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                {
                    var v = field.GetValue(this);
                    var field_target = child.GetType().GetField(field.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (field_target != null)
                    {
                        field_target.SetValue(child, v);
                    }
                }
            }
        }


        private void OnValidate()
        {
            NearClipPlaneAdj = NearClamp * WorldScale.x;
        }

        public float NearClipPlaneAdj
        {
            get { return nearClipPlaneAdj; }
            set
            {
                if (ThisCam == null)
                {
                    ThisCam = GetComponent<Camera>();
                }

                nearClipPlaneAdj = Mathf.Clamp(value, -100, +100);
                float nearClip = ThisCam.nearClipPlane + nearClipPlaneAdj;
                // Check clip value doesn't bring camera within the minimum and maximum range
                if (nearClip > NearClamp * WorldScale.x / 10 &&
                    nearClip < 3 * NearClamp * WorldScale.x &&
                    ThisCam.transform.localPosition.z * WorldScale.x + nearClip < -0.1f * WorldScale.x)
                {
                    ThisCam.nearClipPlane = nearClipPlaneAdj;
                    if (leftCamera != null)
                    {
                        leftCamera.nearClipPlane = ThisCam.nearClipPlane;
                        rightCamera.nearClipPlane = ThisCam.nearClipPlane;
                    }
                }
                else
                {
                    ThisCam.nearClipPlane = nearClipPlaneAdj;
                    if (leftCamera != null)
                    {
                        leftCamera.nearClipPlane = ThisCam.nearClipPlane;
                        rightCamera.nearClipPlane = ThisCam.nearClipPlane;
                    }
                }
            }
        }

        public virtual void SwitchScreen3D(bool focus)
        {
        }

        public virtual void Quit()
        {
            Application.Quit();
        }

        public virtual void AdjustFOVScale(float fov)
        {
        }

        private int ObbetiaScreenDetection(bool forceActiveAll)
        {
            winDisplayIdx = -1;
            int maxRetryTimes = 1;
            while (maxRetryTimes >= 0) {
                WindowsDisplayAPI.DisplayConfig.PathDisplayTarget[] pdt =
    WindowsDisplayAPI.DisplayConfig.PathDisplayTarget.GetDisplayTargets();
                if (enableDebugging)
                {
                    ObbetiaLog.Log("pdt length = " + pdt.Length.ToString());
                }

                if (pdt.Length >= 1)
                {
                    int targetObbetiaIdx = -1;
                    bool targetValid = false;
                    bool targetAvailable = false;
                    int[] ScreenNum = new int[pdt.Length];
                    List<int> ObbetiaIdx = new List<int>();
                    try
                    {
                        int i = 0;
                        Platform = DevicePlatform.PC;
                        foreach (var display in pdt)
                        {
                            WindowsDisplayAPI.DisplayDevice d = display.ToDisplayDevice();
#if UNITY_EDITOR || UNITY_STANDALONE_WIN
                            if (enableDebugging)
                            {
                                ObbetiaLog.Log("displays friendly names = " + display.FriendlyName + " ScreenName = " + d.ScreenName + " IsAvailable = " + d.IsAvailable.ToString() + " IsValid = " + d.IsValid.ToString() + " unity display size = " + Display.displays.Length.ToString());
                            }

                            int curIdx = Convert.ToInt32(System.Text.RegularExpressions.Regex.Split(d.ScreenName, "DISPLAY", RegexOptions.IgnoreCase).Last());
                            if (enableDebugging)
                            {
                                ObbetiaLog.Log("displays curIdx= " + curIdx.ToString());
                            }

                            ScreenNum[i] = curIdx;
                            if (supportedEDID.Contains(display.FriendlyName))
                            {
                                detectedEDID = display.FriendlyName;
                                if (detectedEDID == "HS-140KP")
                                {
                                    Platform = DevicePlatform.T2B;
                                }
                                else if (detectedEDID == "Belsavik-T1" || detectedEDID == "LUPUS")
                                {
                                    Platform = DevicePlatform.T1;
                                }
                                else if (detectedEDID == "")
                                {
                                    Platform = DevicePlatform.T2A;
                                }
                                targetObbetiaIdx = curIdx;
                                ObbetiaIdx.Add(curIdx);
                                if (enableDebugging)
                                {
                                    ObbetiaLog.Log("targetObbetiaIdx = " + targetObbetiaIdx.ToString());
                                }

                                targetValid = d.IsValid;
                                targetAvailable = d.IsAvailable;

                            }
#endif
                            i++;
                        }
                    }
                    catch (Exception ex)
                    {
                        ObbetiaLog.LogWarning("display info get failure, EDID and monior index enum failure if monitor forbided: " + ex);
                    }

                    Array.Sort(ScreenNum);
                    winDisplayIdx = Array.IndexOf(ScreenNum, targetObbetiaIdx);
                    if (winDisplayIdx < 0)
                    {
                        ObbetiaLog.Log("Obbetia screen not found.");
                        winDisplayIdx = 0;
                    }
                    if (maxRetryTimes == 0)
                    {
                        break;
                    }
                    if (forceActiveAll == false && (targetValid == false || targetAvailable))
                    {
                        break;
                    }
                    if (detectedEDID != "")
                    {
                        ObbetiaLog.Log("force activate Obbetia screen " + winDisplayIdx.ToString() + "targetObbetiaIdx = " + targetObbetiaIdx.ToString());
#if UNITY_EDITOR || UNITY_STANDALONE_WIN
                        WindowsDisplayAPI.DisplayConfig.PathInfo.ApplyTopology(WindowsDisplayAPI.Native.DisplayConfig.DisplayConfigTopologyId.Extend, true);
#endif
                        Thread.Sleep(5000);
                        maxRetryTimes--;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            return winDisplayIdx;
        }

        public void SwitchScreenObbetia(int screenIdx)
        {
            if (screenIdx >= allScreens.Count)
            {
                ObbetiaLog.LogWarning("screen count truncated, disabled some monitor? " + screenIdx.ToString() + " >= " + allScreens.Count.ToString());
                screenIdx = allScreens.Count - 1;
            }
            if (enableDebugging)
            {
                ObbetiaLog.Log("SwitchScreen to " + allScreens[screenIdx].name);
            }

#if UNITY_EDITOR || UNITY_STANDALONE_WIN
            WindowHandler.SwitchScreen(allScreens[screenIdx].height, allScreens[screenIdx].width, allScreens[screenIdx].targetX, allScreens[screenIdx].targetY);
#endif
        }

        public bool HasFocus()
        {
            GetWindowThreadProcessId(GetForegroundWindow(), out var pid);
            return pid == _myProcessId;
        }

        public int CheckMultiScreen()
        {
            winDisplayIdx = ObbetiaScreenDetection(false);

#if UNITY_EDITOR || UNITY_STANDALONE_WIN
            allDisplays = WindowHandler.GetDisplays();

            allScreens.Clear();
            for (int i = 0; i < allDisplays.Count; i++)
            {
                allScreens.Add(
                    new WindowHandler.MyMonitor(
                        allDisplays[i].WorkArea.left,
                        allDisplays[i].WorkArea.top,
                        i,
                        Convert.ToInt32(allDisplays[i].ScreenHeight),
                        Convert.ToInt32(allDisplays[i].ScreenWidth),
                        allDisplays[i].displayID,
                        allDisplays[i].displayName)
                    );
            }
            SwitchScreenObbetia(winDisplayIdx);
            allScreens.Sort(delegate (WindowHandler.MyMonitor x, WindowHandler.MyMonitor y)
            {
                return x.id.CompareTo(y.id);
            });
            if (enableDebugging)
            {
                foreach (var monitor in allScreens)
                {
                    print("active " + monitor.name + " width = " + monitor.width + " targetX = " + monitor.targetX);
                }
            }
#endif
            return allDisplays.Count;
        }
    }
}
