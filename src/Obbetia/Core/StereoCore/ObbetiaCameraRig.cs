/*
 * Holds the stereo camera under an ObbetiaFrame; ObbetiaCamera reads the frame's viewer scale
 * through it.
 */
using Obbetia.Core.Utility;
using UnityEngine;

namespace Obbetia.Core.StereoCore
{
    public class ObbetiaCameraRig : MonoBehaviour
    {
        /// <summary>The ObbetiaFrame above the rig, or null when there is none.</summary>
        public ObbetiaFrame Frame => GetComponentInParent<ObbetiaFrame>();
    }
}
