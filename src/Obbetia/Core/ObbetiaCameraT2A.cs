/*
 * The camera for T2A displays (a monitor with no EDID name), put in ObbetiaCamera's place by its
 * Awake. The right camera covers the screen; after the base's per-frame projection it renders from
 * the viewer's eyes, which EyeModelManager hands over from the eye-tracking unit.
 */
using Obbetia.Core.StereoCore;
using UnityEngine;

namespace Obbetia.Core
{
    public class ObbetiaCameraT2A : ObbetiaCamera
    {
        private Vector3 _viewpoint;
        private bool _tracked;

        // Declared so that ObbetiaCamera.Awake, which detects the display and adds this camera, does
        // not run again for it.
        private void Awake()
        {
        }

        /// <summary>The viewer's eyes in metres, x right and y up from the screen's centre, z away from it.</summary>
        public void SetEyePositions(Vector3 leftEye, Vector3 rightEye)
        {
            _viewpoint = (leftEye + rightEye) / 2;
            _tracked = true;
        }

        private void LateUpdate()
        {
            if (!_tracked)
            {
                return;
            }

            Vector3 lowerLeft = new Vector3(-width_m / 2, -height_m / 2, 0) * fovScaleFactor;
            Vector3 lowerRight = new Vector3(width_m / 2, -height_m / 2, 0) * fovScaleFactor;
            Vector3 upperLeft = new Vector3(-width_m / 2, height_m / 2, 0) * fovScaleFactor;
            UpdateEyeProjection(Camera.MonoOrStereoscopicEye.Right, _viewpoint, lowerLeft, lowerRight, upperLeft,
                Camera.nearClipPlane, Camera.farClipPlane);
        }
    }
}
