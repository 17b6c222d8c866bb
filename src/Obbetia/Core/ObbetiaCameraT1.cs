/*
 * The camera for T1 displays (Belsavik-T1, LUPUS), put in ObbetiaCamera's place by its Awake. The
 * base's per-frame projection drives the eye cameras; this lays them out side by side, or shows one
 * eye over the whole screen when stereo is off or stereoMode is Mono.
 */
using Obbetia.Core.StereoCore;
using UnityEngine;

namespace Obbetia.Core
{
    public class ObbetiaCameraT1 : ObbetiaCamera
    {
        // Declared so that ObbetiaCamera.Awake, which detects the display and adds this camera, does
        // not run again for it.
        private void Awake()
        {
        }

        // ObbetiaCamera copies the eye cameras and settings in after adding this camera, so the
        // layout waits for Start.
        private void Start()
        {
            SwitchScreen3D(enableStereo);
        }

        public override void SwitchScreen3D(bool focus)
        {
            bool sideBySide = focus && stereoMode == StereoMode.SideBySide;
            leftCamera.enabled = true;
            leftCamera.rect = sideBySide ? new Rect(0, 0, 0.5f, 1) : new Rect(0, 0, 1, 1);
            rightCamera.enabled = sideBySide;
            rightCamera.rect = new Rect(0.5f, 0, 0.5f, 1);
        }
    }
}
