/*
 * Shares the scene's SDK state: the camera that renders, the scene's ObbetiaFrame and its viewer
 * scale, and the metrics of the display profile that ObbetiaDisplay.ReferenceProfile names, with
 * the physical size of the player's window on that display.
 */
using Obbetia.Core.StereoCore;
using UnityEngine;

namespace Obbetia.Core.Utility
{
    public static class ObbetiaProvider
    {
        private static ObbetiaFrame _currentFrame;

        /// <summary>Set by ObbetiaCamera.Awake: itself, or the platform camera that took its place.</summary>
        public static ObbetiaCamera ObbetiaCamera { get; set; }

        public static ObbetiaFrame CurrentFrame
        {
            get
            {
                if (_currentFrame == null)
                {
                    _currentFrame = Object.FindObjectOfType<ObbetiaFrame>();
                }

                return _currentFrame;
            }
        }

        public static float ViewerScale => CurrentFrame.ViewerScale;

        public static Vector2 DisplaySize => ObbetiaDisplay.GetSize(ObbetiaDisplay.ReferenceProfile);

        public static Vector2Int DisplayResolution => ObbetiaDisplay.GetNativeResolution(ObbetiaDisplay.ReferenceProfile);

        public static Vector2Int DisplayReferenceResolution => ObbetiaDisplay.GetNativeResolution(ObbetiaDisplay.ReferenceProfile);

        public static float DisplayInch => ObbetiaDisplay.GetInch(ObbetiaDisplay.ReferenceProfile);

        public static float PixelsizeScreen_mm => ObbetiaDisplay.GetPixelsizeScreen_mm(ObbetiaDisplay.ReferenceProfile);

        /// <summary>The player's window in metres: its pixels times the display's metres per pixel.</summary>
        public static Vector2 WindowSize
        {
            get
            {
                Vector2 metersPerPixel = ObbetiaDisplay.GetMetersPerPixel(ObbetiaDisplay.ReferenceProfile);
                return new Vector2(Screen.width * metersPerPixel.x, Screen.height * metersPerPixel.y);
            }
        }

        /// <summary>How many times the display is wider than the window that shows the scene.</summary>
        public static float DisplayScaleFactor => ObbetiaDisplay.GetScale(DisplaySize, WindowSize).x;
    }
}
