/*
 * Declares the native entry points of the eye-tracking library and the struct it fills with one
 * frame of 2D and 3D eye positions, frame count and time. All calls are static P/Invoke.
 * PixController drives them in this order: init, start logger, start, repeated reads, then pause
 * or stop, and it closes the logger on quit.
 */
namespace Evvalix
{
    using System.Runtime.InteropServices;
    using UnityEngine;

    public class PixDeviceTool : EvvalixSingleton<PixDeviceTool>
    {
        public const int MAX_HAND_NUM = 2;
        public const int HAND_KEY_POINT_NUM = 21;

        //pix to unity のスケールファクター
        public const float PixToUnityRatio = 15f;
        
        /// <summary>
        /// Sequential layout marshals the fields in their declared order, so their order and types
        /// must match the native struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [System.Serializable]
        public struct EyeTrackingInfo
        {
            public ushort TwoD_Left_Eye_X1; //左眼X坐标
            public ushort TwoD_Left_Eye_Y1; //左眼Y坐标
            public ushort TwoD_Right_Eye_X2; //右眼X坐标 
            public ushort TwoD_Right_Eye_Y2;

            public int ThreeD_Left_Eye_X1; //左眼X坐标
            public int ThreeD_Left_Eye_Y1; //左眼Y坐标
            public int ThreeD_Left_Eye_Z1; //左眼Z坐标
            public int ThreeD_Right_Eye_X2; //右眼X坐标
            public int ThreeD_Right_Eye_Y2; //右眼Y坐标
            public int ThreeD_Right_Eye_Z2; //右眼Z坐标

            public int FrameCNT; //当前帧号
            public uint TimeStamp; //时间戳
            public byte Hour;
            public byte Min;
            public byte Sec;
        };

        private const string DllName = "EvvalixOnlyEye.dll";

        #region Basic API

        [DllImport(DllName, EntryPoint = "PixDeviceInit")]
        public static extern void PixDeviceInit();

        [DllImport(DllName, EntryPoint = "PixDeviceStart")]
        public static extern int PixDeviceStart();

        [DllImport(DllName, EntryPoint = "PixDevicePause")]
        public static extern void PixDevicePause();

        [DllImport(DllName, EntryPoint = "PixDeviceStop")]
        public static extern void PixDeviceStop();

        [DllImport(DllName, EntryPoint = "GetDeviceStatus")]
        public static extern int GetDeviceStatus();

        [DllImport(DllName, EntryPoint = "StartLogger")]
        public static extern void StartLogger();

        [DllImport(DllName, EntryPoint = "CloseLogger")]
        public static extern void CloseLogger();
        
        /// <summary>
        /// The struct is passed by reference so that the library writes the frame into the caller's
        /// copy. PixController treats a zero return as no data.
        /// </summary>
        [DllImport(DllName, EntryPoint = "PixGetEyeInfo")]
        public static extern int PixGetEyeInfo(ref EyeTrackingInfo eyeTrackingInfo);

        #endregion
    }
}
