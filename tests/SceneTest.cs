/*
 * Base of the tests: each starts a new scene on the engine stand-in, which is static, so the tests
 * run one at a time. Scenes are built with the example's ExampleScene, as the program joins them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvalix;
using Obbetia.Core.StereoCore;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    protected readonly List<string> Logs = new List<string>();

    protected SceneTest()
    {
        EngineHost.Paced = false;
        EvvalixEventManager.Instance.Clear();
        ObbetiaCamera.enableDebugging = false;
        Application.logMessageReceived += OnLog;
    }

    public void Dispose() => Application.logMessageReceived -= OnLog;

    private void OnLog(string message, string stackTrace, LogType type)
    {
        lock (Logs) Logs.Add(message);
    }

    protected bool Logged(string part)
    {
        lock (Logs) return Logs.Any(l => l.Contains(part));
    }

    /// <summary>A folder of the stand-in data beside the tests (stubs/data).</summary>
    protected static string Data(string name = "") => Path.Combine(EngineHost.DefaultDataFolder, name);

    /// <summary>A new data folder holding these files (text, or bytes); what it lacks comes from the default.</summary>
    protected static string TempData(params (string path, object content)[] files)
    {
        string dir = Path.Combine(Path.GetTempPath(), "obbetia-tests", Guid.NewGuid().ToString("N"));
        foreach (var (path, content) in files)
        {
            string file = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (content is byte[] bytes) File.WriteAllBytes(file, bytes);
            else File.WriteAllText(file, (string)content);
        }

        return dir;
    }

    protected static byte[] Png => File.ReadAllBytes(Data("Resources/Placeholder.png"));

    protected static string Desktop(string monitors, string foreground = "1") =>
        "platform WindowsPlayer\n" + monitors + "\nforeground " + foreground + "\n";

    protected static int Count(string text, string part) => text.Split('\n').Count(l => l.Contains(part));
}
