/*
 * Reads QR and other barcodes from the centre of a DeviceCamera feed. Once the camera plays,
 * Update takes a snapshot about every second. GetTextureData crops CenterRect from the middle of
 * the frame and packs one byte per pixel, and Decodeing hands that to ZXing through ThreadUtility.
 * The decoding flag is shared: a successful read or StopWork sets it and stops further snapshots,
 * while Reset or a decode exception clears it so scanning resumes.
 */
using UnityEngine;
using ZXing;
using BralaDor;

public class TextureData 
{
    public Color32[] orginalc;
    public byte[] targetbyte;
    public int W;
    public int H;
    public int WxH;
}

public class QRCodeDecode : MonoBehaviour {

    public delegate void QRScanFinished(string str);

    public event QRScanFinished QRScanCallBack;

    public DeviceCamera deviceCamera;

    public Rect CenterRect;

    bool decoding;

    float time;

	void Start () {
    }
	
	void Update () {
        if (deviceCamera.isPlaying && !decoding && deviceCamera.cameraTexture.isPlaying)
        {
            time += Time.deltaTime;
            // Time accumulates only while scanning is active, and the one-second interval restarts
            // after each attempt.
            if (time >= 1f)
            {
                Decodeing(GetTextureData());
                time = 0f;
            }
        }
    }

    public TextureData GetTextureData()
    {
        int w = deviceCamera.cameraTexture.width;
        int h = deviceCamera.cameraTexture.height;

        int rectw = (int)CenterRect.width;
        int recth = (int)CenterRect.height;

        // Integer halves centre the crop, so a 1280-wide frame with a 400-wide rect starts at x
        // 440.
        Vector2 posi = new Vector2((w - rectw) / 2, (h - recth) / 2);

        Texture2D text = new Texture2D(rectw, recth, TextureFormat.ARGB32, false);
        text.SetPixels(deviceCamera.cameraTexture.GetPixels((int)posi.x, (int)posi.y, rectw, recth));
        text.Apply();
        TextureData td = new TextureData();
        td.orginalc = text.GetPixels32();
        td.W = text.width;
        td.H = text.height;
        Destroy(text);
        int wxh = td.W * td.H;

        td.targetbyte = new byte[wxh];
        int cnt = 0;
        // Rows are read from last to first because GetPixels32 returns them bottom-up, which gives
        // the decoder top-down order.
        for (int row = td.H - 1; row >= 0; row--)
        {
            for (int j = 0; j < td.W; j++)
            {
                // The byte cast keeps only the low eight bits, so each Gray8 value is the pixel's
                // blue channel.
                td.targetbyte[cnt++] =
                    (byte)((td.orginalc[row * td.W + j].r << 16) | (td.orginalc[row * td.W + j].g << 8) | td.orginalc[row * td.W + j].b);
            }
        }
        return td;
    }

    public void Decodeing(TextureData td)
    {
        string datatext = string.Empty;

        ThreadUtility.BeginAsync(() => {
            try
            {

                RGBLuminanceSource p = new RGBLuminanceSource(td.targetbyte, td.W, td.H, RGBLuminanceSource.BitmapFormat.Gray8);
                // The rotated image is tried first, and the unrotated image is decoded only if
                // that yields no result.
                BinaryBitmap binBitmap = new BinaryBitmap(new ZXing.Common.HybridBinarizer(p.rotateCounterClockwise()));
                Result er;
                MultiFormatReader m_barcodeReader = new MultiFormatReader();
                er = m_barcodeReader.decode(binBitmap);
                if (er != null)
                {
                    decoding = true;
                    datatext = er.Text;
                }
                else
                {
                    p = new RGBLuminanceSource(td.targetbyte, td.W, td.H, RGBLuminanceSource.BitmapFormat.Gray8);
                    binBitmap = new BinaryBitmap(new ZXing.Common.HybridBinarizer(p));
                    er = m_barcodeReader.decode(binBitmap);
                    if (er != null)
                    {
                        decoding = true;
                        datatext = er.Text;
                    }
                }
                if (decoding)
                {
                    ThreadUtility.Invoke(() => {
                        // A Reset between scheduling and running this action clears decoding and
                        // drops the result.
                        if (!string.IsNullOrEmpty(datatext) && decoding)
                        {
                            QRScanCallBack(datatext);
                        }
                    });
                }
            }
            catch (System.Exception)
            {
                decoding = false;
            }
        }, null);
    }

    public void Reset()
    {
        decoding = false;
    }

    public void StopWork()
    {
        decoding = true;
        if (deviceCamera != null)
        {
            deviceCamera.StopWork();
        }
    }
}
