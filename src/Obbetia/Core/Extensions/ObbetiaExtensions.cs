/*
 * Small conversions that the SDK's files use: uniform scale, poses of transforms and rays, and
 * radians to degrees.
 */
using UnityEngine;

namespace Obbetia.Core.Extensions
{
    public static class ObbetiaExtensions
    {
        public static void SetUniformScale(this Transform transform, float scale)
        {
            transform.localScale = Vector3.one * scale;
        }

        public static Pose ToPose(this Transform transform)
        {
            return new Pose(transform.position, transform.rotation);
        }

        /// <summary>A pose at the ray's origin, looking along the ray with the given up direction.</summary>
        public static Pose ToPose(this Ray ray, Vector3 up)
        {
            return new Pose(ray.origin, Quaternion.LookRotation(ray.direction, up));
        }

        public static float RadiansToDegrees(this float radians)
        {
            return radians * Mathf.Rad2Deg;
        }
    }
}
