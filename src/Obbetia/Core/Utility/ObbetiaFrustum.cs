/*
 * Holds fixed defaults for the stereo camera: eye separation, clip planes and camera offset in
 * meters, plus signed depths for the near and far viewing zones.
 */
using UnityEngine;

namespace Obbetia.Core.Utility
{
    /// <summary>
    /// Default stereo camera frustum parameters.
    /// </summary>
    public class ObbetiaFrustum
    {
        public static readonly float DefaultIpd = 0.06f;
        public static readonly float DefaultNearClip = 0.03f;
        public static readonly float DefaultFarClip = 100.0f;

        /// <summary>
        /// Places the camera 0.25 m along negative Z.
        /// </summary>
        public static readonly Vector3 DefaultCameraOffset = Vector3.back * 0.25f;

        /// <summary>Displacement of the user's viewpoint where near objects would be, in meters.</summary>
        public static readonly float CoupledZoneDepth = -0.1f;
        /// <summary>Displacement of the user's viewpoint where far objects would be, in meters.</summary>
        public static readonly float UncoupledZoneDepth = 0.2f;
    }
}
