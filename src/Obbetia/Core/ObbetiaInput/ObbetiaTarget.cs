/*
 * Reads the stylus's pose, three tracked points, visibility and button state from the native
 * plugin singleton each time a property is read. It drives vibration and two light commands by
 * writing short coded strings to the shared memory block named SharedMemoryWithSdk. A vibration
 * start writes its command, then awaits a delay and writes the stop command. isVibrating is true
 * during that window.
 */
using System;
using System.Threading.Tasks;
using Obbetia.Core.Interop;
using Obbetia.Core.StereoCore;
using Obbetia.Core.Utility;
using UnityEngine;

namespace Obbetia.Core.ObbetiaInput
{
    public class ObbetiaTarget
    {
        public string Name => "stylus";

        /// <summary>
        /// Queries the plugin on every read, so two reads in one frame can differ, and converts the
        /// plugin pose to a Unity Pose.
        /// </summary>
        public Pose Pose
        {
            get
            {
                return ObbetiaSingleton<ObbetiaPlugin>.Instance.GetPose().ToPose();
            }
        }

        public Vector3[] Points
        {
            get
            {
                // The plugin fills all three points through out parameters, and a new
                // three-element array is returned on every read.
                ObbetiaSingleton<ObbetiaPlugin>.Instance.GetPoint(out Vector3 tipPoint, out Vector3 hatPoint, out Vector3 angle);
                return new Vector3[] { tipPoint, hatPoint, angle };
            }
        }

        public bool IsVisible => ObbetiaSingleton<ObbetiaPlugin>.Instance.GetIsVisible();

        public bool IsEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public bool IsLedEnabled
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        public Color LedColor
        {
            get
            {
                return new Color(0.0f, 0.0f, 0.0f);
            }
            set
            {
               
            }
        }

        public bool IsVibrationEnabled
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        
        bool isVibrating = false;
        public bool IsVibrating => isVibrating;

        public int ButtonCount { get; set; }

        public bool IsButtonPressed(int id)
        {
            return ObbetiaSingleton<ObbetiaPlugin>.Instance.GetButton(id);
        }

        public bool IsTapPressed
        {
            get { return false; }
        }

        public async void StartVibration(VibrationIntensity intensity, float duration = 0.2f)
        {
            // The command joins a leading code, the enum's integer value and a trailing code, so
            // an intensity whose value is 2 sends "7210".
            SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "7" + ((int)intensity).ToString() + "10");
            await WaitTimeStopVibrationAsync(duration);
        }

        public async void StartVibration(int intensity, float duration = 0.2f)
        {
            // The raw integer follows a different leading code, and its digits are written as they
            // are: intensity 15 sends "91510", so multi-digit values make the string longer.
            SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "9" + intensity.ToString() + "10");
            await WaitTimeStopVibrationAsync(duration);
        }

        /// <summary>
        /// Each call schedules its own stop, so when vibrations overlap, the delay of the first
        /// call ends the later vibration too.
        /// </summary>
        public async Task WaitTimeStopVibrationAsync(float duration)
        {
            isVibrating = true;
            // Seconds become whole milliseconds by truncation: 0.2 gives 200 and 0.0004 gives 0.
            await Task.Delay((int)(duration * 1000));
            StopVibration();
            
        }

        /// <summary>
        /// Writes one of two fixed four-character commands depending on isOn and keeps no state
        /// here, so the current setting cannot be read back from this class.
        /// </summary>
        public void SetBlueColor(bool isOn)
        {
            if (isOn)
            {
                SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "5" + "110");
                return;
            }

            SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "5" + "100");
        }

        public void SetRedColor(bool isOn)
        {
            if (isOn)
            {
                SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "5" + "010");
                return;
              
            }
            SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "5" + "000");

        }

        /// <summary>
        /// Writes the stop command "7000" and clears isVibrating; it also runs automatically when
        /// the delay of a timed vibration ends.
        /// </summary>
        public void StopVibration()
        {
            SharedMemoryHelper.WriteToSharedMemory("SharedMemoryWithSdk", "7" + "0" + "00");
            isVibrating = false;
        }

        public enum VibrationOnOff
        {
            on = 1,
            off = 0
        }

    }

}
