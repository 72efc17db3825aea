/*
 * Renders text as a QR code texture: Encode gets a bit matrix from ZXing's QRCodeWriter, copies it
 * into a pixel array flipped vertically, and uploads that array to a new RGBA32 texture without
 * mipmaps.
 */
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

namespace BralaDor
{
    public static class QRCodeUtility
    {
        /// <summary>
        /// A 256 x 256 texture of text's QR code, black on white with a one-module margin.
        /// </summary>
        public static Texture2D Encode(string text)
        {
            const int size = 256;
            // The UTF-8 hint makes non-ASCII text encode as UTF-8 bytes.
            var hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.CHARACTER_SET, "UTF-8" },
                { EncodeHintType.MARGIN, 1 }
            };
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, size, size, hints);
            // The sizes come from the returned matrix rather than the constant, so the pixel array
            // always matches what the writer produced.
            int width = matrix.Width;
            int height = matrix.Height;
            var pixels = new Color32[width * height];
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Texture rows go bottom up, the matrix's top down.
                    pixels[(height - 1 - y) * width + x] = matrix[x, y] ? black : white;
                }
            }
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            // Apply uploads the pixels to the GPU; without it, the set pixels would not show.
            texture.Apply();
            return texture;
        }
    }
}
