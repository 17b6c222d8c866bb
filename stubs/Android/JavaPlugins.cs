/*
 * Stand-ins for the Java side on Android: the classes that AndroidJavaObject and AndroidJavaClass
 * name. EyeTracker hands the face tracker stand-in's recorded samples (face.txt, through the native
 * LF3DTrackerForWin stand-in) to its Receiver proxy's onReceive; USBLiquidControl logs what the
 * liquid lens is told.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static readonly object currentActivity = "UnityPlayerActivity";
    }
}

namespace com.brarania.lf3dunityandroidplugin
{
    public class EyeTracker
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void Sample(float x, float y, float z, ushort z_l, ushort z_r, bool enable);

        [DllImport("LF3DTrackerForWin", EntryPoint = "setReceiver")] private static extern void SetNativeReceiver(Sample receiver);
        [DllImport("LF3DTrackerForWin", EntryPoint = "openEyeTracker")] private static extern void OpenNative(int port);
        [DllImport("LF3DTrackerForWin", EntryPoint = "closeEyeTracker")] private static extern void CloseNative();

        private AndroidJavaProxy receiver;
        private readonly Sample sample;

        public EyeTracker() => sample = (x, y, z, zl, zr, enable) =>
            receiver?.Invoke("onReceive", new object[] { x, y, z, (float)zl, (float)zr, enable });

        public void setUnityActivity(object activity) => Debug.Log("[EyeTracker] activity " + activity);
        public void setReceiver(AndroidJavaProxy proxy) => receiver = proxy;

        public void openEyeTracker()
        {
            SetNativeReceiver(sample);
            OpenNative(0);
        }

        public void closeEyeTracker()
        {
            SetNativeReceiver(null);
            CloseNative();
        }
    }

    public class USBLiquidControl
    {
        private string port;

        public void setUnityActivity(object activity) => Debug.Log("[USBLiquidControl] activity " + activity);
        public void setPortName(string name) => Debug.Log("[USBLiquidControl] port " + (port = name));
        public void connect() => Debug.Log("[USBLiquidControl] connect " + port);
        public void open() => Debug.Log("[USBLiquidControl] open " + port);
        public void close() => Debug.Log("[USBLiquidControl] close " + port);
        public void disconnect() => Debug.Log("[USBLiquidControl] disconnect " + port);
    }
}
