/*
 * Stand-in for the third-party GPR renderer's camera: only the members that ObbetiaCamera sets.
 * Its branch (the U3 platform) is never reached here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GPR
{
    public class GPRCamera : MonoBehaviour
    {
        public RawImage _displayUGUI;
        public Camera _leftCamera;
        public Camera _rightCamera;
    }
}
