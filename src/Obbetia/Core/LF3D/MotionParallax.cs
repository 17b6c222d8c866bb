/*
 * Moves this transform each frame from the viewer's tracked face position so the view shifts with
 * head motion. Update turns the face position into yaw and pitch angles, clamps them, and converts
 * them to an offset at the focus distance; Follow smooths toward that offset and turns to look at
 * the target or at a point foucsLenth ahead of root.
 */
using UnityEngine;

namespace Obbetia.Core.LF3D
{
    public class MotionParallax : MonoBehaviour
    {
        [Header("Look At")]
        public Transform target;
        [Header("Foucs Lenth")]
        public float foucsLenth = 5f;
        [Header("Smooth time")]
        public float time = 0.3f;
        [Header("Max Horizontal Angle")]
        public float MaxHorizontalAngle = 15f;
        [Header("Max Vertical Angle")]
        public float MaxVerticalAngle = 15f;
        [Header("Root")]
        public Transform root;

        //修正垂直方向偏移
        [Header("Vertical Angle Offset")]
        public float verticalAngleOffset = 15f;

        /// <summary>
        /// SmoothDamp state kept between frames.
        /// </summary>
        Vector3 velocity = Vector3.zero;
        [Header("TrackerManager")]
        [Tooltip("人眼跟踪")]
        [SerializeField] EyeTrackerManager trackerManager;

        void Update()
        {
            if (trackerManager == null)
            {
                return;
            }
            var facePos = trackerManager.FacePosition();
            var focus = foucsLenth;
            if (target != null)
            {
                // With a target the focus is its live distance from root; root is read here and in
                // Follow, so it must be assigned.
                focus = Vector3.Distance(root.position, target.position);
            }
            //单位度，偏移角度
            float yawAngle = Mathf.Atan2(facePos.x, facePos.z) / Mathf.PI * 180f;
            // Example: a face at (0.1, 0, 0.5) gives yaw 11.31 degrees and pitch 0 - 15 = -15, so
            // with focus 5 setX is 1.0 and setY is 1.34.
            float pitchAngle = Mathf.Atan2(facePos.y, facePos.z) / Mathf.PI * 180f - verticalAngleOffset;

            //偏移范围
            float setYawAngle = Mathf.Clamp(yawAngle, -MaxHorizontalAngle, MaxHorizontalAngle);
            float setPitchAngle = Mathf.Clamp(pitchAngle, -MaxVerticalAngle, MaxVerticalAngle);

            //偏移位置
            float setX = Mathf.Tan(Mathf.Deg2Rad * setYawAngle) * focus;
            float setY = -Mathf.Tan(Mathf.Deg2Rad * setPitchAngle) * focus;
            Follow(setX, setY);
        }

        public void Follow(float x, float y)
        {
            // Local z is kept, so only x and y follow the face.
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(x, y, transform.localPosition.z),
            ref velocity, time);
            if (target != null)
            {
                transform.LookAt(target);
            }
            else
            {
                transform.LookAt(root.TransformPoint(new Vector3(0, 0, foucsLenth)));
            }
        }
    }
}
