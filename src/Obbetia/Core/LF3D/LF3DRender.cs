/*
 * Wraps the native light-field plugin's exports in public static methods, so other classes never
 * call the imported functions directly. Most wrappers pass their arguments unchanged. Enums and
 * textures are turned into the ints and native pointers the plugin takes. UpdateEyePosition
 * substitutes a fixed default eye position when z is not positive.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Obbetia.Core.LF3D
{

/// <summary>
/// Every member is static, so callers use it without an instance in the scene.
/// </summary>
public class LF3DRender : MonoBehaviour
{
    #region Dll Pulgin
    [DllImport("LF3DRenderCoreForUnity")]
    private static extern int Version();

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void CheckLicenseFromFile(string path);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void CheckLicenseFromBuffer(byte [] license,int length);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void InitGraphic(int deviceType);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void Release();

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void SetTextureFromUnity(IntPtr texture, int w, int h, int color_format = 28);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void SetCompTexFromUnity(IntPtr texture, int w, int h, int defectType = 1);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void SetFormat(int h, int v);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void SetDepth(float fDpt, float dD3);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern float SetDeviceConfigFilePath(string path, bool viewpointOffset = false, bool colorInversion = false);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern float UpdateEyeInfo(float x, float y, float z, bool enabled, float z_l = 1.0f, float z_r = 0.0f);

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern float GetSignX();

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern float GetSignY();

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern float GetParallax();

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern IntPtr GetRenderEventFunc();

    [DllImport("LF3DRenderCoreForUnity")]
    private static extern void GetLensInfo(string configFile, ref byte comType, ref byte portName, ref int baudRate);

    #endregion

    public static bool hasCheckLicense;

    /// <summary>
    /// Cast to int for InitGraphic, so Default is 0, 650C is 1 and 156C is 2. The order must not
    /// change.
    /// </summary>
    public enum LF3DDeviceType
    {
        kLF3DDeviceDefault=0,
        kLF3DDevice650C,
        kLF3DDevice156C
    }

    /// <summary>
    /// Calls into the plugin once, which loads the native library before anything else needs it.
    /// </summary>
    public static void ActivePlugin()
    {
        GetVersion();
    }

    public static int GetVersion()
    {
        return Version();
    }

    public static void SetKeyFromFile(string file)
    {
        CheckLicenseFromFile(file);
    }

    public static void SetKeyFromBuffer(byte[] license, int length)
    {
        CheckLicenseFromBuffer(license, length);
    }

    public static void InitLF3DGraphic(LF3DDeviceType deviceType)
    {
        InitGraphic((int)deviceType);
    }

    public static void ReleaseLF3DGraphic()
    {
        Release();
    }

    /// <summary>
    /// The float returned by the native call is discarded.
    /// </summary>
    public static void ConfigParam(string configFile, bool viewpointOffset=false, bool colorInversion = false)
    {
        SetDeviceConfigFilePath(configFile,viewpointOffset, colorInversion);
    }

    /// <summary>
    /// Passes the texture's native GPU pointer and size. The texture must already be created or the
    /// pointer is not valid. 28 is used when no format code is given.
    /// </summary>
    public static void ConfigTexture(Texture texture, int color_format = 28)
    {
        SetTextureFromUnity(texture.GetNativeTexturePtr(), texture.width, texture.height,color_format);
    }

    /// <summary>
    /// The defect type is always sent as 1.
    /// </summary>
    public static void ConfigComTexture(Texture texture)
    {
        SetCompTexFromUnity(texture.GetNativeTexturePtr(), texture.width, texture.height,1);
    }

    public static void Set3DFormat(int h, int v)
    {
        SetFormat(h, v);
    }

    public static void SetDepthAndZeroPlane(float fDpt, float dD3)
    {
        SetDepth(fDpt, dD3);
    }

    /// <summary>
    /// A z of 0 or below replaces the whole position with (0, 0, 0.55) and forces enabled to true.
    /// For example, z = -1 gives the same call as no tracked eye.
    /// </summary>
    public static void UpdateEyePosition(float x, float y, float z, bool enabled, float z_l = 1.0f,float z_r=0.0f)
    {
        if(z > 0)
            UpdateEyeInfo(x, y, z, enabled, z_l, z_r);
        else
            UpdateEyeInfo(0.0f, 0.0f, 0.55f, true, z_l, z_r);
    }

    public static float SingX()
    {
        return GetSignX();
    }
    public static float SingY()
    {
        return GetSignY();
    }

    public static float Parallax()
    {
        return GetParallax();
    }

    /// <summary>
    /// The returned function pointer is what LF3DDisplay passes to GL.IssuePluginEvent every frame.
    /// </summary>
    public static IntPtr GetRenderEvent()
    {
        return GetRenderEventFunc();
    }

    /// <summary>
    /// The plugin fills the three ref values from the given config file.
    /// </summary>
    public static void GetCurrentLensInfo(string configFile, ref byte comType, ref byte portName, ref int baudRate)
    {
        GetLensInfo(configFile,ref comType,ref portName,ref baudRate);
    }
}

}
