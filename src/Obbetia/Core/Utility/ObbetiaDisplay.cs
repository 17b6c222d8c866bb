/*
 * Maps each display profile to a physical size in meters, a diagonal in inches and a native
 * resolution. The static isT2 flag switches every profile to its 16:10 variant. Profiles without a
 * case fall to the default, which is the 27-inch 16:9 size with a 1920x1080 resolution. Helpers
 * derive pixel pitch and meters per pixel from these tables.
 */
using UnityEngine;

namespace Obbetia.Core.Utility
{
    public class ObbetiaDisplay
    {
        [System.Serializable]
        public enum Profile
        {
            Size15FHD           = 1,
            Size27UHD           = 3,
            Size27FHD           = 4,
        }

        public Vector3 EulerAngles
        {
            // Every instance returns the same static default angles.
            get { return DefaultEulerAngles; }
        }
       
        public static readonly Vector3    DefaultEulerAngles                     = new Vector3(90, 0, 0);
        
        /// <summary>
        /// A static setting shared by all callers; this class does not read it.
        /// </summary>
        public static ObbetiaDisplay.Profile ReferenceProfile = ObbetiaDisplay.Profile.Size27UHD;

        public static readonly Vector2    MinimumSize                            = new Vector2(0.01f, 0.01f);

        //是0.57的屏幕
        public static bool isT2 = false;
        /// <summary>
        /// Returns width and height in meters; with isT2 set, both 27-inch profiles return the same
        /// size.
        /// </summary>
        public static Vector2 GetSize(ObbetiaDisplay.Profile profile)
        {
            switch (profile)
            {
                case ObbetiaDisplay.Profile.Size15FHD:
                    if (isT2)
                    {
                        //0.57F5 这个含边框的
                        return new Vector2(0.3447f, 0.2154f);
                    }

                    //1.0-0.57差分辨率
                    return new Vector2(0.3452f, 0.1941f);
                case Profile.Size27UHD:
                    if (isT2)
                    {
                        return new Vector2(0.5814f, 0.3633f);
                    }

                    return new Vector2(0.5977f, 0.3362f);
                case Profile.Size27FHD:
                    if (isT2)
                    {
                        return new Vector2(0.5814f, 0.3633f);

                    }
                    return new Vector2(0.5977f, 0.3362f);
                default:

                    return new Vector2(0.5977f, 0.3362f);
            }
        }

        /// <summary>
        /// With isT2 set, only the 15-inch profile changes, to 16 inches; the 27-inch profiles stay
        /// at 27.
        /// </summary>
        public static float GetInch(ObbetiaDisplay.Profile profile)
        {
            switch (profile)
            {
                case ObbetiaDisplay.Profile.Size15FHD:
                    if (isT2)
                    { 
                        return 16f;
                    }

                    return 15.6f;

                case Profile.Size27UHD:
                case Profile.Size27FHD:

                    return 27f;
                default:

                    return 27f;
            }
           
        }

        /// <summary>
        /// With isT2 set, the height grows to give 16:10, for example 1920x1200 instead of
        /// 1920x1080.
        /// </summary>
        public static Vector2Int GetNativeResolution(ObbetiaDisplay.Profile profile)
        {
            switch (profile)
            {
                case ObbetiaDisplay.Profile.Size15FHD:
                    //是0.57的屏幕，屏幕比例为0.57
                    if(isT2)
                    {
                        return new Vector2Int(1920, 1200);
                    }

                    return new Vector2Int(1920, 1080);
                case Profile.Size27UHD:
                    if (isT2)
                    {
                        return new Vector2Int(3840, 2400);
                    }
                    return new Vector2Int(3840, 2160);
                case Profile.Size27FHD:
                    if (isT2)
                    {
                        return new Vector2Int(1920, 1200);
                    }

                    return new Vector2Int(1920, 1080);
                default:

                    return new Vector2Int(1920, 1080);

            }

        }

        /// <summary>
        /// The diagonal comes from ObbetiaProvider.DisplayInch, not GetInch, and the profile only
        /// supplies the resolution. For example, 15.6 inches at 1920x1080 gives 396.24 mm / 2202.9,
        /// about 0.180 mm per pixel.
        /// </summary>
        public static float GetPixelsizeScreen_mm(Profile profile)
        {
            var nativeResolution = GetNativeResolution(profile);
            return (float)(ObbetiaProvider.DisplayInch * 25.4 / System.Math.Sqrt(nativeResolution.x * nativeResolution.x + nativeResolution.y * nativeResolution.y));
        }
        /// <summary>
        /// Divides the profile's size by its resolution per axis. For example, Size15FHD without
        /// isT2 gives 0.3452/1920, about 0.00018 m per pixel.
        /// </summary>
        public static Vector2 GetMetersPerPixel(ObbetiaDisplay.Profile profile)
        {
            var size = GetSize(profile);
            var nativeResolution = GetNativeResolution(profile);

            return new Vector2(size.x / nativeResolution.x, size.y / nativeResolution.y);
        }

        /// <summary>
        /// Gives a per-axis ratio of reference to current size. For example, 0.5977/0.3452 is about
        /// 1.73; a zero current component yields infinity.
        /// </summary>
        public static Vector2 GetScale(Vector2 referenceSize, Vector2 currentSize)
        {
            return new Vector2(referenceSize.x / currentSize.x, referenceSize.y / currentSize.y);
        }
    }
}
