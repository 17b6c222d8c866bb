/*
 * Windows eye tracker built on the LF3DTrackerForWin native library. Opening registers a managed
 * callback and starts the tracker, closing clears the callback and stops the tracker, and each
 * sample received is forwarded to LF3DRender and stored in the base class's face fields.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Obbetia.Core.LF3D
{
    class StandaloneWinFaceTracking : BaseFaceTracking
    {
        delegate void Receiver(float x, float y, float z, ushort z_l, ushort z_r, bool enable);
        [DllImport("LF3DTrackerForWin", EntryPoint = "openEyeTracker")]
        private static extern void openEyeTracker(int port = 0);

        [DllImport("LF3DTrackerForWin", EntryPoint = "closeEyeTracker")]
        private static extern void closeEyeTracker();

        [DllImport("LF3DTrackerForWin", EntryPoint = "setReceiver")]
        private static extern void setReceiver(Receiver receiver);

        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds it.
        /// </summary>
        private Receiver receiver;
        public override void Init()
        {
            base.Init();
            receiver = new Receiver(onReceive);
        }
        /// <summary>
        /// 人眼跟踪打开摄像头
        /// </summary>
        public override void OpenEyeTracker()
        {
            base.OpenEyeTracker();
            // Recreated here in case Init was not called first.
            if (receiver == null)
            {
                receiver = new Receiver(onReceive);
            }
            setReceiver(receiver);
            if (externalTracker)
            {
                // An external tracker is opened on port 5555; otherwise the default port 0 is
                // used.
                openEyeTracker(5555);
            }
            else
            {
                openEyeTracker();
            }
        }
        /// <summary>
        /// 人眼跟踪关闭摄像头
        /// </summary>
        public override void CloseEyeTracker()
        {
            base.CloseEyeTracker();
            // The callback is cleared before the tracker is closed.
            setReceiver(null);
            closeEyeTracker();
        }

        private void onReceive(float x, float y, float z, ushort z_l, ushort z_r, bool enable)
        {
            // A sample counts as a detection only when z is positive; otherwise the last detected
            // position is resent to the plugin with enable true and the z_l argument set to 1.
            if (z > 0)
            {
                LF3DRender.UpdateEyePosition(x, y, z, enable, z_l, z_r);
                lastFacePos.Set(x, y, z);
            }
            else
            {
                LF3DRender.UpdateEyePosition(lastFacePos.x, lastFacePos.y, lastFacePos.z, true, 1, z_r);
            }
            // The raw values are stored even when z is not positive.
            facePos.x = x;
            facePos.y = y;
            facePos.z = z;
            this.z_l = z_l;
            this.z_r = z_r;
        }
    }
}
