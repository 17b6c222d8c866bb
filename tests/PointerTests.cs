/*
 * Jobs 19 to 23: the stylus (ObbetiaPlugin on the GetShareData stand-in, ObbetiaStylus, ObbetiaTarget),
 * the named shared memory path, touch, the pointer interactable and the visualization hook.
 */
using System;
using System.Collections.Generic;
using Obbetia.Core.Interop;
using Obbetia.Core.ObbetiaInput;
using Obbetia.Core.StereoCore;
using Obbetia.Core.Utility;
using UnityEngine;
using Xunit;
using static ExampleScene;

/// <summary>
/// These tests drive ObbetiaPlugin, the stylus, touch and interactables through EngineHost frames,
/// and record pointer button events for checking.
/// </summary>
public class PointerTests : SceneTest
{
    /// <summary>
    /// Collects "press n" and "release n" entries in the order the pointers raise them, across all
    /// pointers added by AddPointer.
    /// </summary>
    private readonly List<string> buttons = new List<string>();

    /// <summary>
    /// Adds a pointer of type T on its own GameObject and subscribes both button events to the
    /// buttons list.
    /// </summary>
    private T AddPointer<T>() where T : ObbetiaPointer
    {
        var pointer = new GameObject(typeof(T).Name).AddComponent<T>();
        pointer.ButtonPressed += (p, id) => buttons.Add("press " + id);
        pointer.ButtonReleased += (p, id) => buttons.Add("release " + id);
        return pointer;
    }

    [Fact]
    public void StylusFollowsTheTrackerRecordingAndReportsItsButtons()
    {
        EngineHost.Paced = true;
        EngineHost.Load();
        Build<ObbetiaCamera>();
        var stylus = AddPointer<ObbetiaStylus>();
        ObbetiaPlugin plugin = ObbetiaPlugin.Instance;

        // FrameUntil steps at most 50 frames and returns whether the condition became true.
        Assert.True(EngineHost.FrameUntil(() => plugin.currentStylusData?.Contains("1020") == true, 50));
        Assert.True(stylus.IsVisible);
        Assert.True(stylus.GetButton(0));
        Assert.False(stylus.GetButton(1));
        Assert.Equal(0.01f, stylus.TrackerPose.position.x, 4);
        Assert.Equal(0.02f, stylus.TipPoint.y, 4);
        // Tip and hat share their x coordinate in the tracked sample.
        Assert.Equal(stylus.TipPoint.x, stylus.HatPoint.x);
        // Once the recording moves past the tracked part, the stylus becomes invisible two frames
        // later, and both buttons have been pressed and released in turn.
        Assert.True(EngineHost.FrameUntil(() => plugin.currentStylusData.Contains("1080"), 50));
        EngineHost.Frame(2);
        Assert.False(stylus.IsVisible);
        Assert.Equal(new[] { "press 0", "release 0", "press 1", "release 1" }, buttons);
    }

    [Fact]
    public void PoseAndPointsGoThroughTheAlignerTheViewerScaleAndFovScaleFactor()
    {
        EngineHost.Load(TempData(("stylus.txt", "")));
        Build<ObbetiaCamera>(c => c.fovScaleFactor = 4);
        Frame.ViewerScale = 2;
        Frame.transform.position = new Vector3(0, 1, 0);
        Aligner.transform.localPosition = new Vector3(1, 0, 0);
        Aligner.transform.localRotation = Quaternion.Euler(0, 90, 0);
        Aligner.Pivot = 0;
        AddPointer<ObbetiaStylus>();
        ObbetiaPlugin plugin = ObbetiaPlugin.Instance;
        plugin.currentStylusData = "{\"time_stamp\":7,\"tip_coord\":[10,20,300],\"hat_coord\":[10,20,450],\"quaternion\":[0,0,0,1],\"angle\":[0,0,0.5],\"tracking\":true}";

        ObbetiaPose pose = plugin.GetPose();
        plugin.GetPoint(out Vector3 tip, out Vector3 hat, out Vector3 angle);

        Assert.Equal(7, pose.timestamp);
        Assert.Equal(new Vector3(-0.2f, 1.08f, -0.04f), pose.ToPose().position);
        // The raw quaternion is the identity, so the expected rotation is the aligner rotation
        // composed with Euler(0, 90, -90).
        Quaternion expected = Aligner.transform.rotation * Quaternion.Euler(0, 90, -90);
        Assert.Equal(expected * Vector3.forward, pose.ToPose().rotation * Vector3.forward);
        Assert.Equal(new Vector3(-1.0638f, 1.4362f, 0.2862f), tip);
        Assert.Equal(new Vector3(-1.8138f, 1.4362f, 0.2862f), hat);
        // The raw angle of 0.5 is in radians and comes back in degrees: 0.5 × 180 / π ≈ 28.648.
        Assert.Equal(28.6479f, angle.z, 3);
    }

    [Theory]
    [InlineData("  ", false, false)]
    [InlineData("not json", false, false)]
    [InlineData("{\"tip_visible\":false}", false, false)]
    [InlineData("{\"hat_visible\":true}", false, true)]
    [InlineData("not json", true, true)]
    public void VisibilityNeedsValidJsonWithATrackedPart(string data, bool u3, bool visible)
    {
        EngineHost.Load();
        ObbetiaPlugin plugin = ObbetiaPlugin.Instance;
        // With isU3 set, the data is treated as visible even when it is not valid JSON.
        plugin.isU3 = u3;
        plugin.currentStylusData = data;

        // Blank or invalid JSON, or a tip marked untracked, is invisible; a tracked hat alone is
        // enough.
        Assert.Equal(visible, plugin.GetIsVisible());
    }

    [Fact]
    public void SensorRecordsAreParsedFromTheirByteOffsets()
    {
        byte[] data = new byte[32];
        data[0] = 0xAA;
        // Bytes 3 and 4 hold GyroX low byte first, so 0x34, 0x12 reads as 0x1234. GyroY in bytes
        // 5-6 stays 0, and 0xFF, 0xFF in bytes 7-8 gives a signed GyroZ of -1.
        data[1] = 1;
        data[2] = 2;
        data[3] = 0x34;
        data[4] = 0x12;
        data[7] = 0xFF;
        data[8] = 0xFF;
        // Byte 15 is the tail, and padding starts at byte 16, so Padding[15] is byte 31.
        data[15] = 0x55;
        data[31] = 9;

        StylusSensorStruct s = ObbetiaPlugin.ParseByteArray(data);

        Assert.Equal((0xAA, 1, 2, 0x1234, 0, -1, 0x55, 9), (s.Header, s.Type, s.KeyStatus, s.GyroX, s.GyroY, s.GyroZ, s.Tail, s.Padding[15]));
        // A 31-byte array is rejected, since the record takes 32 bytes.
        Assert.Throws<ArgumentException>(() => ObbetiaPlugin.ParseByteArray(new byte[31]));
    }

    [Fact]
    public void AJsonLengthPastTheBlockEndsThePolling()
    {
        EngineHost.Paced = true;
        EngineHost.Load(Data("stylus-faults"));
        Build<ObbetiaCamera>();
        AddPointer<ObbetiaStylus>();

        Assert.True(EngineHost.FrameUntil(() => Logged("Error in Stylus task: Input array doesn't contain full JSON data"), 50));
        // After the failing record, the last good value stays in currentStylusData.
        Assert.Equal("not a json record", ObbetiaPlugin.Instance.currentStylusData);
    }

    [Fact]
    public void LeftAltShiftDTogglesDebuggingAndTheOverlay()
    {
        EngineHost.Load(Data("pointers"));
        Build<ObbetiaCamera>();
        // In the first ten frames of this data the key combination has not yet been pressed, so
        // debugging stays off and no overlay label is drawn.
        EngineHost.Frame(10);
        Assert.False(ObbetiaCamera.enableDebugging);
        Assert.Empty(EngineHost.GuiLabels);

        EngineHost.Frame();
        Assert.True(ObbetiaCamera.enableDebugging);
        // After the toggle, exactly one overlay label is drawn, showing the stylus data.
        Assert.StartsWith("Stylus Data: ", Assert.Single(EngineHost.GuiLabels));
    }

    [Fact]
    public void DestroyingThePluginCancelsThePolling()
    {
        EngineHost.Load();
        Build<ObbetiaCamera>();
        AddPointer<ObbetiaStylus>();
        EngineHost.Frame(2);
        UnityEngine.Object.Destroy(ObbetiaPlugin.Instance.gameObject);

        // Destroying the plugin's GameObject cancels its background task, which logs the
        // cancellation within 20 frames.
        Assert.True(EngineHost.FrameUntil(() => Logged("Stylus task was cancelled."), 20));
    }

    [Fact]
    public void NamedSharedMemoryTakesItsErrorPathOffWindows()
    {
        EngineHost.Load();
        ObbetiaPlugin plugin = ObbetiaPlugin.Instance;
        plugin.currentStylusData = "kept";
        byte[] sensor = new byte[32];

        Assert.Null(SharedMemoryHelper.ReadFromSharedMemory("SharedMemoryWithAlgorithms", ref sensor));
        // The coroutine tries the same named map each frame and fails each time, so the data set
        // above is never replaced.
        plugin.StartCoroutine(plugin.GetStylusData());
        EngineHost.Frame(3);
        Assert.Equal("kept", plugin.currentStylusData);
        // The count takes in the direct read above as well as the coroutine's failed attempts.
        Assert.Equal(4, Logs.FindAll(l => l.Contains("Named maps are not supported")).Count);
    }

    [Fact]
    public void StylusSendsLedAndVibrationCommandsAndStopsTheVibration()
    {
        EngineHost.Paced = true;
        EngineHost.Load();
        Build<ObbetiaCamera>();
        var stylus = AddPointer<ObbetiaStylus>();
        stylus.SetRedColor(true);
        stylus.SetRedColor(false);
        stylus.SetBlueColor(true);
        stylus.SetBlueColor(false);
        stylus.StartVibration(5, 0.02f);
        stylus.StartVibration(15);
        stylus.StartVibration(VibrationIntensity.Medium, 0.05f);
        // Vibration is still on right after the calls; the loop waits for two stop commands, and
        // the flag then reads false.
        Assert.True(stylus._target.IsVibrating);
        Assert.True(EngineHost.FrameUntil(() => Count(EngineHost.NativeLog(), "type=7 data=0 status=0") == 2, 200));
        Assert.False(stylus._target.IsVibrating);

        // Keeps only the native log lines for sent commands, then maps each one to the values
        // after every "=" that follows "type=".
        string[] commands = Array.FindAll(EngineHost.NativeLog().Split('\n'), l => l.Contains("command"));
        // Each LED call sends one command. The three vibration calls yield two start commands and
        // two stops, and one call is rejected with the four-character message checked below.
        Assert.Equal(new[] { "5 0 1", "5 0 0", "5 1 1", "5 1 0", "9 5 1", "7 2 1", "7 0 0", "7 0 0" },
            Array.ConvertAll(commands, l => string.Join(" ", Array.ConvertAll(l.Substring(l.IndexOf("type=")).Split(' '), w => w.Split('=')[1]))));
        Assert.True(Logged("Message must be exactly 4 characters long"));
    }

    [Fact]
    public void TouchHoldsOneButtonPerFingerCountAndRaysThroughTheFirstTouchOrTheMouse()
    {
        EngineHost.Load(Data("pointers"));
        Build<ObbetiaCamera>();
        var touch = AddPointer<ObbetiaTouch>();
        EngineHost.Frame();
        // With no touch or mouse input yet, the ray points straight forward.
        Assert.Equal(Vector3.forward, touch.WorldPose.rotation * Vector3.forward);

        EngineHost.Frame(2);
        Assert.True(touch.GetButton(0));
        Vector3 ray = touch.WorldPose.rotation * Vector3.forward;
        // The first touch lies left of and below the screen centre, so the ray tilts down and to
        // the left.
        Assert.True(ray.x < 0 && ray.y < 0);
        Assert.Equal(ObbetiaProvider.ObbetiaCamera, touch.EventCamera);

        EngineHost.Frame(2);
        // Two fingers hold button 1 and release button 0, so each finger count has its own button.
        Assert.True(touch.GetButton(1) && !touch.GetButton(0));
        // On the first two-finger frame the movements are zero, because there is no earlier frame
        // to compare with.
        Assert.Equal(Vector2.zero, touch.TouchAverageMovement);
        EngineHost.Frame();
        Assert.Equal(new Vector2(5, 10), touch.TouchAverageMovement);
        Assert.Equal(new Vector2(-90, -20), touch.TwoFingerMovement);

        EngineHost.Frame(3);
        Assert.Equal(new[] { "press 0", "release 0", "press 1", "release 1" }, buttons);
        // After release, the two-finger movement resets to zero.
        Assert.Equal(Vector2.zero, touch.TwoFingerMovement);
    }

    /// <summary>
    /// Records the worldScale passed to each Process call, so the test can count calls and check
    /// their scale.
    /// </summary>
    private class Recorder : ObbetiaPointerVisualization
    {
        public readonly List<Vector3> Scales = new List<Vector3>();

        public override void Process(ObbetiaPointer pointer, Vector3 worldScale) => Scales.Add(worldScale);
    }

    [Fact]
    public void InteractablesPickTheirDragPolicyAndPlaneAndPointersDriveTheirVisualizations()
    {
        EngineHost.Load(Data("pointers"));
        Build<ObbetiaCamera>();
        Frame.ViewerScale = 3;
        var touch = AddPointer<ObbetiaTouch>();
        var recorder = touch.gameObject.AddComponent<Recorder>();
        var ui = new GameObject("Button", typeof(RectTransform)).AddComponent<ObbetiaPointerInteractable>();
        var cube = new GameObject("Cube").AddComponent<ObbetiaPointerInteractable>();

        // An object with a RectTransform counts as UI and takes the pointer's UIDragPolicy; a
        // plain object takes ObjectDragPolicy.
        Assert.Equal(touch.UIDragPolicy, ui.GetDragPolicy(touch));
        Assert.Equal(touch.ObjectDragPolicy, cube.GetDragPolicy(touch));
        Assert.Equal(default(Plane), cube.GetDragPlane(touch));
        touch.DefaultCustomDragPlane = p => new Plane(Vector3.up, new Vector3(0, 2, 0));
        // Plane(up, (0,2,0)) has distance −dot(normal, point) = −2, which shows that the pointer's
        // custom plane is used.
        Assert.Equal(-2f, cube.GetDragPlane(touch).distance);

        EngineHost.Frame(2);
        // Two frames give two Process calls, each passing the viewer scale of 3 as the world
        // scale.
        Assert.Equal(new[] { 3 * Vector3.one, 3 * Vector3.one }, recorder.Scales);
    }
}
