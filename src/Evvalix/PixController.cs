/*
 * Runs the eye-tracking unit for the scene and turns its frames into OnEyeInfoUpdate events. Start
 * initialises the native device and logger, and DeviceStart then launches a self-check coroutine
 * that samples frames. The self-check pauses and restarts the unit up to ten times until two
 * successive reads differ. Once it passes, isDevRunning is set and Update polls every frame,
 * raising an event only for a new, nonzero frame count. Pausing, stopping or destroying the
 * controller clears isDevRunning, which halts both the polling and the watcher coroutine.
 */
using System.Collections;

namespace Evvalix
{
    using UnityEngine;

    public class EyeTrackingEventArgs : System.EventArgs
    {
        public PixDeviceTool.EyeTrackingInfo EyeTrackingInfo;
    }
    
    public class PixController : EvvalixMonoSingleton<PixController>
    {
        [Tooltip("if your dev is upside-down, set it true")]
        [SerializeField] private bool isUpsideDown;
        [HideInInspector] public bool isDevRunning;

        private PixDeviceTool.EyeTrackingInfo _eyeTrackingInfo;
        private Coroutine _devAutoStartCoroutine;
        private Coroutine _autoFixCoroutine;
        
        public int waringFrameCount;

        protected override void Awake()
        {
            // base.Awake marks the object persistent and destroys the GameObject of any duplicate
            // PixController.
            base.Awake();
            isDevRunning = false;
        }
        
        protected override void Start()
        {
            //初始化
            PixDeviceTool.PixDeviceInit();
            PixDeviceTool.StartLogger();
        }

        protected override void OnDestroy()
        {
            // A duplicate destroyed in Awake leaves the surviving controller's device running.
            if (Instance == this)
            {
                DeviceStop();
            }
            base.OnDestroy();
        }

        public void DeviceStart()
        {
            int ret = PixDeviceTool.PixDeviceStart();

            // Codes 1 to 999 count as failure. Any other code (0, negatives, or 1000 and above)
            // starts the self-check, unless one is already running, so repeated calls never stack
            // coroutines.
            if (ret > 0 && ret < 1000)
            {
                Debug.LogFormat("[EvvalixDev] 设备启动失败-可能是没有连接设备 code：{0}", ret);
            }
            else
            {
                if (_devAutoStartCoroutine == null)
                {
                    _devAutoStartCoroutine = StartCoroutine(DeviceAutoStart());
                }
            }
        }

        /// <summary>
        /// Frame count of the last frame GetEyeTrack forwarded, kept so repeated frames are
        /// dropped.
        /// </summary>
        private float lastCnt;

        private IEnumerator DeviceAutoStart()
        {
            Debug.Log("[EvvalixDev] 设备启动自检");
            isDevRunning = false;
            bool isStartDevSuccess = false;

            for (int i = 0; i < 10; i++) //异常情况自动重启最多10次
            {
                int lastFrameType = -1; //每一帧的类型奇or偶
                bool lastIsEven =false;
                while (true)
                {
                    int ret = PixDeviceTool.PixGetEyeInfo(ref _eyeTrackingInfo);
                    // An attempt passes only when the read's return code changes between two
                    // samples and the parity of FrameCNT differs as well. For example, codes 1
                    // then 2 with FrameCNT 200 then 201 pass, while FrameCNT 200 then 202 ends the
                    // attempt as a failure.
                    bool isEven = _eyeTrackingInfo.FrameCNT % 2 == 0;

                    if (lastFrameType != -1) //第一帧
                    {
                        if (ret == lastFrameType)
                        {
                            yield return new WaitForEndOfFrame();
                            continue;
                        }

                        if (ret != lastFrameType) //偶、奇交替
                        {
                            if (isEven ^ lastIsEven) //第二个条件，设备帧的帧数， bug pix修复后调试发现到200左右时，返回值默认为200导致两帧的poc一样的，改进为200后，初始化时为奇数，刚好生成两套不一样的poc
                            {
                                isStartDevSuccess = true;
                                break;
                            }
                            break;
                        }
                    }

                    lastIsEven = isEven;
                    lastFrameType = ret;

                    yield return new WaitForEndOfFrame();
                }

                if (isStartDevSuccess)
                {
                    break;
                }
                
                PixDeviceTool.PixDevicePause();
                yield return new WaitForSeconds(0.1f);//设备未回复，则等待100ms后重启设备
                int startRet = 0;
                while (true)
                {
                    startRet = PixDeviceTool.PixDeviceStart();

                    // Code 3 waits 100 ms before trying again, the other failure codes (1 to 999,
                    // as in DeviceStart) end this restart with a log, and any other code ends it
                    // as started. In every case the outer loop then samples again.
                    if (startRet > 0 && startRet < 1000 && startRet != 3)
                    {
                        Debug.LogFormat("[EvvalixDev] 设备启动失败-可能是没有连接设备 code：{0}", startRet);
                        break;
                    }
                    if (startRet >= 1000 || startRet <= 0)
                    {
                        break;
                    }
                    if (startRet == 3)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }

            // After ten failed attempts the unit is stopped and isDevRunning stays false.
            if (isStartDevSuccess)
            {
                Debug.Log("[EvvalixDev] 设备启动完成.");
                isDevRunning = true;

                // Any earlier watcher is stopped first, so only one DeviceAutoFix runs at a time.
                if (_autoFixCoroutine != null)
                {
                    StopCoroutine(_autoFixCoroutine);
                    _autoFixCoroutine = null;
                }

                _autoFixCoroutine = StartCoroutine(DeviceAutoFix());
            }
            else
            {
                Debug.Log("[EvvalixDev] Time out or connect device failed - 设备启动失败.");
                DeviceStop();
            }

            // Clearing the handle lets a later DeviceStart launch a fresh self-check.
            _devAutoStartCoroutine = null;
            yield return null;
        }
        
        private IEnumerator DeviceAutoFix()
        {
            // Polls every 100 ms and clears only its own handle once isDevRunning turns false. It
            // never touches the device.
            while (isDevRunning)
            {
                yield return new WaitForSeconds(0.1f);
            }
            
            _autoFixCoroutine = null;
        }

        public void DevicePause()
        {
            // Pausing when the unit is not running does nothing, so the native pause is not sent
            // twice.
            if (!isDevRunning)
            {
                return;
            }

            isDevRunning = false;
            PixDeviceTool.PixDevicePause();
        }

        private void DeviceStop()
        {
            isDevRunning = false;
            //Stop
            PixDeviceTool.PixDeviceStop();
        }

        private void Update()
        {
            if (!isDevRunning)
            {
                return;
            }

            GetEyeTrack();
        }

        private bool GetEyeTrack()
        {
            // A zero return skips the frame without raising an event.
            if (PixDeviceTool.PixGetEyeInfo(ref _eyeTrackingInfo) == 0)
            {
                Debug.Log("cant receive eye info");
                return false;
            }

            // For example, frames 41, 41, 42 raise two events, because the second 41 matches
            // lastCnt.
            if (_eyeTrackingInfo.FrameCNT == lastCnt)
            {
                return false;
            }

            // A FrameCNT of 0 is treated as empty data and is never stored in lastCnt.
            if (_eyeTrackingInfo.FrameCNT == 0)
            {
                Debug.Log("null value");
                return false;
            }

            lastCnt = _eyeTrackingInfo.FrameCNT;
            
            this.TriggerEvent(
                "OnEyeInfoUpdate", new EyeTrackingEventArgs()
                { 
                    EyeTrackingInfo = _eyeTrackingInfo
                });
            return true;
        }

        private void OnApplicationQuit()
        {
            PixDeviceTool.CloseLogger();
        }

    }
}
