/*
 * Drives a USB lens controller through an Android Java plugin and does nothing on other platforms.
 * Init reads the port type and name from the device config, and creates and connects the plugin
 * only when the type is "usb". Enabling initialises once, and resuming from pause initialises if
 * needed and then opens the lens. Disabling or pausing closes and disconnects it, then drops the
 * reference.
 */
using System;
using UnityEngine;

namespace Obbetia.Core.LF3D{
    public class LensCtrol : MonoBehaviour
    {
        /// <summary>
        /// Null means not connected. Every close path resets it to null, so the next Init creates
        /// and connects a fresh plugin.
        /// </summary>
        private AndroidJavaObject androidPlugin;

        void OnEnable()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            Debug.Log("OnEnable");

            if (androidPlugin != null)
            {
                return;
            }
            Init();
        }

        void OnDisable()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            // If no plugin exists, one is created and connected here just so it can be closed.
            if (androidPlugin == null){
                Init();
            }
            if (androidPlugin == null){
                return;
            }
            androidPlugin.Call("close");
            androidPlugin.Call("disconnect");
            androidPlugin = null;
        }

        void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("OnApplicationPause state:" + pauseStatus);
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            // On pause the connection is fully torn down. On resume, Init reconnects it before
            // open is called.
            if (pauseStatus){
                if (androidPlugin == null){
                    Init();
                }
                if (androidPlugin == null){
                    return;
                }
                androidPlugin.Call("close");
                androidPlugin.Call("disconnect");
                androidPlugin = null;
                
            }
            else{
                if (androidPlugin == null){
                    Init();
                }
                if (androidPlugin == null){
                    return;
                }
                androidPlugin.Call("open");
            }
        }

        void Init()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            
            // The native call fills these 128-byte buffers through a reference to their first
            // element. The trailing NULs are trimmed when decoding, and the type is lowercased so
            // that "USB" also matches.
            byte[] portType = new byte[128];
            byte[] portName = new byte[128];
            int baudRate = 0;
            LF3DRender.GetCurrentLensInfo("/storage/emulated/0/ylDeviceConfig/deviceConfig.bin", ref portType[0], ref portName[0], ref baudRate);

            string port_type = System.Text.Encoding.Default.GetString(portType).Trim('\0').ToLower();  
            string port_name = System.Text.Encoding.Default.GetString(portName).Trim('\0');  
            
            Debug.Log("portType:"+port_type);
            Debug.Log("portName:"+port_name);
            Debug.Log("baudRate:"+baudRate);

            if (androidPlugin != null)
            {
                return;
            }
            Debug.Log("init lens_ctrol!");

            // Any other port type leaves the plugin null, so the other methods return early.
            if (!port_type.Equals("usb"))
            {
                return;
            }
            Debug.Log("open lens");
            androidPlugin = new AndroidJavaObject("com.brarania.lf3dunityandroidplugin.USBLiquidControl");
            androidPlugin.Call("setUnityActivity", activity);
            androidPlugin.Call("setPortName", port_name);
            androidPlugin.Call("connect");
                
        }
    }
}
