/*
 * Jobs 4, 5, 7, 8, 24, 25 and 27: display detection, the PC, T1 and T2A cameras, the frame, the
 * display profiles and logging.
 */
using System.Linq;
using Obbetia.Core;
using Obbetia.Core.StereoCore;
using Obbetia.Core.Utility;
using UnityEngine;
using Xunit;
using static ExampleScene;

/// <summary>
/// Each test loads data into EngineHost, builds the example scene and checks which ObbetiaCamera
/// subtype detection leaves in place, together with its windows, projections and display profiles.
/// </summary>
public class PlatformTests : SceneTest
{
    /// <summary>
    /// The display line for a 1920x1080 monitor at the desktop origin, numbered 1, so any second
    /// monitor in a test sits to its right at x 1920.
    /// </summary>
    private const string Dell = "monitor 1 0 0 1920 1080 DELL P2419H";

    /// <summary>
    /// Loads the given data, builds the scene (edit can set camera fields first) and returns the
    /// provider's camera rather than the built one, because detection can replace the component
    /// with a platform subtype.
    /// </summary>
    private static ObbetiaCamera Start(string data, System.Action<ObbetiaCamera> edit = null)
    {
        EngineHost.Load(data);
        Build(edit);
        return ObbetiaProvider.ObbetiaCamera;
    }

    [Fact]
    public void DetectionPicksT2BAndMovesTheWindowOntoIt()
    {
        ObbetiaCamera camera = Start(Data("t2b"));

        Assert.IsType<ObbetiaCameraT2B>(camera);
        Assert.True(Logged("Current Platform：T2B"));
        // The window is moved onto the T2B display, which this data places at x 1920 with a
        // 3840x2160 mode.
        Assert.Contains("MoveWindow: window at 1920,0 size 3840x2160", EngineHost.NativeLog());
    }

    [Theory]
    [InlineData("Belsavik-T1", typeof(ObbetiaCameraT1))]
    [InlineData("27 3D", typeof(ObbetiaCamera))]
    [InlineData("Generic PnP", typeof(ObbetiaCamera))]
    public void TheEdidNamePicksThePlatform(string name, System.Type expected)
    {
        // The named monitor is display 2, to the right of the 1920x1080 primary, so a move onto it
        // starts at 1920,0.
        ObbetiaCamera camera = Start(TempData(("desktop.txt", Desktop(Dell + "\nmonitor 2 1920 0 2560 1440 " + name))));

        Assert.IsType(expected, camera);
        // Only the base ObbetiaCamera stays for "27 3D" and "Generic PnP", yet "27 3D" still gets
        // the window moved; only "Generic PnP" leaves the window where it is.
        Assert.Equal(expected != typeof(ObbetiaCamera) || name == "27 3D", EngineHost.NativeLog().Contains("window at 1920,0"));
    }

    [Fact]
    public void TheScreenIndexFollowsTheSortedDisplayNumbers()
    {
        // Display 3 is listed first; sorted, it is index 1, which is the second monitor Windows lists.
        Start(TempData(("desktop.txt", Desktop("monitor 3 1920 0 2560 1440 LUPUS\n" + Dell))));

        // The move goes to 0,0 at 1920x1080, the position and size of the primary monitor line,
        // not the 2560x1440 one.
        Assert.Contains("MoveWindow: window at 0,0 size 1920x1080", EngineHost.NativeLog());
    }

    [Fact]
    public void AnObbetiaMonitorOffTheDesktopIsExtendedAndDetectedAgain()
    {
        ObbetiaCamera.enableDebugging = true;
        Assert.IsType<ObbetiaCameraT1>(Start(Data("t1-off")));

        // Each log line that reports availability becomes "available True/False", and the
        // force-activate and extend lines keep only the text after their last ": ", so the
        // expected array shows the order: unavailable, activate, extend, then available.
        var passes = Logs.Where(l => l.Contains("= LUPUS") || l.Contains("force activate") || l.Contains("Extend"))
            .Select(l => l.Contains("LUPUS") ? "available " + l.Contains("IsAvailable = True") : l.Split(": ").Last());
        Assert.Equal(new[] { "available False", "force activate Obbetia screen 1targetObbetiaIdx = 3",
            "[WindowsDisplayAPI] ApplyTopology Extend", "available True" }, passes);
        // Once extended, the T1 display is treated as 3840x2160 at x 1920.
        Assert.Contains("MoveWindow: window at 1920,0 size 3840x2160", EngineHost.NativeLog());
    }

    [Fact]
    public void PcProjectionFollowsTheDisplayMetricsAndFovScaleFactor()
    {
        // With no data, detection falls back to the base PC camera.
        ObbetiaCamera camera = Start(null);
        EngineHost.Frame();

        Assert.True(Logged("Current Platform：PC"));
        Assert.Same(camera, MainCamera.GetComponent<ObbetiaCamera>());
        // A 1920x1080 window on the 27-inch UHD profile is 0.2989 m by 0.1681 m, so the eye is
        // 0.3429 m from a screen 0.5977 m by 0.3362 m.
        foreach (Camera eye in new[] { LeftEye, RightEye, MainCamera })
        {
            // m00 equals 2 times distance over screen width, here 2 × 0.34288 / 0.59773 ≈ 1.147,
            // and m11 uses the height, 2 × 0.34288 / 0.33622 ≈ 2.040.
            Assert.Equal(2 * 0.34288f / 0.59773f, eye.projectionMatrix.m00, 3);
            Assert.Equal(2 * 0.34288f / 0.33622f, eye.projectionMatrix.m11, 3);
            // An element [3,2] of -1 marks a standard perspective matrix.
            Assert.Equal(-1f, eye.projectionMatrix[3, 2]);
        }

        camera.fovScaleFactor = 2;
        EngineHost.Frame();
        // A factor of 2 halves m00 to about 0.574, so the test expects it to divide the focal
        // term.
        Assert.Equal(0.34288f / 0.59773f, LeftEye.projectionMatrix.m00, 3);

        // A 3840x2160 window fills the whole profile width, and the eye distance doubles to
        // 0.68577, so m00 becomes 2 × 0.68577 / 0.59773 ≈ 2.295.
        Start(TempData(("desktop.txt", Desktop("monitor 1 0 0 3840 2160 DELL U2720Q"))));
        EngineHost.Frame();
        Assert.Equal(2 * 0.68577f / 0.59773f, LeftEye.projectionMatrix.m00, 3);
    }

    [Fact]
    public void PcCameraPropertiesReadTheScene()
    {
        ObbetiaCamera camera = Start(TempData(("desktop.txt", Desktop(Dell, "1 0"))));
        Frame.ViewerScale = 3;
        Aligner.transform.localPosition = new Vector3(0, 1, 2);
        EngineHost.Frame();

        Assert.Equal(Vector3.one, camera.WorldScale);
        Assert.Equal(3 * Vector3.one, camera.WorldScale);
        Assert.Equal(3 * Vector3.back, camera.CameraOffset);
        Assert.Equal(Rig.transform.position, camera.ZeroParallaxPose.position);
        Assert.Equal(Rig.transform.position.z, camera.ZeroParallaxPlane.distance, 4);
        Assert.True(camera.HasFocus());
        Assert.False(camera.HasFocus());

        ObbetiaCamera.AdjustCameraPosition();
        // The main camera moves back by the same 0.34288 m eye distance used in the projection
        // checks.
        Assert.Equal(-0.34288f, MainCamera.transform.localPosition.z, 4);

        camera.Quit();
        EngineHost.Frame();
        // A plain Unity object compares equal to null once it has been destroyed, so the destroyed
        // camera is checked with == and not with Assert.Null.
        Assert.True(camera == null);
    }

    [Theory]
    [InlineData(-2f, 0.4f, 0.4f)]
    [InlineData(-0.6f, 500f, 100f)]
    public void OnValidateSetsTheClampedNearClipPlane(float z, float nearClamp, float expected)
    {
        // NearClamp is set before the scene is built, so OnValidate reads it from the start.
        ObbetiaCamera camera = Start(null, c => c.NearClamp = nearClamp);
        MainCamera.transform.localPosition = new Vector3(0, 0, z);
        EngineHost.Validate(camera);

        // The first case keeps the clamp of 0.4, and the second gives 100 with a clamp of 500;
        // both eyes are expected to carry the same value as the main camera.
        Assert.Equal(expected, MainCamera.nearClipPlane, 4);
        Assert.Equal(expected, LeftEye.nearClipPlane, 4);
    }

    [Fact]
    public void T1TakesThePlaceWithCopiedFieldsAndSideBySideEyes()
    {
        ObbetiaCamera camera = Start(Data("t1"), c => c.fovScaleFactor = 1.5f);
        EngineHost.Frame(2);

        Assert.IsType<ObbetiaCameraT1>(camera);
        // Only one camera component remains after the T1 camera takes over, and the fovScaleFactor
        // set on the built camera (1.5) is carried over.
        Assert.Single(MainCamera.GetComponents<ObbetiaCamera>());
        Assert.Equal(1.5f, camera.fovScaleFactor);
        // Side by side, each eye takes one half of the viewport.
        Assert.Equal(new Rect(0, 0, 0.5f, 1), LeftEye.rect);
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), RightEye.rect);
        Assert.True(RightEye.enabled);
        Assert.NotEqual(0f, LeftEye.projectionMatrix.m00);
    }

    [Theory]
    [InlineData(ObbetiaCamera.StereoMode.Mono, true)]
    [InlineData(ObbetiaCamera.StereoMode.SideBySide, false)]
    public void T1ShowsOneEyeInMonoOrWithStereoOff(ObbetiaCamera.StereoMode mode, bool stereo)
    {
        ObbetiaCamera camera = Start(Data("t1"), c => c.stereoMode = mode);
        EngineHost.Frame();
        // The checks follow the setter with no further frame, so setting EnableStereo changes the
        // eye rects and enabled flags itself.
        camera.EnableStereo = stereo;

        Assert.Equal(new Rect(0, 0, 1, 1), LeftEye.rect);
        Assert.True(LeftEye.enabled);
        Assert.False(RightEye.enabled);
    }

    [Fact]
    public void T2ARendersTheRightCameraFromTheTrackedEyes()
    {
        ObbetiaCamera camera = Start(Data("t2a"));
        // Five frames let eye tracking start before the checks.
        EngineHost.Frame(5);

        Assert.IsType<ObbetiaCameraT2A>(camera);
        Assert.NotNull(MainCamera.GetComponent<EyeModelManager>());
        Assert.True(Evvalix.PixController.Instance.isDevRunning);
        Assert.Equal(new Rect(0, 0, 1, 1), RightEye.rect);
        // The base's default eye is centred; the tracked eyes are off centre.
        Assert.Equal(0f, LeftEye.projectionMatrix.m02);
        Assert.NotEqual(0f, RightEye.projectionMatrix.m02);
    }

    [Fact]
    public void FrameScalesByViewerScaleAndSendsItsPoseToTheAligner()
    {
        EngineHost.Load();
        Build<ObbetiaCameraRig>();
        Frame.ViewerScale = 2;
        EngineHost.Frame();

        // A 1920x1080 window shows half the width of the 27-inch UHD profile.
        Assert.Equal(4f, Frame.transform.localScale.x, 3);
        Frame.WorldPosition = new Vector3(1, 2, 3);
        Frame.WorldRotation = Quaternion.Euler(0, 90, 0);
        Assert.Equal(new Vector3(1, 2, 3), Aligner.transform.position);
        Assert.Equal(Vector3.right, Aligner.transform.localRotation * Vector3.forward);
        // With an aligner present, the world pose is passed on to the aligner, and the frame's own
        // transform stays at the origin while WorldPosition still returns the set value.
        Assert.Equal(Vector3.zero, Frame.transform.position);
        Assert.Equal(new Vector3(1, 2, 3), Frame.WorldPosition);

        // A frame with no aligner applies the world pose to its own transform.
        var lone = new GameObject("Lone").AddComponent<ObbetiaFrame>();
        lone.WorldPosition = new Vector3(4, 5, 6);
        lone.WorldRotation = Quaternion.Euler(0, 90, 0);
        Assert.Equal(new Vector3(4, 5, 6), lone.transform.position);
        Assert.Equal(Vector3.right, lone.transform.rotation * Vector3.forward);
    }

    [Fact]
    public void DisplayProfilesGiveSizesResolutionsAndPixels()
    {
        // isT2 is static, so the finally block puts it back to false for later tests.
        try
        {
            Assert.Equal(new Vector2Int(3840, 2160), ObbetiaDisplay.GetNativeResolution(ObbetiaDisplay.Profile.Size27UHD));
            Assert.Equal(0.5977f / 3840, ObbetiaDisplay.GetMetersPerPixel(ObbetiaDisplay.Profile.Size27UHD).x, 6);
            Assert.Equal(27 * 25.4f / 4405.814f, ObbetiaProvider.PixelsizeScreen_mm, 4);
            Assert.Equal(15.6f, ObbetiaDisplay.GetInch(ObbetiaDisplay.Profile.Size15FHD));
            // The scale is the component-wise ratio, with y equal to 4 / 2 = 2.
            Assert.Equal(2f, ObbetiaDisplay.GetScale(new Vector2(2, 4), new Vector2(1, 2)).y);

            ObbetiaDisplay.isT2 = true;
            // With isT2 set, the same profile reports a different size, inch count and native
            // resolution.
            Assert.Equal(new Vector2(0.3447f, 0.2154f), ObbetiaDisplay.GetSize(ObbetiaDisplay.Profile.Size15FHD));
            Assert.Equal(16f, ObbetiaDisplay.GetInch(ObbetiaDisplay.Profile.Size15FHD));
            Assert.Equal(new Vector2Int(3840, 2400), ObbetiaDisplay.GetNativeResolution(ObbetiaDisplay.Profile.Size27UHD));
        }
        finally
        {
            ObbetiaDisplay.isT2 = false;
        }
    }

    [Fact]
    public void LogsCarryTheObbetiaPrefix()
    {
        EngineHost.Load();
        Logs.Clear();
        ObbetiaLog.Log(1);
        ObbetiaLog.LogWarning("w", 2);
        ObbetiaLog.LogError("e");

        // Each level uses its own colour tag; a warning joins its parts with a tab, and an error
        // has no space after the colon.
        Assert.Equal(new[] { "<color=green>Obbetia</color>: 1", "<color=yellow>Obbetia</color>: w\t2", "<color=red>Obbetia</color>:e" }, Logs);
    }
}
