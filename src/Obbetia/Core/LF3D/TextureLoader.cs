/*
 * Loads image files as textures, either from a path on disk or from Resources.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using System.IO;

namespace Obbetia.Core.LF3D
{
    public class TextureLoader : MonoBehaviour
    {
        public static Texture2D LoadImage(string path, int width, int height)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            fs.Seek(0, SeekOrigin.Begin);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, (int)fs.Length);
            //关闭文件流
            fs.Close();
            fs.Dispose();
            // Texture2D.LoadImage replaces the size with the image's own, so width and height only
            // set the initial texture.
            Texture2D tex = new Texture2D(width, height, GraphicsFormat.R8G8B8A8_SRGB, TextureCreationFlags.MipChain);
            tex.LoadImage(data);
            return tex;
        }

        public static Texture2D ResourceLoadImage(string path)
        {
            // Returns null when nothing is found at the path or the asset is not a Texture2D.
            return Resources.Load(path) as Texture2D;
        }
    }
}
