/*
 * Polls native shared memory in an async loop started by InitStylus; each block holds a 32-byte
 * sensor record followed by a length-prefixed UTF-8 JSON pose. The loop queues both parts, and
 * FixedUpdate moves one of each into currentStylusData and _stylusSensorStruct. GetPose, GetPoint,
 * GetIsVisible and GetButton read that state on demand. They deserialize the JSON into
 * StylusStruct and map coordinates into display world space using ObbetiaProvider's frame,
 * aligner and scale and the camera's fovScaleFactor. GetStylusData is a per-frame coroutine that
 * fills the same state directly, and OnDestroy cancels the loop.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbetia.Core.Extensions;
using Obbetia.Core.Interop;
using Obbetia.Core.StereoCore;
using UnityEngine;

namespace Obbetia.Core.Utility
{
    public class ObbetiaPlugin: ObbetiaSingleton<ObbetiaPlugin>
    {
        // 《 Attribute 》
        private Vector3 _euler;
        private GUIStyle _titleStyle;
        private StylusSensorStruct _stylusSensorStruct;
        /// <summary>
        /// GetStylusData reuses this each iteration, so it doesn't allocate a new wait object every
        /// frame.
        /// </summary>
        private WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();
        private ObbetiaPose _pose;
        private byte[] _stylusDataBytes = new byte[32];
        private Task stylusDataTask;
        private CancellationTokenSource cts;
        public string currentStylusData { get; set; }
        /// <summary>
        /// A fixed rotation that ConvertRotation multiplies onto every converted stylus rotation
        /// from the left.
        /// </summary>
        private Quaternion penAdjustment = Quaternion.Euler(0, 90, -90);

        private ObbetiaCamera tCamera;
        private long lastTime = 0;
        //当前时间
        private long currentTime = 0;
        //时间
        private long timeSpan = 0;
        private long lastElapsedTime = 0;
        private long timeDifference;
        /// <summary>
        /// Unix time in milliseconds of the latest non-empty JSON read by the polling loop; it is
        /// static, so all instances share it.
        /// </summary>
        public static long CurrentmilliTimeStap;
        private long lastInputTime = 0;
        private long inputTimeSpan = 0;

        private Stopwatch stopwatch = new Stopwatch();
        private IntPtr dataPtr = IntPtr.Zero;
        /// <summary>
        /// StylusTaskFunction fills both queues and FixedUpdate drains them, keeping the newest entry
        /// and clearing the rest.
        /// </summary>
        private Queue<string> m_DataQueue = new Queue<string>();
        private Queue<byte[]> m_ButtonQueue = new Queue<byte[]>();
        /// <summary>
        /// GetPoint adds these to the tip and hat positions after scaling and before the pivot and
        /// frame shift.
        /// </summary>
        public Vector3 PointOffet { get; set; } = Vector3.zero;
        public Vector3 HatOffset { get; set; } = Vector3.zero;

        [DllImport("GetShareData", EntryPoint = "init_share_memory")]
        public static extern int init_share_memory();

        [DllImport("GetShareData", EntryPoint = "get_share_data")]
        public static extern int get_share_data(IntPtr p_data, int len);

        [DllImport("GetShareData", EntryPoint = "deinit_share_memory")]
        public static extern int deinit_share_memory();

        /// <summary>
        /// When set, GetIsVisible reports true without looking at the data.
        /// </summary>
        public bool isU3 { get; set; }

        /// <summary>
        /// Must run before GetPose or GetPoint, because it assigns tCamera and both of them
        /// dereference it. It clears earlier native state, then allocates the 1024-byte buffer that
        /// the loop reads before starting the loop. It awaits the loop, so a cancellation or an
        /// exception that ends the loop is logged here.
        /// </summary>
        public async void InitStylus()
        {
            try
            {
                deinit_share_memory();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("反初始化失败" + ex.Message);
            }

            init_share_memory();

            dataPtr = Marshal.AllocHGlobal(1024);
            cts = new CancellationTokenSource();
            stylusDataTask = StylusTaskFunction(cts.Token);
            tCamera = FindObjectOfType<ObbetiaCamera>();

            try
            {
                // 等待任务完成（可能会抛出OperationCanceledException）
                await stylusDataTask;
            }
            catch (OperationCanceledException)
            {
                // 捕获取消操作引发的异常
                UnityEngine.Debug.Log("Stylus task was cancelled.");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Error in Stylus task: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs until the token is cancelled, reading into the unmanaged buffer that InitStylus
        /// allocated.
        /// </summary>
        private async Task StylusTaskFunction(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Each pass uses a new array, because FixedUpdate reads the queued reference later
                // and it must not be overwritten.
                byte[] buttonData = new byte[32];

                // Only a positive return counts as new data; otherwise the pass just waits and
                // tries again.
                if (get_share_data(dataPtr, 1024) > 0)
                {
                    byte[] allData = new byte[1024];

                    // 从非托管内存中读取所有数据
                    Marshal.Copy(dataPtr, allData, 0, 1024);

                    // Block layout: bytes 0–31 hold the sensor record for ParseByteArray, bytes
                    // 32–35 an Int32 JSON length, and the JSON starts at byte 36.
                    Array.Copy(allData, 0, buttonData, 0, 32);
                    m_ButtonQueue.Enqueue(buttonData);

                    int length = BitConverter.ToInt32(allData, 32);
                    // With length 200 the JSON spans bytes 36–235; a length above 988 fails this
                    // check, and the exception ends the loop and is logged by InitStylus.
                    if (allData.Length < 36 + length)
                    {
                        throw new ArgumentException("Input array doesn't contain full JSON data");
                    }

                    // 提取JSON字符串的字节并解码
                    byte[] jsonBytes = new byte[length];
                    Array.Copy(allData, 36, jsonBytes, 0, length);
                    string json = System.Text.Encoding.UTF8.GetString(jsonBytes);
                    
                    if (!string.IsNullOrEmpty(json))
                    {
                        m_DataQueue.Enqueue(json);
                        // The return value is discarded; the call only updates the input-interval
                        // fields.
                        GetMilliTimeStamp();
                        CurrentmilliTimeStap = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    }
                }

                // Polls about every 3 ms; cancelling the token ends the delay with an
                // OperationCanceledException that InitStylus catches.
                await Task.Delay(3, token);
            }
        }
        private void Update()
        {
            // Left Alt + Left Shift + D toggles the static debug flag that drives JSON logging in
            // GetPose and GetPoint and the OnGUI overlay.
            if (UnityEngine.Input.GetKey(KeyCode.LeftAlt) && UnityEngine.Input.GetKey(KeyCode.LeftShift) && UnityEngine.Input.GetKeyDown(KeyCode.D))
                ObbetiaCamera.enableDebugging = !ObbetiaCamera.enableDebugging;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // 发出取消信号
            if (cts != null)
            {
                // Cancelling first wakes the loop's delay at once; the code then waits at most one
                // second, disposes the source, frees the buffer and closes the shared memory.
                cts.Cancel();

                // 关闭可能会引发一些异常，这些应该被捕获并处理
                try
                {
                    // 等待任务完成，确保资源的正确清理。
                    // 可以选择设置一个超时避免应用程序卡死
                    if (stylusDataTask != null && Task.WaitAny(new Task[] { stylusDataTask }, TimeSpan.FromSeconds(1)) == -1)
                        throw new TimeoutException();
                }
                catch (TimeoutException)
                {
                    UnityEngine.Debug.LogWarning("task did not complete in time during shutdown.");
                }
                finally
                {
                    cts.Dispose();
                    Marshal.FreeHGlobal(dataPtr);
                    dataPtr = IntPtr.Zero;
                    deinit_share_memory();
                }
            }
        }

        private void FixedUpdate()
        {
            if (m_DataQueue.Count > 0)
            {
                // The newest queued entry applies and the clear drops the older ones, so at most
                // one JSON string and one sensor record apply per fixed step.
                currentStylusData = m_DataQueue.Last();
                m_DataQueue.Clear();
            }
            if (m_ButtonQueue.Count > 0)
            {
                byte[] buttonData = m_ButtonQueue.Last();
                _stylusSensorStruct = ParseByteArray(buttonData);
                m_ButtonQueue.Clear();
            }
        }

        /// <summary>
        /// Throws ArgumentException unless exactly 32 bytes are given. Bytes 0–2 are single-byte
        /// fields; 3–4, 5–6 and 7–8 are Int16 gyro values in the machine's byte order; bytes 9–14
        /// are not read; byte 15 is the tail; and 16–31 are copied into Padding.
        /// </summary>
        public static StylusSensorStruct ParseByteArray(byte[] data)
        {
            if (data.Length != 32)
            {
                throw new ArgumentException("Data array must be 32 bytes long");
            }
            StylusSensorStruct sensorStruct = new StylusSensorStruct();

            sensorStruct.Header = data[0];
            sensorStruct.Type = data[1];
            sensorStruct.KeyStatus = data[2];

            byte[] gyroXBytes = new byte[2];
            Array.Copy(data, 3, gyroXBytes, 0, 2);
            sensorStruct.GyroX = BitConverter.ToInt16(gyroXBytes, 0);

            byte[] gyroYBytes = new byte[2];
            Array.Copy(data, 5, gyroYBytes, 0, 2);
            sensorStruct.GyroY = BitConverter.ToInt16(gyroYBytes, 0);

            byte[] gyroZBytes = new byte[2];
            Array.Copy(data, 7, gyroZBytes, 0, 2);
            sensorStruct.GyroZ = BitConverter.ToInt16(gyroZBytes, 0);

            sensorStruct.Tail = data[15];

            sensorStruct.Padding = new byte[16];
            Array.Copy(data, 16, sensorStruct.Padding, 0, 16);

            return sensorStruct;
        }

        /// <summary>
        /// Builds the tip pose from the JSON in this order: divide the position by 1000 (150
        /// becomes 0.15), negate Z, scale by ViewerScale, rotate by the aligner, multiply by the
        /// square root of fovScaleFactor (4 gives 2), then offset by the aligner's position. With
        /// no data it returns an identity matrix at the origin and keeps the timestamp from the
        /// previous call.
        /// </summary>
        public ObbetiaPose GetPose()
        {
            if (!string.IsNullOrEmpty(currentStylusData))
            {
                if (ObbetiaCamera.enableDebugging)
                    ObbetiaLog.Log(currentStylusData);

                StylusStruct info = JsonConvert.DeserializeObject<StylusStruct>(currentStylusData);
                _pose.timestamp = info.time_stamp;

                var tipCoords = new Vector3((float)info.tip_coord[0], (float)info.tip_coord[1], (float)info.tip_coord[2]) / 1000;
                // Array entries 0–3 map to x, y, z, w in that order, and normalising before
                // conversion keeps a non-unit input from distorting the result.
                Quaternion rotation = new Quaternion((float)info.quaternion[0], (float)info.quaternion[1], (float)info.quaternion[2], (float)info.quaternion[3]);
                var rotatedTipPoint = ConvertPosition(tipCoords);
                rotation.Normalize();
                Quaternion rotatedRotation = ConvertRotation(rotation);

                var rotatedTipPoint1 = rotatedTipPoint * ObbetiaProvider.ViewerScale;

                // The aligner's world position becomes the final translation, applied after
                // rotation and FOV scaling.
                var centerPoint = ObbetiaProvider.CurrentFrame.DisplayAligner.transform.position;
                rotatedTipPoint1 = rotatedTipPoint1 + centerPoint - centerPoint;
                var alignerRotation = ObbetiaProvider.CurrentFrame.DisplayAligner.transform.rotation;
                rotatedTipPoint1 = alignerRotation * rotatedTipPoint1;
                //根据屏幕的宽度修改视角
                var fovScale = Mathf.Sqrt(tCamera.fovScaleFactor);
                rotatedTipPoint1 *= fovScale;
                var filterTipPoint = rotatedTipPoint1 + centerPoint;

                // The aligner rotation also applies to the orientation, so position and rotation
                // end up in the same frame.
                rotatedRotation = alignerRotation * rotatedRotation;
                Matrix4x4 matrix = Matrix4x4.TRS(filterTipPoint, rotatedRotation,
                    Vector3.one);
                _pose.matrix = matrix;
                return _pose;
            }
            else
            {
                var position = Vector3.zero;
                var rotation = Quaternion.identity;
                Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, Vector3.one);

                _pose.matrix = matrix;
                return _pose;
            }

        }

        /// <summary>
        /// Negates Z only, so (1, 2, 3) becomes (1, 2, -3).
        /// </summary>
        public Vector3 ConvertPosition(Vector3 rightHandPosition)
        {
            // Convert from RH to LH
            // RH to LH: Reflect the Z axis
            return new Vector3(rightHandPosition.x, rightHandPosition.y, -rightHandPosition.z);
        }

        /// <summary>
        /// Because penAdjustment is on the left, a rotated vector gets the converted rotation first
        /// and penAdjustment after it.
        /// </summary>
        public Quaternion ConvertRotation(Quaternion rightHandRotation)
        {
            // Convert from RH to LH
            Quaternion lhQuat = ConvertQuaternion(rightHandRotation);
            return penAdjustment * lhQuat;
        }

        /// <summary>
        /// Reorders and negates the components to (y, -z, -x, w) and renormalises; the identity (0,
        /// 0, 0, 1) stays the identity.
        /// </summary>
        public Quaternion ConvertQuaternion(Quaternion A)
        {
            return new Quaternion(A.y, -A.z, -A.x, A.w).normalized;
        }

        //获取笔尖坐标等数据
        public void GetPoint(out Vector3 rotatedTipPoint, out Vector3 rotatedHatPoint, out Vector3 angle)
        {
            // Unlike GetPose, this scales by the mean of fovScaleFactor and 1 (3 gives 2), adds 20
            // to the negated Z before dividing by 1000, and also computes the hat point. Each
            // point then gets its offset, a shift of (0.5 − Pivot) × display height × ViewerScale
            // on every axis, and the frame's position; at Pivot 0.5 the shift is zero. Only the Z
            // angle is returned, converted from radians to degrees.
            if (!string.IsNullOrEmpty(currentStylusData))
            {
                if (ObbetiaCamera.enableDebugging)
                    ObbetiaLog.Log(currentStylusData);
                var fovScale = (tCamera.fovScaleFactor + 1) / 2;

                StylusStruct info = JsonConvert.DeserializeObject<StylusStruct>(currentStylusData);
                _pose.timestamp = info.time_stamp;
                var tipPoint = ObbetiaProvider.CurrentFrame.DisplayAligner.transform.rotation * new Vector3((float)info.tip_coord[0], (float)info.tip_coord[1], (float)-info.tip_coord[2] + 20) * ObbetiaProvider.ViewerScale * fovScale / 1000f;
                var hatPoint = ObbetiaProvider.CurrentFrame.DisplayAligner.transform.rotation * new Vector3((float)info.hat_coord[0], (float)info.hat_coord[1], (float)-info.hat_coord[2] + 20) * ObbetiaProvider.ViewerScale * fovScale / 1000f;

                rotatedTipPoint = tipPoint + PointOffet;
                rotatedHatPoint = hatPoint + HatOffset;

                rotatedTipPoint += Vector3.one * (0.5f - ObbetiaProvider.CurrentFrame.DisplayAligner.Pivot) * ObbetiaProvider.DisplaySize.y * ObbetiaProvider.ViewerScale + ObbetiaProvider.CurrentFrame.transform.position;
                rotatedHatPoint += Vector3.one * (0.5f - ObbetiaProvider.CurrentFrame.DisplayAligner.Pivot) * ObbetiaProvider.DisplaySize.y * ObbetiaProvider.ViewerScale + ObbetiaProvider.CurrentFrame.transform.position;
                angle = new Vector3(0, 0, ((float)info.angle[2]).RadiansToDegrees());
            }
            else
            {
                rotatedTipPoint = Vector3.zero;
                rotatedHatPoint = Vector3.zero;
                angle = Vector3.zero;
            }
        }

        //按键点击
        public bool GetButton(int id)
        {
            // KeyStatus holds one code, so id 0 matches status 1 and id 1 matches status 2. Status
            // 0 matches no non-negative id, and only one id can match at a time.
            if (_stylusSensorStruct.KeyStatus == (id + 1))
            {
                return true;
            }
            return false;

        }


        /// <summary>
        /// 返回值 毫秒时间戳
        /// </summary>
        /// <returns></returns>
        public long GetMilliTimeStamp()
        {
            // The first call only records lastInputTime; later calls measure inputTimeSpan against
            // lastTime. Every call returns the current Unix time in milliseconds.
            if (lastInputTime == 0)
            {
                lastInputTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            else
            {
                inputTimeSpan = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - lastTime;
                lastTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        }

        /// <summary>
        /// Needs matching outer braces or brackets and a successful JToken parse; whitespace-only
        /// or unparsable text returns false instead of throwing.
        /// </summary>
        private bool IsValidJson(string strInput)
        {
            if (string.IsNullOrWhiteSpace(strInput)) { return false; }
            strInput = strInput.Trim();

            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    JToken.Parse(strInput);
                    return true;
                }
                catch (JsonReaderException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        //笔内姿态数据
        public bool GetIsVisible()
        {
            // Also returns false when the text isn't valid JSON, which keeps the deserialize call
            // below from throwing on partial data.
            if (isU3)
                return true;

            if (!string.IsNullOrEmpty(currentStylusData))
            {
                var text = currentStylusData;
                bool isValid = IsValidJson(text);
                if (isValid)
                {
                    StylusStruct info = JsonConvert.DeserializeObject<StylusStruct>(text);
                    if (info.hat_visible || info.tip_visible || info.tracking) return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The caller must start this as a coroutine. Once per frame it reads the named shared
        /// memory, and on success writes the decoded text and the parsed sensor record straight
        /// into the shared state, bypassing the queues. A null result leaves the previous values.
        /// </summary>
        public IEnumerator GetStylusData()
        {
            while (true)
            {
                yield return _endOfFrame;

                byte[] stylusDataBytes = new byte[32];

                byte[] message = SharedMemoryHelper.ReadFromSharedMemory("SharedMemoryWithAlgorithms", ref stylusDataBytes);

                if (message != null)
                {
                    string text = System.Text.Encoding.UTF8.GetString(message);

                    currentStylusData = text;
                    _stylusSensorStruct = ParseByteArray(stylusDataBytes);

                    GetMilliTimeStamp();

                }
            }
        }
        void OnGUI()
        {
            if (ObbetiaCamera.enableDebugging)
            {
                // The style is rebuilt on every OnGUI call while debugging is on.
                _titleStyle = new GUIStyle(GUIStyle.none);
                _titleStyle.fontSize = 30;
                _titleStyle.alignment = TextAnchor.MiddleCenter;
                _titleStyle.wordWrap = true;
                Rect titleRect = new Rect(200.0f, 250.0f, 400.0f, 550.0f);

                GUI.Label(titleRect, "Stylus Data: " + currentStylusData + "_euler: " + _euler, _titleStyle);
            }
        }
    }
}
