/*
 * Joins the eye-tracking unit to the T2A camera. ObbetiaCamera adds it for T2A displays; it starts
 * the unit through PixController.DeviceStart and turns each OnEyeInfoUpdate into the viewer's eye
 * positions for the ObbetiaCameraT2A on its object.
 */
using System;
using System.Collections;
using Evvalix;
using UnityEngine;

namespace Obbetia.Core
{
    public class EyeModelManager : MonoBehaviour
    {
        private ObbetiaCameraT2A _camera;

        // PixController initialises the unit in its own Start, so the unit is started a frame later.
        private IEnumerator Start()
        {
            _camera = GetComponent<ObbetiaCameraT2A>();
            EvvalixEventManager.Instance.AddListener("OnEyeInfoUpdate", OnEyeInfoUpdate);
            PixController controller = PixController.Instance;
            yield return null;
            controller.DeviceStart();
        }

        private void OnDestroy()
        {
            EvvalixEventManager.Instance.RemoveListener("OnEyeInfoUpdate", OnEyeInfoUpdate);
        }

        private void OnEyeInfoUpdate(object sender, EventArgs args)
        {
            PixDeviceTool.EyeTrackingInfo info = ((EyeTrackingEventArgs)args).EyeTrackingInfo;
            _camera.SetEyePositions(
                ToMetres(info.ThreeD_Left_Eye_X1, info.ThreeD_Left_Eye_Y1, info.ThreeD_Left_Eye_Z1),
                ToMetres(info.ThreeD_Right_Eye_X2, info.ThreeD_Right_Eye_Y2, info.ThreeD_Right_Eye_Z2));
        }

        // The unit counts PixToUnityRatio steps to the millimetre.
        private static Vector3 ToMetres(int x, int y, int z)
        {
            return new Vector3(x, y, z) / PixDeviceTool.PixToUnityRatio / 1000f;
        }
    }
}
