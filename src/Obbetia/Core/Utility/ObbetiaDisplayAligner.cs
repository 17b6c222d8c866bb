/*
 * Marks the display's place and angle under an ObbetiaFrame: the frame's world pose goes to this
 * transform, and the stylus maps its points through its position, rotation and Pivot.
 */
using UnityEngine;

namespace Obbetia.Core.Utility
{
    public class ObbetiaDisplayAligner : MonoBehaviour
    {
        [Range(0f, 1f)]
        [Tooltip("Height on the display, from its bottom (0) to its top (1), about which stylus points are placed; at 0.5 they are not shifted.")]
        public float Pivot = 0.5f;
    }
}
