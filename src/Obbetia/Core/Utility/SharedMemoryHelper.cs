/*
 * Passes small status values to a native library and reads messages from a named memory-mapped
 * file. The read layout is: byte 0 is a write flag, byte 1 a type, bytes 2-33 are 32 bytes of
 * button data, an int32 payload length sits at offset 34, and the payload starts at offset 38. A
 * reader takes a message only while the flag is nonzero, then clears the flag to mark it consumed.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Diagnostics;
using UnityEngine;
using System.Text;
using Debug = UnityEngine.Debug;

namespace Obbetia.Core.Utility
{
    public static class SharedMemoryHelper
    {
        // 保持与C++相同的共享内存布局
        private static string memoryNameSDK = "SharedMemoryWithSdk";

        private static string mutexNameSDK = "MutexWithSdkKey";
        private static string memoryName;
        private static string mutexName = "MutexWithAlgorithmsKey";

        private static Mutex mutexSDK;
        private static Mutex mutexAlgorithms;

        private static Stopwatch stopwatch = new Stopwatch();
        private static long lastElapsedTime = 0;
        private static long timeDifference = 0;

        [DllImport("GetShareData", EntryPoint = "set_share_data")]
        public static extern int set_share_data(byte Type, byte data,byte status);

        /// <summary>
        /// Only the first three characters are sent, each turned into a byte by subtracting '0';
        /// the fourth only counts toward the length. For example, "1230" sends 1, 2, 3, while a
        /// letter such as 'A' gives 17. A nonzero native result is printed to the console, not
        /// thrown.
        /// </summary>
        public static void WriteToSharedMemory(string memoryName, string message)
        {          
            // 确保消息长度为4个字符
            if (string.IsNullOrEmpty(message) || message.Length != 4)
            {
                throw new ArgumentException("Message must be exactly 4 characters long");
            }
           
            byte c_type = (byte)(message[0] - '0');
            byte data = (byte)(message[1] - '0');
            byte status = (byte)(message[2] - '0');

            int result = set_share_data(c_type, data, status);
            if (result != 0)
            {
                Console.WriteLine($"Error setting shared data: {result}");
            }
        }

        private static byte[] ConvertCharsToHexBytes(char[] chars)
        {
           // Returns the ASCII byte of each character; non-ASCII characters become '?'.
           return Encoding.ASCII.GetBytes(chars);
        }
        /// <summary>
        /// Returns the payload and fills buttonData, which must hold at least 32 bytes, when the
        /// write flag is set. It returns null when the flag is clear, the map does not exist, the
        /// length is out of range, or any other exception occurs. The first call starts the shared
        /// stopwatch.
        /// </summary>
        public static byte[] ReadFromSharedMemory(string memoryName, ref byte[] buttonData)
        {
            byte[] value = null;
            byte[] sharedata = null;

            timeDifference = stopwatch.ElapsedMilliseconds - lastElapsedTime;
            try
            {
                if (!stopwatch.IsRunning)
                {
                    stopwatch.Start(); // 程序启动时开始计时 
                    lastElapsedTime = stopwatch.ElapsedMilliseconds;
                }

                using (var mmf = MemoryMappedFile.OpenExisting(memoryName))
                {
                    using (var accessor = mmf.CreateViewAccessor())
                    {
                        // 读取写标志
                        value = new byte[34];
                        accessor.ReadArray(0, value, 0, value.Length);

                        bool writeOrRead = value[0] != 0;//写标志
                        byte type = value[1];

                        int length = accessor.ReadInt32(34);

                        // The length must fit in the capacity after the 38-byte header, or the
                        // stream read below would run past the view.
                        if (length < 0 || length > accessor.Capacity - 38)
                        {
                            Debug.LogError($"Invalid shared data length: {length}");
                            return null;
                        }

                        sharedata = new byte[length];

                        {
                            if (writeOrRead)// Write
                            {
                                Array.Copy(value, 2, buttonData, 0, 32);

                                using (var stream = mmf.CreateViewStream(38, length))
                                {
                                    stream.Read(sharedata, 0, length);
                                }
                                byte[] flag = new byte[1];
                                flag[0] = 0;
                                // Clearing byte 0 acknowledges the message, so the same payload is
                                // not returned again until the writer sets the flag.
                                accessor.WriteArray(0, flag, 0, flag.Length);
                                return sharedata;
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
            return null;
        }
    }
}
