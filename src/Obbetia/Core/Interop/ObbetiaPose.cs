/*
 * A stylus pose from ObbetiaPlugin.GetPose: the tracker's time stamp and the pose as a matrix.
 */
using UnityEngine;

namespace Obbetia.Core.Interop
{
    public struct ObbetiaPose
    {
        public long timestamp;
        public Matrix4x4 matrix;

        public Pose ToPose()
        {
            return new Pose(matrix.GetColumn(3), matrix.rotation);
        }
    }
}
