/*
 * Starts one of the SDK's scenes on the stand-ins and prints each frame's result:
 *   dotnet run --project example -- <scene> [frames] [option]
 * Scenes: ObbetiaCamera [fovScaleFactor], LF3DCamera, LF3DDisplay, LRDepth3DCamera,
 * UrpLF3DCamera2 [motion], DeprecatedLF3DCamera, Pointers, EyeUnit, Events, Face [udp], Lens,
 * Textures, Profiles, Editor. The stand-in data folder is the default one, or the one that
 * OBBETIA_STUB_DATA names (see README).
 */
using System;
using System.Linq;
using Evvalix;
using Obbetia.Core;
using Obbetia.Core.LF3D;
using Obbetia.Core.ObbetiaInput;
using Obbetia.Core.StereoCore;
using Obbetia.Core.Utility;
using UnityEngine;
using static ExampleScene;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "ObbetiaCamera";
        int frames = args.Length > 1 ? int.Parse(args[1]) : 10;
        string option = args.Length > 2 ? args[2] : null;
        EngineHost.Load(playMode: scene != "Editor");
        Console.WriteLine($"scene {scene} on {EngineHost.DataFolder}, SDK {ObbetiaLog.SDKVersion}");
        switch (scene)
        {
            case "ObbetiaCamera":
                Build<ObbetiaCamera>(c =>
                {
                    c.fovScaleFactor = option == null ? 1f : float.Parse(option);
                    c.stereoToMonoDelay = 0.5f;
                    c.stereoToMonoDuration = 0.3f;
                    c.monoToStereoDuration = 0.3f;
                });
                Run(frames, () => CameraLines(ObbetiaProvider.ObbetiaCamera));
                Console.WriteLine($"HasFocus: {ObbetiaProvider.ObbetiaCamera.HasFocus()}");
                break;
            case "LF3DCamera":
                Build<LF3DCamera>(c =>
                {
                    Set(c, "stereoCamera", LeftEye);
                    c.eyeTrackerManager = c.gameObject.AddComponent<EyeTrackerManager>();
                });
                Run(frames, () => $"camera at {MainCamera.transform.localPosition:F3}, stereo camera rendered {LeftEye.renderCount} views");
                break;
            case "LF3DDisplay":
                var display = Build<LF3DDisplay>();
                Run(frames / 2, () => $"input view {display.inputView.width}x{display.inputView.height} {display.inputView.graphicsFormat}");
                display.resetDepth(0.05f, 0.6f);
                Run(frames - frames / 2, () => "after resetDepth(0.05, 0.6)");
                break;
            case "LRDepth3DCamera":
                var depthMat = new Material();
                Build<LRDepth3DCamera>(c =>
                {
                    Set(c, "stereoCamera", LeftEye);
                    Set(c, "depthMat", depthMat);
                    Set(c, "blurMat", new Material());
                });
                Run(frames, () => $"depth material: _alpha {depthMat.GetFloat("_alpha")}, blurred depth {depthMat.GetTexture("_DepthTex")?.width}x{depthMat.GetTexture("_DepthTex")?.height}");
                break;
            case "UrpLF3DCamera2":
                var urp = Build<UrpLF3DCamera2>(c =>
                {
                    Set(c, "leftEye", LeftEye);
                    Set(c, "rightEye", RightEye);
                    c.eyeTrackerManager = c.gameObject.AddComponent<EyeTrackerManager>();
                    c.enableMotion = option == "motion";
                    c.v_interocular = 0.05f;
                });
                Run(frames / 2, () => EyeLine());
                urp.stereo = false;
                Run(frames - frames / 2, () => "stereo off: " + EyeLine());
                break;
            case "DeprecatedLF3DCamera":
                var grid = Build<DeprecatedLF3DCamera>(c =>
                {
                    Set(c, "stereoCamera", LeftEye);
                    Set(c, "trackerManager", c.gameObject.AddComponent<EyeTrackerManager>());
                    c.followEnabled = true;
                    c.tileX_num = 4;
                });
                Run(frames, () => $"face x {grid.face_center_x:F2}, last view's lens shift m02 {LeftEye.projectionMatrix.m02:F4}, views rendered {LeftEye.renderCount}");
                break;
            case "Pointers":
                Pointers(frames);
                break;
            case "EyeUnit":
                EyeUnit(frames);
                break;
            case "Events":
                Events();
                break;
            case "Face":
                Face(frames, option == "udp");
                break;
            case "Lens":
                var lens = new GameObject("Lens").AddComponent<LensCtrol>();
                Run(frames, () => "");
                EngineHost.Pause(true);
                EngineHost.Pause(false);
                lens.enabled = false;
                break;
            case "Textures":
                Texture2D loaded = TextureLoader.LoadImage(System.IO.Path.Combine(EngineHost.DataFolder, "Resources", "Placeholder.png"), 3840, 2160);
                Texture2D resource = TextureLoader.ResourceLoadImage("Placeholder");
                Console.WriteLine($"LoadImage: {loaded.width}x{loaded.height}; ResourceLoadImage: {resource?.width}x{resource?.height}");
                break;
            case "Profiles":
                Profiles();
                break;
            case "Editor":
                Editor();
                break;
            default:
                Console.WriteLine("unknown scene " + scene);
                return 1;
        }

        EngineHost.Quit();
        return 0;
    }

    private static void Run(int frames, Func<string> report)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Frame();
            Console.WriteLine($"frame {Time.frameCount}: {Try(report)}");
        }
    }

    /// <summary>What the SDK throws is printed in the report's place, as the engine logs it.</summary>
    private static string Try(Func<string> report)
    {
        try
        {
            return report();
        }
        catch (Exception e)
        {
            return $"{e.GetType().Name}: {e.Message}";
        }
    }

    private static string Row(Matrix4x4 m) =>
        string.Join(" | ", Enumerable.Range(0, 4).Select(r => $"{m[r, 0]:F3} {m[r, 1]:F3} {m[r, 2]:F3} {m[r, 3]:F3}"));

    private static string EyeLine() =>
        $"camera at {MainCamera.transform.localPosition:F3}, eyes at x {LeftEye.transform.localPosition.x:F4} and {RightEye.transform.localPosition.x:F4}";

    private static string CameraLines(ObbetiaCamera camera) =>
        $"{camera.GetType().Name}, stereo {(camera is ObbetiaCameraT2B t2b ? t2b.stereo : camera.EnableStereo)}\n" +
        $"  left  {Row(LeftEye.projectionMatrix)}  rect {LeftEye.rect} on {LeftEye.enabled}\n" +
        $"  right {Row(RightEye.projectionMatrix)}  rect {RightEye.rect} on {RightEye.enabled}\n" +
        $"  mono  {Row(MainCamera.projectionMatrix)}\n  " + EyeLine();

    private class PrintedVisualization : ObbetiaPointerVisualization
    {
        public override void Process(ObbetiaPointer pointer, Vector3 worldScale) =>
            Console.WriteLine($"  visualization of pointer {pointer.Id} at {pointer.WorldPose.position:F3}, world scale {worldScale.x}");
    }

    private static void Pointers(int frames)
    {
        Build<ObbetiaCamera>();
        var stylus = new GameObject("Stylus").AddComponent<ObbetiaStylus>();
        var touch = new GameObject("Touch").AddComponent<ObbetiaTouch>();
        touch.gameObject.AddComponent<PrintedVisualization>();
        foreach (ObbetiaPointer p in new ObbetiaPointer[] { stylus, touch })
        {
            p.ButtonPressed += (pointer, id) => Console.WriteLine($"  pointer {pointer.Id}: button {id} pressed");
            p.ButtonReleased += (pointer, id) => Console.WriteLine($"  pointer {pointer.Id}: button {id} released");
        }

        var ui = new GameObject("Button", typeof(RectTransform)).AddComponent<ObbetiaPointerInteractable>();
        var cube = new GameObject("Cube").AddComponent<ObbetiaPointerInteractable>();
        Console.WriteLine($"drag policies: UI {ui.GetDragPolicy(touch)}, object {cube.GetDragPolicy(touch)}; plane without callback {cube.GetDragPlane(touch).normal}");
        touch.DefaultCustomDragPlane = p => new Plane(Vector3.up, Vector3.zero);
        Console.WriteLine($"drag plane from DefaultCustomDragPlane: normal {cube.GetDragPlane(touch).normal}");
        stylus.SetRedColor(true);
        stylus.SetBlueColor(false);
        stylus.StartVibration(VibrationIntensity.Medium, 0.1f);
        stylus.StartVibration(5, 0.05f);
        stylus.StartVibration(15);
        Run(frames, () =>
            $"stylus visible {stylus.IsVisible}, buttons {stylus.GetButton(0)} {stylus.GetButton(1)}, " +
            Try(() => $"pose {stylus.TrackerPose.position:F4} {stylus.TrackerPose.rotation}, tip {stylus.TipPoint:F4}, hat {stylus.HatPoint:F4}") + "\n" +
            $"  touch buttons {touch.GetButton(0)} {touch.GetButton(1)}, ray from {touch.WorldPose.position:F3} along {touch.WorldPose.rotation * Vector3.forward:F3}, average movement {touch.TouchAverageMovement}, between fingers {touch.TwoFingerMovement}\n" +
            $"  debugging {ObbetiaCamera.enableDebugging}, overlay {string.Join("", EngineHost.GuiLabels)}");
        UnityEngine.Object.Destroy(ObbetiaPlugin.Instance.gameObject);
        Run(1, () => "plugin destroyed");
        var sensor = new byte[32];
        sensor[2] = 2;
        Console.WriteLine($"ParseByteArray: key status {ObbetiaPlugin.ParseByteArray(sensor).KeyStatus}");
        byte[] buttons = new byte[32];
        Console.WriteLine($"ReadFromSharedMemory: {(SharedMemoryHelper.ReadFromSharedMemory("SharedMemoryWithAlgorithms", ref buttons) == null ? "null" : "data")}");
    }

    private static void EyeUnit(int frames)
    {
        EvvalixEventManager.Instance.AddListener("OnEyeInfoUpdate", (sender, e) =>
        {
            var info = ((EyeTrackingEventArgs)e).EyeTrackingInfo;
            Console.WriteLine($"  OnEyeInfoUpdate frame {info.FrameCNT}: left ({info.ThreeD_Left_Eye_X1}, {info.ThreeD_Left_Eye_Y1}, {info.ThreeD_Left_Eye_Z1}) right ({info.ThreeD_Right_Eye_X2}, {info.ThreeD_Right_Eye_Y2}, {info.ThreeD_Right_Eye_Z2})");
        });
        PixController pix = PixController.Instance;
        Run(1, () => "PixController started");
        pix.DeviceStart();
        Run(frames, () => $"isDevRunning {pix.isDevRunning}");
        pix.DevicePause();
        pix.DevicePause();
        Run(2, () => $"paused, isDevRunning {pix.isDevRunning}");
        UnityEngine.Object.Destroy(pix.gameObject);
        Run(1, () => "PixController destroyed");
    }

    private static void Events()
    {
        EventHandler handler = (sender, e) => Console.WriteLine($"  handler: sender {sender}, args {e.GetType().Name}");
        var manager = EvvalixEventManager.Instance;
        manager.AddListener("Ping", handler);
        manager.AddListener("Ping", handler);
        Console.WriteLine("trigger without arguments (added twice, runs once):");
        "example".TriggerEvent("Ping");
        Console.WriteLine("trigger with arguments:");
        "example".TriggerEvent("Ping", new EyeTrackingEventArgs());
        manager.RemoveListener("Ping", handler);
        Console.WriteLine("after remove:");
        "example".TriggerEvent("Ping");
        manager.AddListener("Ping", handler);
        manager.Clear();
        Console.WriteLine("after clear, and an unregistered name:");
        "example".TriggerEvent("Ping");
        "example".TriggerEvent("Nobody");
        Console.WriteLine($"EvvalixSingleton: same instance {ReferenceEquals(PixDeviceTool.Instance, PixDeviceTool.Instance)}");
        PixController first = PixController.Instance;
        var duplicate = new GameObject("Duplicate").AddComponent<PixController>();
        EngineHost.Frame();
        Console.WriteLine($"EvvalixMonoSingleton: found or created {first.gameObject.name}; duplicate's object destroyed {duplicate == null}");
        UnityEngine.Object.Destroy(first.gameObject);
        EngineHost.Frame();
        Console.WriteLine($"after destroy, a new one: {PixController.Instance != null && PixController.Instance != first}");
    }

    private static void Face(int frames, bool udp)
    {
        var viewer = new GameObject("Viewer");
        viewer.SetActive(false);
        var tracker = viewer.AddComponent<EyeTrackerManager>();
        tracker._udp = udp;
        var target = new GameObject("Target").transform;
        target.position = new Vector3(0, 0, 5);
        var root = new GameObject("Root").transform;
        var follower = Child("Follower", root.gameObject).AddComponent<MotionParallax>();
        var free = Child("Free", root.gameObject).AddComponent<MotionParallax>();
        follower.target = target;
        follower.root = free.root = root;
        Set(follower, "trackerManager", tracker);
        Set(free, "trackerManager", tracker);
        viewer.SetActive(true);
        Run(frames, () =>
            $"face {tracker.FacePosition():F3}, last {tracker.LastFacePosition():F3}, z_l {tracker.Z_L()}, z_r {tracker.Z_R()}, viewer {tracker.ViewerCurrentPosition():F2}\n" +
            $"  follower at {follower.transform.localPosition:F3} looks {follower.transform.forward:F3}; without target at {free.transform.localPosition:F3} looks {free.transform.forward:F3}");
        EngineHost.Pause(true);
        EngineHost.Pause(false);
    }

    private static void Profiles()
    {
        Console.WriteLine($"frustum defaults: ipd {ObbetiaFrustum.DefaultIpd}, clip {ObbetiaFrustum.DefaultNearClip}-{ObbetiaFrustum.DefaultFarClip}, offset {ObbetiaFrustum.DefaultCameraOffset}, zones {ObbetiaFrustum.CoupledZoneDepth}/{ObbetiaFrustum.UncoupledZoneDepth}");
        ObbetiaLog.Log("log");
        ObbetiaLog.LogWarning("warning");
        ObbetiaLog.LogError("error");
        foreach (bool t2 in new[] { false, true })
        {
            ObbetiaDisplay.isT2 = t2;
            foreach (ObbetiaDisplay.Profile p in Enum.GetValues(typeof(ObbetiaDisplay.Profile)))
            {
                ObbetiaDisplay.ReferenceProfile = p;
                Console.WriteLine($"isT2 {t2} {p}: size {ObbetiaDisplay.GetSize(p):F4}, {ObbetiaDisplay.GetInch(p)} inch, {ObbetiaDisplay.GetNativeResolution(p)}, metres per pixel {ObbetiaDisplay.GetMetersPerPixel(p):F6}, pixel {ObbetiaDisplay.GetPixelsizeScreen_mm(p):F4} mm, scale to 15FHD {ObbetiaDisplay.GetScale(ObbetiaDisplay.GetSize(p), ObbetiaDisplay.GetSize(ObbetiaDisplay.Profile.Size15FHD)):F3}");
            }
        }
    }

    /// <summary>The editor: each camera's OnValidate, then the scene view's gizmos.</summary>
    private static void Editor()
    {
        Build<ObbetiaCamera>();
        var t2b = MainCamera.gameObject.AddComponent<ObbetiaCameraT2B>();
        t2b.leftEye = LeftEye;
        t2b.rightEye = RightEye;
        t2b.eyeTrackerManager = MainCamera.gameObject.AddComponent<EyeTrackerManager>();
        foreach (MonoBehaviour camera in MainCamera.GetComponents<MonoBehaviour>()) EngineHost.Validate(camera);
        Report("ObbetiaCameraT2B");
        EngineHost.Load(playMode: false);
        Build<LF3DCamera>(c => Set(c, "stereoCamera", LeftEye));
        Report("LF3DCamera");
        EngineHost.Load(playMode: false);
        Build<UrpLF3DCamera2>(c => { Set(c, "leftEye", LeftEye); Set(c, "rightEye", RightEye); });
        Report("UrpLF3DCamera2");
        EngineHost.Load(playMode: false);
        Build<DeprecatedLF3DCamera>(c => Set(c, "stereoCamera", LeftEye));
        Report("DeprecatedLF3DCamera");
    }

    private static void Report(string camera)
    {
        var lines = EngineHost.DrawGizmos();
        Console.WriteLine($"{camera}: {lines.Count} gizmo lines in {lines.Select(l => l.color).Distinct().Count()} colours; first from {lines.FirstOrDefault().from:F3} to {lines.FirstOrDefault().to:F3}");
    }
}
