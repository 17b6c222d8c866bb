/*
 * Feeds eye positions from a Java eye tracker into the renderer on Android. Init creates the Java
 * tracker object, gives it the current Unity activity and a proxy receiver, and stores this
 * instance in a static field so the receiver's callbacks can reach it. Init must run before the
 * tracker is opened or closed. Each callback forwards the position to LF3DRender and copies it
 * into the shared fields that EyeTrackerManager reads.
 */
using UnityEngine;
namespace Obbetia.Core.LF3D
{
    class AndroidFaceTracking : BaseFaceTracking
    {
        private AndroidJavaObject androidPlugin;
        private Receiver unityReceiver;

        /// <summary>
        /// Set by the latest Init; the receiver writes into whichever instance this points to.
        /// </summary>
        private static AndroidFaceTracking androidFaceTracking;

        private float anticipation_time = 95f;
        private float index_a = 41f;
        private float R_Index = 0.0109f;

		public override void Init()
		{
			base.Init();
            androidPlugin = new AndroidJavaObject("com.brarania.lf3dunityandroidplugin.EyeTracker");
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // The tracker is given the current activity, read from UnityPlayer's static
            // currentActivity, before the receiver is attached.
            androidPlugin.Call("setUnityActivity", jc.GetStatic<AndroidJavaObject>("currentActivity"));
            unityReceiver = new Receiver();
            androidPlugin.Call("setReceiver", unityReceiver);
            androidFaceTracking = this;
        }

		public override void OpenEyeTracker()
		{
			base.OpenEyeTracker();
            androidPlugin.Call("openEyeTracker");
		}

        public override void CloseEyeTracker()
        {
            base.CloseEyeTracker();
            androidPlugin.Call("closeEyeTracker");
        }

        private class Receiver : AndroidJavaProxy
        {
            public Receiver() : base("com.brarania.lf3dunityandroidplugin.Receiver") { }

            public void onReceive(float x,float y,float z,float z_l,float z_r,bool enable)
            {
                // A positive depth counts as a valid sample and becomes lastFacePos. Otherwise the
                // renderer is sent that last valid position, with the flag true and 1 in place of
                // z_l.
                if (z>0)
                {
                    LF3DRender.UpdateEyePosition(x, y, z, enable, z_l, z_r);
                    androidFaceTracking.lastFacePos.Set(x, y, z);
                }
                else
                {
                    LF3DRender.UpdateEyePosition(androidFaceTracking.lastFacePos.x, androidFaceTracking.lastFacePos.y, androidFaceTracking.lastFacePos.z, true, 1, z_r);
                }
                // facePos takes the raw sample even when depth is not positive, so it can hold
                // zero depth while lastFacePos keeps the last valid one.
                androidFaceTracking.facePos.x = x;
                androidFaceTracking.facePos.y = y;
                androidFaceTracking.facePos.z = z;
                // Truncated toward zero; DeprecatedLF3DCamera reads z_l as 0, 1 or other to choose
                // how parallax moves.
                androidFaceTracking.z_l = (int)z_l;
                androidFaceTracking.z_r = (int)z_r;
            }
        }
    }
}
