/*
 * Jobs 6, 9 to 18 and 26: the light-field cameras on the renderer and face-tracker stand-ins, face
 * tracking, motion parallax, lens control, textures, the projection helpers and the editor's gizmos.
 */
using System;
using System.Linq;
using Obbetia.Core;
using Obbetia.Core.LF3D;
using Obbetia.Core.StereoCore;
using Obbetia.Core.Utility;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Xunit;
using static ExampleScene;

public class LightFieldTests : SceneTest
{
    /// <summary>
    /// A desktop of one 3840 by 2160 monitor, number 1, named HS-140KP, which is also the
    /// foreground one.
    /// </summary>
    private const string T2BDesktop = "platform WindowsPlayer\nmonitor 1 0 0 3840 2160 HS-140KP\nforeground 1\n";
    /// <summary>
    /// Device settings written as StreamingAssets/deviceConfig.bin for the face-tracking tests.
    /// </summary>
    private const string Config = "signX 1\nsignY -1\nparallax 40\n";

    /// <summary>
    /// Loads the data, builds the example scene with the optional edit, and reads the provider's
    /// camera; the cast throws InvalidCastException if the scene's camera is not a T2B one.
    /// </summary>
    private static ObbetiaCameraT2B StartT2B(string data, Action<ObbetiaCamera> edit = null)
    {
        EngineHost.Load(data);
        Build(edit);
        return (ObbetiaCameraT2B)ObbetiaProvider.ObbetiaCamera;
    }

    /// <summary>
    /// Each sample line's first three numbers are the position FacePosition reports and the next
    /// two the values Z_L and Z_R report, as the tracking test below shows; the desktop defaults to
    /// the T2B one.
    /// </summary>
    private static string FaceData(string samples, string desktop = T2BDesktop) =>
        TempData(("desktop.txt", desktop), ("StreamingAssets/deviceConfig.bin", Config), ("face.txt", "interval 20\n" + samples));

    [Fact]
    public void T2BRefusesTheLicenceConfiguresTheRendererAndIssuesTheRenderEventEachFrame()
    {
        // Five frames must give five render events, one per frame.
        ObbetiaCameraT2B t2b = StartT2B(Data("t2b"));
        EngineHost.Frame(5);
        string log = EngineHost.NativeLog();

        Assert.Contains("pelvarel/user.ylks: refused", log);
        Assert.Contains("InitGraphic: device type 1 (650C)", log);
        Assert.Contains("SetCompTexFromUnity", log);
        Assert.Contains("signX=1 signY=-1 parallax=40", log);
        // 7680 by 2160 is two 3840-wide views side by side, as "h=2 v=1" says.
        Assert.Contains("SetFormat: h=2 v=1", log);
        Assert.Contains("7680x2160, colour format 29", log);
        Assert.Equal(5, Count(log, "render event 1"));
        // Both eyes draw into one shared texture, the right eye into its right half; the main
        // camera is turned off and gets a LensCtrol.
        Assert.Same(LeftEye.targetTexture, RightEye.targetTexture);
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), RightEye.rect);
        Assert.False(MainCamera.enabled);
        Assert.NotNull(MainCamera.GetComponent<LensCtrol>());

        // Disabling the camera releases the renderer, turns the eyes off and takes their target
        // away.
        t2b.enabled = false;
        Assert.Contains("] released", EngineHost.NativeLog());
        Assert.False(LeftEye.enabled);
        Assert.Null(LeftEye.targetTexture);
    }

    [Fact]
    public void WithoutAKeyFileTheLicenceIsAskedForThroughTheWebRequestAndStillRefused()
    {
        StartT2B(TempData(("desktop.txt", T2BDesktop)));
        EngineHost.Frame(2);

        // The web request fails with a connection error, and no licence line reaches the native
        // log.
        Assert.True(Logged("Cannot connect to destination host"));
        Assert.DoesNotContain("licence", EngineHost.NativeLog());
    }

    [Theory]
    [InlineData("CpMatrix156.png", "device type 2 (156C)")]
    [InlineData(null, "device type 0 (default)")]
    public void TheCompensationFilePicksTheDeviceType(string file, string device)
    {
        // The list holds (string, object) pairs so that Png can sit beside the desktop text.
        var files = new[] { ("desktop.txt", (object)T2BDesktop) }.ToList();
        if (file != null) files.Add(("LocalLow/pelvarel/" + file, Png));
        StartT2B(TempData(files.ToArray()));
        EngineHost.Frame();

        Assert.Contains(device, EngineHost.NativeLog());
        // The compensation texture is handed over only when a compensation file exists.
        Assert.Equal(file != null, EngineHost.NativeLog().Contains("SetCompTexFromUnity"));
    }

    [Theory]
    [InlineData(GraphicsFormat.R8G8B8A8_UNorm, 28)]
    [InlineData(GraphicsFormat.None, 29)]
    public void TheQuiltFormatGoesToTheRendererAsItsCode(GraphicsFormat format, int code)
    {
        ObbetiaCameraT2B t2b = StartT2B(Data("t2b"));
        // Set writes the named field before the first frame, so the quilt is created in this
        // format: 28 for R8G8B8A8_UNorm, 29 for None.
        Set(t2b, "graphicsFormat", format);
        EngineHost.Frame();

        Assert.Contains($"colour format {code}", EngineHost.NativeLog());
    }

    [Fact]
    public void LosingTheForegroundSwitchesT2BToMonoUntilItComesBack()
    {
        ObbetiaCameraT2B t2b = StartT2B(Data("t2b"));
        EngineHost.Frame(10);
        Assert.True(t2b.stereo);

        // The t2b data takes the foreground away within 60 frames and gives it back within 20
        // more; the camera goes mono and back to stereo with it.
        Assert.True(EngineHost.FrameUntil(() => !t2b.stereo, 60));
        Assert.True(Logged("Focus:False"));
        Assert.True(EngineHost.FrameUntil(() => t2b.stereo, 20));
    }

    [Fact]
    public void WithNoFaceForTheDelayT2BClosesToMonoAndReopensWhenAFaceReturns()
    {
        // Paced frames each last 0.02 s, which the timing check below counts in.
        EngineHost.Paced = true;
        // The edit shortens the delay before closing to 0.2 s and both transitions to 0.1 s; the
        // samples are a face, a zero-depth sample that means no face, then a face again.
        ObbetiaCameraT2B t2b = StartT2B(FaceData("0 0 0.5 1 0 1 40\n0 0 0 0 0 1 60\n0 0 0.5 1 0 1\n"), c =>
        {
            c.stereoToMonoDelay = 0.2f;
            c.stereoToMonoDuration = 0.1f;
            c.monoToStereoDuration = 0.1f;
        });

        // In stereo the left eye sits at x = -0.03; in mono it is at 0.
        Assert.True(EngineHost.FrameUntil(() => Math.Abs(LeftEye.transform.localPosition.x + 0.03f) < 1e-5f, 100));
        Assert.True(EngineHost.FrameUntil(() => t2b.eyeTrackerManager.FacePosition().z == 0, 100));
        // The frame on which the face is first missed, from which the delay and transition are
        // counted.
        int lost = Time.frameCount;
        Assert.True(EngineHost.FrameUntil(() => LeftEye.transform.localPosition.x == 0, 100));
        // The 0.2 s delay and 0.1 s transition take at least 15 frames of 0.02 s.
        Assert.InRange(Time.frameCount - lost, 15, 17);
        // When the third sample brings the face back, the eyes open to -0.03 again.
        Assert.True(EngineHost.FrameUntil(() => Math.Abs(LeftEye.transform.localPosition.x + 0.03f) < 1e-5f, 150));
    }

    [Fact]
    public void T2BClampsTheFacePositionItFollows()
    {
        EngineHost.Paced = true;
        // The sample at 2, 2, 3 lies outside the range T2B follows, so the main camera settles at
        // the clamped point, within 1 mm, instead of at the face.
        StartT2B(FaceData("2 2 3 1 0 1\n"));

        Vector3 target = new Vector3(0.45f, -0.393f, -0.88f);
        Assert.True(EngineHost.FrameUntil(() => (MainCamera.transform.localPosition - target).magnitude < 1e-3f, 300));
    }

    [Fact]
    public void T2BWithoutAnEyeTrackerManagerStillUpdatesItsEyes()
    {
        // The manager is removed after setup but before any frame, so the eye update must cope
        // with null.
        StartT2B(Data("t2b")).eyeTrackerManager = null;
        EngineHost.Frame(3);

        Assert.False(Logged("NullReferenceException"));
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), RightEye.rect);
    }

    [Fact]
    public void LF3DCameraFollowsTheFaceAndRendersTwoViewsAFrame()
    {
        EngineHost.Paced = true;
        EngineHost.Load(FaceData("0.05 0 0.55 1 0 1\n", "platform WindowsPlayer\nmonitor 1 0 0 1920 1080 X\n"));
        var camera = Build<LF3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            c.eyeTrackerManager = c.gameObject.AddComponent<EyeTrackerManager>();
        });

        // Once the camera has moved towards the face, each further frame renders the stereo camera
        // twice: 3 frames, 6 renders.
        Assert.True(EngineHost.FrameUntil(() => MainCamera.transform.localPosition.x > 0.74f, 200));
        int rendered = LeftEye.renderCount;
        EngineHost.Frame(3);
        Assert.Equal(rendered + 6, LeftEye.renderCount);
        Assert.Contains("1920x1080, colour format 28", EngineHost.NativeLog());
        // The camera's depth must lie between -8.25, which is -0.55 × 15, and -8.
        Assert.InRange(MainCamera.transform.localPosition.z, -0.55f * 15, -8f);
    }

    [Fact]
    public void LF3DDisplayShowsItsInputViewAndResetsTheDepth()
    {
        EngineHost.Load();
        var display = Build<LF3DDisplay>();
        EngineHost.Frame(2);
        display.resetDepth(0.05f, 0.6f);

        // The display hands the renderer its 3840 by 2160 input view by native handle in colour
        // format 31, and two frames give two render events.
        Assert.Contains($"texture {display.inputView.GetNativeTexturePtr()}, 3840x2160, colour format 31", EngineHost.NativeLog());
        Assert.Contains("SetDepth: fDpt=0.05 dD3=0.6", EngineHost.NativeLog());
        Assert.Equal(2, Count(EngineHost.NativeLog(), "render event"));
    }

    [Fact]
    public void LRDepth3DCameraSendsColourAndBlurredDepthEachFrame()
    {
        EngineHost.Load();
        var depthMat = new Material();
        Build<LRDepth3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            Set(c, "depthMat", depthMat);
            Set(c, "blurMat", new Material());
        });
        EngineHost.Frame(3);
        string log = EngineHost.NativeLog();

        Assert.Equal("rgb", LeftEye.targetTexture.name);
        // With clip planes of 0.3 and 1000, _alpha is (1000 - 0.3) / 10 = 99.97; the depth texture
        // is 480 wide, a quarter of 1920.
        Assert.Equal(999.7f / 10, depthMat.GetFloat("_alpha"), 3);
        Assert.Equal(480, depthMat.GetTexture("_DepthTex").width);
        Assert.Contains("1920x1080, colour format 28", log);
        // Three frames give four SetFormat and four SetDepth lines, one more than the frames.
        Assert.Equal(4, Count(log, "SetFormat: h=2 v=-1"));
        Assert.Equal(4, Count(log, "SetDepth: fDpt=0.03 dD3=0.5"));
    }

    [Fact]
    public void LRDepth3DCameraBlursAt720PixelsWithTheLargestBlurSize()
    {
        EngineHost.Load(TempData(("desktop.txt", Desktop("monitor 1 0 0 1280 720 X"))));
        Build<LRDepth3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            Set(c, "depthMat", new Material());
            Set(c, "blurMat", new Material());
            // At 1280 by 720 with the largest blur size, each of the three frames still reaches
            // its render event.
            c.blurSize = 4;
        });
        EngineHost.Frame(3);

        Assert.Equal(3, Count(EngineHost.NativeLog(), "render event"));
    }

    [Fact]
    public void UrpLF3DCamera2SpreadsItsEyesInStereoAndClosesThemWhenStereoIsOff()
    {
        EngineHost.Load();
        var urp = Build<UrpLF3DCamera2>(c =>
        {
            Set(c, "leftEye", LeftEye);
            Set(c, "rightEye", RightEye);
        });
        EngineHost.Frame(2);
        // In stereo the eyes sit 0.45 either side of centre and the quilt is 1920 by 540; turning
        // stereo off brings them to 0 and leaves the main camera where it was.
        Assert.Equal(-0.45f, LeftEye.transform.localPosition.x, 4);
        Assert.Equal(0.45f, RightEye.transform.localPosition.x, 4);
        Assert.Contains("1920x540", EngineHost.NativeLog());
        Vector3 at = MainCamera.transform.localPosition;

        urp.stereo = false;
        EngineHost.Frame();
        Assert.Equal(0f, LeftEye.transform.localPosition.x, 4);
        Assert.Equal(at, MainCamera.transform.localPosition);
    }

    [Fact]
    public void UrpLF3DCamera2WithMotionRampsTheEyesWhileAFaceIsSeen()
    {
        EngineHost.Paced = true;
        EngineHost.Load(FaceData("0 0 0.55 1 0 1\n"));
        Build<UrpLF3DCamera2>(c =>
        {
            Set(c, "leftEye", LeftEye);
            Set(c, "rightEye", RightEye);
            c.eyeTrackerManager = c.gameObject.AddComponent<EyeTrackerManager>();
            c.enableMotion = true;
            // With motion on and v_interocular 0.5, the eyes open gradually while the face is
            // seen.
            c.v_interocular = 0.5f;
        });

        Assert.True(EngineHost.FrameUntil(() => LeftEye.transform.localPosition.x < 0, 100));
        float before = LeftEye.transform.localPosition.x;
        EngineHost.Frame();
        // Each 0.02 s frame moves the left eye by 0.5 × 0.02 × 15 / 2 = 0.075, until it reaches
        // the full -0.45.
        Assert.Equal(before - 0.5f * 0.02f * 15 / 2, LeftEye.transform.localPosition.x, 4);
        Assert.True(EngineHost.FrameUntil(() => LeftEye.transform.localPosition.x <= -0.45f, 100));
    }

    [Fact]
    public void DeprecatedLF3DCameraRendersAGridOfViewsAndFollowsTheFace()
    {
        EngineHost.Paced = true;
        EngineHost.Load(FaceData("0.05 0 0.55 1 0 1\n"));
        var grid = Build<DeprecatedLF3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            Set(c, "trackerManager", c.gameObject.AddComponent<EyeTrackerManager>());
            c.followEnabled = true;
            c.tileX_num = 4;
        });

        Assert.True(EngineHost.FrameUntil(() => Math.Abs(grid.face_center_x - 38.46f) < 0.01f, 100));
        int rendered = LeftEye.renderCount;
        EngineHost.Frame();
        // With four columns each frame renders four views, set out as "h=4 v=1" in a 3840 by 540
        // quilt of 960 by 540 cells.
        Assert.Equal(rendered + 4, LeftEye.renderCount);
        Assert.Contains("SetFormat: h=4 v=1", EngineHost.NativeLog());
        Assert.Contains("3840x540, colour format 28", EngineHost.NativeLog());
    }

    [Theory]
    [InlineData(1, 4, "960x2160")]
    [InlineData(2, 1, "3840x1080")]
    public void DeprecatedLF3DCameraCapsTheQuilt(int columns, int rows, string size)
    {
        EngineHost.Load();
        Build<DeprecatedLF3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            c.tileX_num = columns;
            c.tileY_num = rows;
        });
        EngineHost.Frame();

        // One column of four rows gives 960 by 2160, two columns of one row 3840 by 1080; neither
        // exceeds 3840 by 2160.
        Assert.Contains(size + ", colour format", EngineHost.NativeLog());
    }

    [Fact]
    public void DeprecatedLF3DCameraFillsTheCellsFromTheLastRowUp()
    {
        EngineHost.Load();
        Build<DeprecatedLF3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            c.tileY_num = 2;
        });
        EngineHost.Frame(2);

        // With two rows the draws cover the y = 1080 row first, left then right, then the y = 0
        // row.
        Assert.Equal(new[] { new Rect(0, 1080, 1920, 1080), new Rect(1920, 1080, 1920, 1080), new Rect(0, 0, 1920, 1080), new Rect(1920, 0, 1920, 1080) },
            EngineHost.TextureDraws);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    [InlineData(2)]
    public void DeprecatedLF3DCameraEasesItsParallaxByZL(int zl)
    {
        EngineHost.Paced = true;
        EngineHost.Load(FaceData($"0 0 0.55 {zl} 0 1\n"));
        EyeTrackerManager tracker = null;
        var grid = Build<DeprecatedLF3DCamera>(c =>
        {
            Set(c, "stereoCamera", LeftEye);
            Set(c, "trackerManager", tracker = c.gameObject.AddComponent<EyeTrackerManager>());
        });
        // Following is turned on only once a face has been seen and one more frame has run, so
        // parallax_a eases by the face's z_l: about 49.85 for 1, 42 to 43 for 0, and 0 for 2.
        Assert.True(EngineHost.FrameUntil(() => tracker.FacePosition().z > 0, 100));
        EngineHost.Frame();
        grid.followEnabled = true;
        EngineHost.Frame();

        float parallax = Get<float>(grid, "parallax_a");
        if (zl == 1) Assert.InRange(parallax, 49.8f, 49.9f);
        else if (zl == 0) Assert.InRange(parallax, 42f, 43f);
        else Assert.Equal(0f, parallax);
    }

    [Theory]
    [InlineData("WindowsPlayer", 0.1f)]
    [InlineData("Android", -0.1f)]
    public void FaceTrackingReportsTheFaceAndSendsTheLastValidOneForZeroDepth(string platform, float x)
    {
        EngineHost.Paced = true;
        EngineHost.Load(FaceData($"{x} 0 0.6 1 0 1 5\n0 0 0 3 4 1\n", $"platform {platform}\nmonitor 1 0 0 1920 1080 X\n"));
        var tracker = new GameObject("Viewer").AddComponent<EyeTrackerManager>();

        Assert.True(EngineHost.FrameUntil(() => tracker.FacePosition().x == x, 100));
        EngineHost.Frame();
        // The viewer angle is atan2(x, z) in degrees: for x = 0.1 and z = 0.6, about 9.46.
        Assert.Equal(Mathf.Atan2(x, 0.6f) * Mathf.Rad2Deg, tracker.ViewerCurrentPosition().x, 3);
        Assert.Equal(1, tracker.Z_L());
        // After the zero-depth sample the last valid face, (x, 0, 0.6), is kept while Z_L and Z_R
        // take the new 3 and 4; the native update carries that face with z_l 1 and z_r 4.
        Assert.True(EngineHost.FrameUntil(() => tracker.FacePosition().z == 0, 100));
        EngineHost.Frame();
        Assert.Equal(new Vector3(x, 0, 0.6f), tracker.LastFacePosition());
        Assert.Equal(3, tracker.Z_L());
        Assert.Equal(4, tracker.Z_R());
        Assert.Contains($"UpdateEyeInfo: x={x} y=0 z=0.6 enabled=1 z_l=1 z_r=4", EngineHost.NativeLog());
    }

    [Fact]
    public void FaceTrackingUsesTheExternalPortWithUdpAndReopensOnAndroidResume()
    {
        EngineHost.Load();
        var viewer = new GameObject("Viewer");
        // The object is inactive while _udp is set, so the tracker opens on activation already on
        // the external port 5555.
        viewer.SetActive(false);
        viewer.AddComponent<EyeTrackerManager>()._udp = true;
        viewer.SetActive(true);
        Assert.Contains("open, port 5555 (external tracker)", EngineHost.NativeLog());

        EngineHost.Load(Data("android"));
        new GameObject("Viewer").AddComponent<EyeTrackerManager>();
        // On Android a resume opens the port again, so port 0 is opened twice in all.
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        Assert.Equal(2, Count(EngineHost.NativeLog(), "open, port 0"));
    }

    [Fact]
    public void MotionParallaxFollowsTheFaceAndLooksAtItsTargetOrAhead()
    {
        EngineHost.Paced = true;
        EngineHost.Load(FaceData("0.05 0 0.55 1 0 1\n"));
        var tracker = new GameObject("Viewer").AddComponent<EyeTrackerManager>();
        var root = new GameObject("Root").transform;
        var target = new GameObject("Target").transform;
        target.position = new Vector3(6, 0, 8);
        var follower = Child("Follower", root.gameObject).AddComponent<MotionParallax>();
        var ahead = Child("Ahead", root.gameObject).AddComponent<MotionParallax>();
        follower.target = target;
        follower.root = ahead.root = root;
        Set(follower, "trackerManager", tracker);
        Set(ahead, "trackerManager", tracker);

        // The follower's focus is the target's distance from the root, 10; the other's is foucsLenth, 5.
        // A face level with the tracker is the vertical offset, 15 degrees, off the display's centre.
        float tan = Mathf.Tan(Mathf.Atan2(0.05f, 0.55f));
        Assert.True(EngineHost.FrameUntil(() => Math.Abs(follower.transform.localPosition.x - tan * 10) < 1e-3f, 200));
        Assert.Equal(tan * 5, ahead.transform.localPosition.x, 2);
        Assert.Equal(Mathf.Tan(15 * Mathf.Deg2Rad) * 5, ahead.transform.localPosition.y, 2);
        // Each looks along the line to its point: the follower to the target, the other to (0, 0,
        // 5).
        Assert.True((follower.transform.forward - (target.position - follower.transform.position).normalized).magnitude < 1e-3f);
        Assert.True((ahead.transform.forward - (new Vector3(0, 0, 5) - ahead.transform.position).normalized).magnitude < 1e-3f);
    }

    [Fact]
    public void LensControlConnectsOnEnableClosesOnPauseAndDisableOpensOnResume()
    {
        EngineHost.Load(Data("android"));
        var lens = new GameObject("Lens").AddComponent<LensCtrol>();
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        lens.enabled = false;

        // Keeps the second word of each lens line, leaving out activity and port lines.
        string[] lensLog = Logs.Where(l => l.StartsWith("[USBLiquidControl] ") && !l.Contains("activity") && !l.Contains("port "))
            .Select(l => l.Split(' ')[1]).ToArray();
        // Enable connects; pause closes and disconnects; resume connects and opens; disable closes
        // and disconnects.
        Assert.Equal(new[] { "connect", "close", "disconnect", "connect", "open", "close", "disconnect" }, lensLog);
        Assert.Contains("lens info from /storage/emulated/0/ylDeviceConfig/deviceConfig.bin: port type usb", EngineHost.NativeLog());
    }

    [Theory]
    [InlineData("android-serial")]
    [InlineData("")]
    public void LensControlLeavesOtherPortsAndPlatformsAlone(string data)
    {
        EngineHost.Load(Data(data));
        var lens = new GameObject("Lens").AddComponent<LensCtrol>();
        EngineHost.Pause(true);
        lens.enabled = false;

        Assert.DoesNotContain(Logs, l => l.StartsWith("[USBLiquidControl]"));
        // Neither data starts the lens; only the serial Android data logs its port type.
        Assert.Equal(data != "", Logged("portType:serial"));
    }

    [Fact]
    public void TexturesLoadAtTheImageSizeFromFilesAndResources()
    {
        EngineHost.Load();
        Texture2D file = TextureLoader.LoadImage(Data("Resources/Placeholder.png"), 3840, 2160);
        Texture2D resource = TextureLoader.ResourceLoadImage("Placeholder");

        // Both take the image's 16 by 9 size; the 3840 by 2160 asked for does not apply.
        Assert.Equal((16, 9), (file.width, file.height));
        Assert.Equal((16, 9), (resource.width, resource.height));
    }

    [Fact]
    public void ProjectionHelpersBuildOffCentreMatrices()
    {
        EngineHost.Load(playMode: false);
        var camera = new GameObject("Camera").AddComponent<Camera>();
        var helper = camera.gameObject.AddComponent<LFBaseCamera>();

        Matrix4x4 m = LFBaseCamera.PerspectiveOffCenter(-1, 3, -1, 1, 1, 3);
        // For l = -1, r = 3, b = -1, t = 1, n = 1, f = 3: m00 = 2n/(r-l) = 0.5, m11 = 2n/(t-b) =
        // 1, m02 = (r+l)/(r-l) = 0.5, m22 = -(f+n)/(f-n) = -2, m23 = -2fn/(f-n) = -3, m32 = -1.
        Assert.Equal((0.5f, 1f, 0.5f, -2f, -3f, -1f), (m.m00, m.m11, m.m02, m.m22, m.m23, m.m32));
        helper.CalculateProjectMatrix2(camera, 0, new Vector2(2, 1), new Vector3(0, 0, -1), 0.2f);
        // Eye 0 and eye 1 shift the frustum by the same amount, 0.1, in opposite directions.
        Assert.Equal(0.1f, camera.projectionMatrix.m02, 4);
        helper.CalculateProjectMatrix2(camera, 1, new Vector2(2, 1), new Vector3(0, 0, -1), 0.2f);
        Assert.Equal(-0.1f, camera.projectionMatrix.m02, 4);
        helper.CalculateViewMatrix(camera, 1, 1, 0.2f, 0, 0);
        Assert.Equal(-0.06f / (0.6f * Mathf.Tan(30 * Mathf.Deg2Rad) * 16 / 9), camera.projectionMatrix.m02, 4);
        helper.CalculateProjectionMatrix(camera, 1, 0.1f, true);
        Assert.True(camera.projectionMatrix.m02 > 0);
        helper.EnableMuitView();
        // EnableMuitView sends the native tracker a fixed face at depth 0.55 with tracking off.
        Assert.Contains("UpdateEyeInfo: x=0 y=0 z=0.55 enabled=0 z_l=1 z_r=0", EngineHost.NativeLog());
    }

    [Theory]
    [InlineData(typeof(ObbetiaCameraT2B), 20, 3)]
    [InlineData(typeof(LF3DCamera), 20, 3)]
    [InlineData(typeof(UrpLF3DCamera2), 20, 3)]
    [InlineData(typeof(DeprecatedLF3DCamera), 12, 1)]
    public void EditorGizmosDrawTheViewingVolumeAndComfortZones(Type type, int lines, int colours)
    {
        EngineHost.Load(playMode: false);
        // The scene is built inactive, so the added camera's fields can be set before anything
        // wakes.
        Build<ObbetiaCamera>(activate: false);
        var camera = (LFBaseCamera)MainCamera.gameObject.AddComponent(type);
        // Only the fields that the camera type declares are set.
        var fields = new (string, object)[] { ("stereoCamera", LeftEye), ("leftEye", LeftEye), ("rightEye", RightEye), ("eyeTrackerManager", MainCamera.gameObject.AddComponent<EyeTrackerManager>()) };
        foreach (var (field, value) in fields)
        {
            if (type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)
                Set(camera, field, value);
        }

        Frame.gameObject.SetActive(true);
        // Validate is called on every behaviour, then the gizmo lines are counted: 20 in three
        // colours for the three newer cameras, 12 in one for the deprecated one, and none of zero
        // length.
        foreach (MonoBehaviour behaviour in MainCamera.GetComponents<MonoBehaviour>()) EngineHost.Validate(behaviour);

        var drawn = EngineHost.DrawGizmos();
        Assert.Equal(lines, drawn.Count);
        Assert.Equal(colours, drawn.Select(l => l.color).Distinct().Count());
        Assert.All(drawn, l => Assert.NotEqual(l.from, l.to));
    }
}
