// Stand-in for the native photo-album plugin: writes the PNG into an album folder under Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

namespace Telvelix.Camera
{
    public static class ImageSaver
    {
        public static string SavePngToAlbum(byte[] pngData, string albumName)
        {
            string folder = Path.Combine(Application.persistentDataPath, "Album", albumName);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
            File.WriteAllBytes(path, pngData);
            return path;
        }
    }
}
