/*
 * Stand-in for the WindowsDisplayAPI library (not served by the registry): only what ObbetiaCamera
 * calls. The display targets are the monitors of the stand-in desktop (desktop.txt); a monitor that
 * an "off" line names is connected but not part of the desktop until the desktop is extended.
 */
using System.Linq;
using UnityEngine;

namespace WindowsDisplayAPI
{
    public class DisplayDevice
    {
        private readonly StandIn.Monitor monitor;

        internal DisplayDevice(StandIn.Monitor monitor) => this.monitor = monitor;

        public string ScreenName => @"\\.\DISPLAY" + monitor.Number;
        public bool IsAvailable => !monitor.Off;
        public bool IsValid => true;
    }
}

namespace WindowsDisplayAPI.DisplayConfig
{
    public class PathDisplayTarget
    {
        private readonly StandIn.Monitor monitor;

        private PathDisplayTarget(StandIn.Monitor monitor) => this.monitor = monitor;

        /// <summary>The monitor's EDID name; empty for a monitor that reports none.</summary>
        public string FriendlyName => monitor.Name;

        public static PathDisplayTarget[] GetDisplayTargets() =>
            StandIn.Monitors.Select(m => new PathDisplayTarget(m)).ToArray();

        public DisplayDevice ToDisplayDevice() => new DisplayDevice(monitor);
    }

    public static class PathInfo
    {
        /// <summary>Extending the desktop makes every connected monitor part of it for the rest of the run.</summary>
        public static void ApplyTopology(Native.DisplayConfig.DisplayConfigTopologyId topology, bool allowPathOrderChanges)
        {
            Debug.Log("[WindowsDisplayAPI] ApplyTopology " + topology);
            foreach (StandIn.Monitor m in StandIn.Monitors) m.Off = false;
        }
    }
}

namespace WindowsDisplayAPI.Native.DisplayConfig
{
    public enum DisplayConfigTopologyId { Extend = 4 }
}
