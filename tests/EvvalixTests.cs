/*
 * Jobs 1 to 3: the event bus, the singletons and the eye-tracking unit (PixController on the
 * EvvalixOnlyEye stand-in).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evvalix;
using UnityEngine;
using Xunit;

public class EvvalixTests : SceneTest
{
    /// <summary>
    /// Each handled event is kept as sender and argument type name, for example "a:EventArgs", so
    /// one list shows both order and payload.
    /// </summary>
    private readonly List<string> heard = new List<string>();

    private void Hear(object sender, EventArgs e) => heard.Add($"{sender}:{e.GetType().Name}");

    [Fact]
    public void NamedEventsAddOnceTriggerRemoveAndClear()
    {
        var bus = EvvalixEventManager.Instance;
        bus.AddListener("Ping", Hear);
        // Adding the same handler twice must still give one call per trigger, since the expected
        // list holds "a" only once.
        bus.AddListener("Ping", Hear);
        "a".TriggerEvent("Ping");
        "b".TriggerEvent("Ping", new EyeTrackingEventArgs());
        "c".TriggerEvent("Nobody");
        // Triggering "Nobody", which has no listeners, must add nothing and not throw; after this
        // removal "d" is not heard.
        bus.RemoveListener("Ping", Hear);
        "d".TriggerEvent("Ping");
        bus.AddListener("Ping", Hear);
        // Clear drops the handler added again just before, so "e" is not heard either.
        bus.Clear();
        "e".TriggerEvent("Ping");

        // A trigger without arguments arrives as a plain EventArgs.
        Assert.Equal(new[] { "a:EventArgs", "b:EyeTrackingEventArgs" }, heard);
    }

    private class Listener
    {
        public int Heard;

        public void Hear(object sender, EventArgs e) => Heard++;
    }

    [Fact]
    public void TheSameMethodOnAnotherObjectIsANewHandler()
    {
        var first = new Listener();
        var other = new Listener();
        EvvalixEventManager.Instance.AddListener("Ping", first.Hear);
        // Both handlers call the same method, so the bus must tell them apart by their target
        // object, not by method alone; each is called once.
        EvvalixEventManager.Instance.AddListener("Ping", other.Hear);
        "a".TriggerEvent("Ping");

        Assert.Equal((1, 1), (first.Heard, other.Heard));
    }

    [Fact]
    public void SingletonsFindCreateDestroyDuplicatesAndRecreate()
    {
        EngineHost.Load();
        Assert.Same(PixDeviceTool.Instance, PixDeviceTool.Instance);
        var placed = new GameObject("Placed").AddComponent<PixController>();
        Assert.Same(placed, PixController.Instance);

        // A second PixController is destroyed by the next frame while the placed one stays the
        // instance, and no native stop is logged for it.
        var duplicate = new GameObject("Duplicate").AddComponent<PixController>();
        EngineHost.Frame();
        Assert.True(duplicate == null);
        Assert.Same(placed, PixController.Instance);
        Assert.DoesNotContain("stopped", EngineHost.NativeLog());

        UnityEngine.Object.Destroy(placed.gameObject);
        EngineHost.Frame();
        // Only destroying the placed instance logs the native stop; asking for Instance afterwards
        // creates a new controller.
        Assert.Contains("stopped", EngineHost.NativeLog());
        PixController created = PixController.Instance;
        Assert.True(created != null && created != placed);
    }

    [Fact]
    public void EyeUnitStartsChecksItselfRaisesNewFramesPausesStopsAndClosesTheLogger()
    {
        EngineHost.Load();
        var frames = new List<int>();
        EvvalixEventManager.Instance.AddListener("OnEyeInfoUpdate", (s, e) => frames.Add(((EyeTrackingEventArgs)e).EyeTrackingInfo.FrameCNT));
        PixController pix = PixController.Instance;
        EngineHost.Frame();
        Assert.Contains("[EvvalixOnlyEye] initialised", EngineHost.NativeLog());
        Assert.Contains("[EvvalixOnlyEye] logger started", EngineHost.NativeLog());

        pix.DeviceStart();
        EngineHost.Frame(6);
        Assert.True(pix.isDevRunning);
        // The self-check read frames 200 and 201; then 202, 202 again, 0 and 203 were read.
        Assert.Equal(new[] { 202, 203, 204 }, frames.Take(3));
        // The frame read as 0 is logged as a null value and raises no event.
        Assert.True(Logged("null value"));

        pix.DevicePause();
        // Pausing twice must log "paused" once and stop frames arriving.
        pix.DevicePause();
        int count = frames.Count;
        EngineHost.Frame(3);
        Assert.False(pix.isDevRunning);
        Assert.Equal(count, frames.Count);
        Assert.Equal(1, Count(EngineHost.NativeLog(), "paused"));

        // Quitting closes the logger, and the native stop is the last line of the log.
        EngineHost.Quit();
        Assert.Contains("logger closed", EngineHost.NativeLog());
        Assert.EndsWith("stopped", EngineHost.NativeLog().Trim());
    }

    [Theory]
    [InlineData("start 2", false)]
    [InlineData("start 1500", true)]
    public void DeviceStartFailsOnlyForCodesOneTo999(string start, bool selfCheck)
    {
        EngineHost.Load(TempData(("eye.txt", start + "\nframe 0 0 0 0 0 0 9000 0 0 9000 7 0 0 0 0\nframe 0 0 0 0 0 0 9000 0 0 9000 8 0 0 0 0\n")));
        PixController pix = PixController.Instance;
        EngineHost.Frame();
        pix.DeviceStart();
        // Start code 2 lies in 1 to 999, so the failure message is logged and the unit does not
        // run; 1500 lies outside, so the self-check passes on the two frames.
        EngineHost.Frame(2);

        Assert.Equal(!selfCheck, Logged("设备启动失败"));
        Assert.Equal(selfCheck, pix.isDevRunning);
    }

    /// <summary>Runs frames off the test's thread, so a frame that never ends fails the test instead of hanging it.</summary>
    private static bool Ends(Action frames) => Task.Run(frames).Wait(TimeSpan.FromSeconds(30));

    [Theory]
    [InlineData("start 0")]
    [InlineData("start 1000")]
    public void SelfCheckRestartsTenTimesThenStopsWhenTheFrameCountKeepsItsParity(string start)
    {
        // The stuck data's start code is replaced, so codes 0 and 1000 both run the same frames.
        EngineHost.Load(TempData(("eye.txt", File.ReadAllText(Data("stuck/eye.txt")).Replace("start 0", start))));
        PixController pix = PixController.Instance;
        EngineHost.Frame();
        pix.DeviceStart();
        // Frames run until "Time out" is logged, at most 200; each of the ten restarts pauses the
        // unit once.
        Assert.True(Ends(() => EngineHost.FrameUntil(() => Logged("Time out"), 200)));

        Assert.False(pix.isDevRunning);
        Assert.Equal(10, Count(EngineHost.NativeLog(), "] paused"));
        Assert.EndsWith("stopped", EngineHost.NativeLog().Trim());
    }

    [Fact]
    public void SelfCheckWaitsFrameByFrameForAUnitThatSendsNoFrames()
    {
        EngineHost.Load(TempData(("eye.txt", "start 0\n")));
        PixController pix = PixController.Instance;
        EngineHost.Frame();
        pix.DeviceStart();

        // With no frames at all, three frames must still finish, and the unit stays stopped.
        Assert.True(Ends(() => EngineHost.Frame(3)));
        Assert.False(pix.isDevRunning);
    }
}
