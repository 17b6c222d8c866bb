/*
 * Base camera for the light-field display. It sends the license key and device config file to the
 * plugin and builds off-axis projection matrices for stereo or multi-view cameras. The license is
 * read from a local file when one exists. Otherwise a coroutine loads it from StreamingAssets, and
 * on Android caches it to external storage for later runs. The matrix helpers all shift a
 * symmetric near-plane rectangle sideways per view and pass the edges to PerspectiveOffCenter.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Obbetia.Core.LF3D
{
public class LFBaseCamera : Obbetia.Core.StereoCore.ObbetiaCamera
{
    [Header("Special Stereo Effect")]
    [Tooltip("中心视点补偿，适用于10.1寸横屏、竖屏相框多视点3D")]
    public bool viewpointOffset;
    [Tooltip("反转RGB颜色，适用于10.1寸横屏、竖屏相框多视点3D")]
    public bool colorInversion;

    protected bool hasCheckedLicense;

    /// <summary>
    /// On Windows, the folder two levels above persistentDataPath is tried before StreamingAssets.
    /// Android uses a fixed external path. Other platforms have no local path and go straight to
    /// GetLicense.
    /// </summary>
    protected void CheckKey()
    {
        string license = "";
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                license = System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/user.ylks");
                if (!System.IO.File.Exists(license))
                {
                    license = System.IO.Path.Combine(Application.streamingAssetsPath, "user.ylks");
                }
                break;
            case RuntimePlatform.Android:
                license = "/storage/emulated/0/ylDeviceConfig/user.ylks";
                break;
        }
        if (System.IO.File.Exists(license))
        {
            LF3DRender.SetKeyFromFile(license);
            // Set here at once for file keys. GetLicense sets it only once its request has
            // finished.
            hasCheckedLicense = true;
        }
        else
        {
            StartCoroutine(GetLicense());
        }
    }


    /// <summary>
    /// Must run after InitLF3DGraphic, as StartPlayer does. The Android path is used without an
    /// existence check.
    /// </summary>
    protected void InitDeviceConfig()
    {
        string configFile = "";
        if (Application.platform == RuntimePlatform.Android)
        {
            configFile = "/storage/emulated/0/ylDeviceConfig/deviceConfig.bin";
        }
        else
        {
            configFile = System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, "../../"), "pelvarel/deviceConfig.bin");
            if (!System.IO.File.Exists(configFile))
            {
                configFile = System.IO.Path.Combine(Application.streamingAssetsPath, "deviceConfig.bin");
            }
        }
        LF3DRender.ConfigParam(configFile, viewpointOffset, colorInversion);
    }


    /// <summary>
    /// Reads the key from StreamingAssets through a web request.
    /// </summary>
    IEnumerator GetLicense()
    {
        string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, "user.ylks");
        //这句话是告诉系统中需要读取的目录，使用的是URL
        //这里使用URL是因为Unity引擎获得URL之后，会出现一个不同平台的文件地址的读取接口
        string url = new Uri(filePath).AbsoluteUri;

        using UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            byte[] bytes = www.downloadHandler.data;

            LF3DRender.SetKeyFromBuffer(bytes, bytes.Length);

            // Only Android caches the downloaded key. An existing file is never overwritten, so
            // the next CheckKey finds it as a local file.
            if (Application.platform == RuntimePlatform.Android)
            {
                string localPath = "/storage/emulated/0/ylDeviceConfig/user.ylks";
                if (!System.IO.File.Exists(localPath))
                {
                    System.IO.File.Create(localPath).Close();
                    System.IO.File.WriteAllBytes(localPath, bytes);
                }
            }
        }

        // Set whether or not the request failed, so it marks that the check has finished rather
        // than that it succeeded.
        hasCheckedLicense = true;
    }

    /// <summary>
    /// Sends the default eye position with tracking disabled.
    /// </summary>
    public void EnableMuitView()
    {
        LF3DRender.UpdateEyePosition(0.0f, 0.0f, 0.55f, false, 1.0f, 0.0f);
    }

    /// <summary>
    /// Builds an OpenGL-style off-center perspective matrix, which maps view depth -near to -1 and
    /// -far to +1. For left -1, right 1, bottom -1, top 1, near 1, far 3 it gives a = b = 1, c = d
    /// = 0, e = -2 and f = -3.
    /// </summary>
    public static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        float a = 2.0F * near / (right - left);
        float b = 2.0F * near / (top - bottom);
        float c = (right + left) / (right - left);
        float d = (top + bottom) / (top - bottom);
        float e = -(far + near) / (far - near);
        float f = -(2.0F * far * near) / (far - near);
        float g = -1.0F;
        Matrix4x4 matrix = new Matrix4x4();

        matrix[0, 0] = a; matrix[0, 1] = 0; matrix[0, 2] = c; matrix[0, 3] = 0;
        matrix[1, 0] = 0; matrix[1, 1] = b; matrix[1, 2] = d; matrix[1, 3] = 0;
        matrix[2, 0] = 0; matrix[2, 1] = 0; matrix[2, 2] = e; matrix[2, 3] = f;
        matrix[3, 0] = 0; matrix[3, 1] = 0; matrix[3, 2] = g; matrix[3, 3] = 0;

        return matrix;
    }

    /// <summary>
    /// Narrows one side of the near plane for a converged stereo pair. With near 0.3, 60° FOV and
    /// aspect 16/9, the width is 0.616. With convergence 3 and cameraDis 0.06, offsetPixel is
    /// 0.006. The left camera raises its left edge by that amount and the right camera lowers its
    /// right edge.
    /// </summary>
    public void CalculateProjectionMatrix(Camera stereoCamera, float convergencePlaneDis, float cameraDis, bool isLeftCamera)
    {
        //该摄像机的近裁剪面和远裁剪面
        float near = stereoCamera.nearClipPlane;
        float far = stereoCamera.farClipPlane;

        //获取近裁剪面（矩形）的宽
        float nearClipPlaneWidth = 2.0f * near * Mathf.Tan(stereoCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * stereoCamera.aspect;

        //眼睛所看到的（以摄像机近截面为参考）和所关注的点形成的像素点的差异
        double virtualPixelOffset = convergencePlaneDis
            * Mathf.Tan(stereoCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * stereoCamera.aspect;

        //并且闪烁摄像机聚焦在聚焦平面上。。
        double offsetPixel = (cameraDis / virtualPixelOffset) * (nearClipPlaneWidth / 2);
        //f利用该像素点的差异和摄像机的宽度和宽高比，即可得到两个摄像机近截面的左右上下值
        double left = isLeftCamera ? -nearClipPlaneWidth / 2 + offsetPixel : -nearClipPlaneWidth / 2;
        double right = isLeftCamera ? nearClipPlaneWidth / 2 : nearClipPlaneWidth / 2 - offsetPixel;

        // Height is taken from the narrowed width, so the frustum's top and bottom also shrink by
        // offsetPixel / aspect / 2.
        float halfHeight = (float)((nearClipPlaneWidth - offsetPixel) / stereoCamera.aspect / 2.0f);
        double top = halfHeight;
        double bottom = -halfHeight;

        //计算相机的投影矩阵。
        Matrix4x4 projectionMatrix = PerspectiveOffCenter((float)left, (float)right, (float)bottom, (float)top, near, far);
        stereoCamera.projectionMatrix = projectionMatrix;
    }


    /// <summary>
    /// Despite its name, this sets the projection matrix. It shifts the whole near-plane rectangle
    /// sideways rather than narrowing it. For example, cameraDis 0.06, near 0.3 and convergence 3
    /// give offsetPixel 0.003, which index 0 adds and index 1 subtracts.
    /// </summary>
    public void CalculateViewMatrix(Camera stereoCamera, int index, float convergencePlaneDis, float cameraDis, float offsetMotionX, float offestMotionY)
    {

        //该摄像机的近裁剪面和远裁剪面
        float near = stereoCamera.nearClipPlane;
        float far = stereoCamera.farClipPlane;

        //获取近裁剪面（矩形）的宽
        float nearClipPlaneWidth = 2.0f * near
            * Mathf.Tan(stereoCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * stereoCamera.aspect;

        //并且闪烁摄像机聚焦在聚焦平面上。。
        //通过简单的三角形相似得到。
        double offsetPixel = cameraDis * near / 2 / convergencePlaneDis;


        // Motion offsets are scaled from the convergence plane to the near plane by similar
        // triangles, then subtracted from every edge.
        var offsetPixelX = near * offsetMotionX / convergencePlaneDis;
        var offsetPixelY = near * offestMotionY / convergencePlaneDis;

        float left;
        float right;
        //f利用该像素点的差异和摄像机的宽度和宽高比，即可得到两个摄像机近截面的左右上下值
        switch (index)
        {
            case 0:
                left = (float)(-nearClipPlaneWidth / 2 + offsetPixel);
                right = (float)(nearClipPlaneWidth / 2 + offsetPixel);
                break;
            case 1:
                left = (float)(-nearClipPlaneWidth / 2 - offsetPixel);
                right = (float)(nearClipPlaneWidth / 2 - offsetPixel);
                break;
            // Any other index keeps the centered frustum but still takes the motion shift.
            default:
                left = -nearClipPlaneWidth / 2;
                right = nearClipPlaneWidth / 2;
                break;
        }
        float halfHeight = nearClipPlaneWidth / stereoCamera.aspect  / 2;
        float bottom = -halfHeight;
        float top = halfHeight;
        Matrix4x4 projectionMatrix = PerspectiveOffCenter(left - offsetPixelX, right - offsetPixelX, bottom - offsetPixelY, top - offsetPixelY, near, far);
        stereoCamera.projectionMatrix = projectionMatrix;
    }

    /// <summary>
    /// 根据用户眼位创建投影矩阵
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="index"></param>
    /// <param name="screenSize">屏幕尺寸</param>
    /// <param name="viewerPose">观察者位置</param>
    /// <param name="eyeDistance">闪烁距离</param>
    public void CalculateProjectMatrix2(Camera camera, int index, Vector2 screenSize, Vector3 viewerPose, float eyeDistance = 0)
    {
        // z is taken as an absolute value, so a viewer on either side gives the same frustum. z
        // must not be 0, since every term divides by it.
        Vector3 viewer_pose = new Vector3(viewerPose.x, viewerPose.y, Mathf.Abs(viewerPose.z));
        float near = camera.nearClipPlane;
        float far = camera.farClipPlane;
        float left = (float)(-screenSize.x / 2.0) * near / viewer_pose.z;
        float right = -left;
        float top = screenSize.y / 2.0f * near / viewer_pose.z;
        float bottom = -top;
        float offset = (float)(near * eyeDistance / 2.0) / viewer_pose.z;
        float offset_shift_x = near * viewer_pose.x / viewer_pose.z;
        float offset_shift_y = near * viewer_pose.y / viewer_pose.z;

        // Only indices 0 and 1 get the half eye-distance offset. Any other index keeps only the
        // viewer-position shift.
        switch (index)
        {
            case 0:
                left = left + offset - offset_shift_x;
                right = right + offset - offset_shift_x;
                break;
            case 1:
                left = left - offset - offset_shift_x;
                right = right - offset - offset_shift_x;
                break;
        }
        top = top - offset_shift_y;
        bottom = bottom - offset_shift_y;

        Matrix4x4 projection_matrix = PerspectiveOffCenter(left, right, bottom, top, near, far);
        camera.projectionMatrix = projection_matrix;
    }
}


}
