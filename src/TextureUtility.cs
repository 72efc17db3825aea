using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Screen shots and picture files. In the global namespace, as the scripts calling it there expect.
/// </summary>
public static class TextureUtility
{
    /// <summary>
    /// Longest side, in pixels, CompressPicture leaves a picture with.
    /// </summary>
    private const int MaxSize = 512;

    /// <summary>
    /// Coroutine: at the end of the frame, saves the whole screen to path, as JPG for a .jpg
    /// or .jpeg path and PNG otherwise.
    /// </summary>
    public static IEnumerator getScreenTexture(string path)
    {
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
        BralaDor.RabbitUtility.SaveFile(path, Encode(texture, path));
    }

    /// <summary>
    /// Scales the picture file at path down, keeping its aspect, so its longest side is at
    /// most 512 pixels, and writes it back in the same format.
    /// </summary>
    public static void CompressPicture(string path)
    {
        var source = new Texture2D(2, 2);
        source.LoadImage(File.ReadAllBytes(path));
        int longest = Mathf.Max(source.width, source.height);
        if (longest <= MaxSize)
        {
            return;
        }
        float scale = (float)MaxSize / longest;
        int width = Mathf.Max(1, Mathf.RoundToInt(source.width * scale));
        int height = Mathf.Max(1, Mathf.RoundToInt(source.height * scale));
        var target = new Texture2D(width, height, TextureFormat.RGBA32, false);
        var pixels = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                pixels[y * width + x] = source.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
            }
        }
        target.SetPixels(pixels);
        target.Apply();
        File.WriteAllBytes(path, Encode(target, path));
    }

    private static byte[] Encode(Texture2D texture, string path)
    {
        string extension = Path.GetExtension(path).ToLower();
        return extension == ".jpg" || extension == ".jpeg" ? texture.EncodeToJPG() : texture.EncodeToPNG();
    }
}
