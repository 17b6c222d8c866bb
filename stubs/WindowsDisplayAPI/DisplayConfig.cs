/*
 * Stand-in for the WindowsDisplayAPI library (not served by the registry): only what ObbetiaCamera
 * calls. The display targets are the monitors of the stand-in desktop (desktop.txt).
 */
using System.Linq;
using UnityEngine;

namespace WindowsDisplayAPI
{
    public class DisplayDevice
    {
        internal DisplayDevice(string screenName) => ScreenName = screenName;

        public string ScreenName { get; }
        public bool IsAvailable => true;
        public bool IsValid => true;
    }
}

namespace WindowsDisplayAPI.DisplayConfig
{
    public class PathDisplayTarget
    {
        private readonly int number;

        private PathDisplayTarget(int number, string friendlyName)
        {
            this.number = number;
            FriendlyName = friendlyName;
        }

        /// <summary>The monitor's EDID name; empty for a monitor that reports none.</summary>
        public string FriendlyName { get; }

        public static PathDisplayTarget[] GetDisplayTargets() =>
            StandIn.Monitors.Select(m => new PathDisplayTarget(m.Number, m.Name)).ToArray();

        public DisplayDevice ToDisplayDevice() => new DisplayDevice(@"\\.\DISPLAY" + number);
    }

    public class PathInfo
    {
        public static void ApplyTopology(Native.DisplayConfig.DisplayConfigTopologyId topology, bool allowPathOrderChanges) =>
            Debug.Log("[WindowsDisplayAPI] ApplyTopology " + topology);
    }
}

namespace WindowsDisplayAPI.Native.DisplayConfig
{
    public enum DisplayConfigTopologyId { Internal = 1, Clone = 2, Extend = 4, External = 8 }
}
