/*
 * Picks a platform eye tracker and exposes its latest readings to other components. On enable it
 * builds the Android or Windows tracker once, initializes it, sets the external flag from _udp and
 * opens it. Disabling closes it, and resuming on Android opens it again. The getters return zeros
 * while no tracker exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbetia.Core.LF3D
{
	public class EyeTrackerManager : MonoBehaviour
	{
		private BaseFaceTracking faceTracking;
        [Header("人眼跟踪数据传输")]
        [Tooltip("使用udp传输时，需要手动打开人眼跟踪进程（仅Windows平台内有效）")]
        public bool _udp=false;

        private void Awake()
        {
            // Activates the native plugin in Awake, before OnEnable creates and opens the tracker.
            LF3DRender.ActivePlugin();
        }

        private void OnEnable()
        {
            if (faceTracking == null)
            {
                faceTracking = Application.platform == RuntimePlatform.Android ? new AndroidFaceTracking() : new StandaloneWinFaceTracking();
                faceTracking.Init();
                // Assigned only after Init, so only OpenEyeTracker and later calls see the _udp
                // value.
                faceTracking.externalTracker = _udp;
            }

            faceTracking?.OpenEyeTracker();
        }

        private void OnDisable()
        {
            faceTracking?.CloseEyeTracker();
            Debug.Log("CloseEyeTracker");
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("OnApplicationPause state:" + pauseStatus.ToString());
            // Only a resume on Android reopens the tracker; a pause does nothing here, and other
            // platforms ignore both.
            if (Application.platform != RuntimePlatform.Android || pauseStatus)
            {
                return;
            }
            faceTracking?.OpenEyeTracker();
        }

        public Vector3 FacePosition()
        {
            if (faceTracking != null)
            {
                return faceTracking.facePos;
            }

            Debug.Log("facetracking = null");
            return Vector3.zero;
        }

        public Vector3 LastFacePosition()
        {
            if (faceTracking != null)
            {
                return faceTracking.lastFacePos;
            }

            Debug.Log("facetracking = null");
            return Vector3.zero;
        }

        public int Z_L()
        {
            if (faceTracking == null)
                return 0;
            return faceTracking.z_l;
        }
        public int Z_R()
        {
            if (faceTracking == null)
                return 0;
            return faceTracking.z_r;
        }

        public Vector2 ViewerCurrentPosition()
        {
            Vector2 output = new Vector2(0, 0);
            if (faceTracking != null)
            {
                // x is the face's horizontal angle in degrees from atan2 of x and z, with x's sign, so
                // left and right differ; x equal to z gives 45. y carries the raw depth.
                output.x = Mathf.Atan2(faceTracking.facePos.x, faceTracking.facePos.z) / Mathf.PI * 180;
                output.y = faceTracking.facePos.z;
            }
            return output;
        }
    }
}
