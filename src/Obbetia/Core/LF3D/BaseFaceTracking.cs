/*
 * Holds the tracking state that the platform trackers share: the current and last valid face
 * positions, per-eye values and the external flag; the virtual lifecycle methods here only log.
 */
using UnityEngine;
namespace Obbetia.Core.LF3D
{
    class BaseFaceTracking
    {
        public int z_l;
        public int z_r;

        public Vector3 facePos;
        public Vector3 lastFacePos;
        public bool externalTracker;

        public virtual void Init()
        {
            Debug.Log("init face tracking");
        }

        public virtual void OpenEyeTracker()
        {
            Debug.Log("OpenEyeTracker");
        }

        public virtual void CloseEyeTracker()
        {
            Debug.Log("CloseEyeTracker");
        }
    }
}
