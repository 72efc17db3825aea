/*
 * Shows the device webcam on a RawImage: Play requests webcam permission and starts a
 * WebCamTexture, and Update runs OnRead once frames arrive and resizes the image every frame to
 * the camera's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class DeviceCamera : MonoBehaviour
{
    private RectTransform tran;
    [HideInInspector]
    public WebCamTexture cameraTexture;
    private bool isPlay;
    private ScreenOrientation orientation;
    public UnityAction OnRead;

    public RawImage BackgroundTexture;

    public bool isPlaying
    {
        get { return isPlay; }
    }

    public void Play()
    {
        StartCoroutine(CamCon());
    }

    private void Start()
    {
        tran = BackgroundTexture.GetComponent<RectTransform>();
        // The image stays black until the first frame arrives, when the OnRead handler assigns the
        // camera texture and turns it white.
        BackgroundTexture.color = Color.black;
        OnRead = OnRead + new UnityAction(() => {
            BackgroundTexture.texture = cameraTexture;
            BackgroundTexture.color = Color.white;
        });
    }

    void Update()
    {
        if (isPlay && OnRead != null && cameraTexture.isPlaying)
        {
            OnRead();
            // OnRead is cleared after one call, so its handlers run only once per component.
            OnRead = null;
        }
        if (cameraTexture != null)
        {
            ResizeByWebCam();
        }
    }

    IEnumerator CamCon()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            cameraTexture = new WebCamTexture(Screen.height, Screen.width);
            cameraTexture.Play();
            ResizeByWebCam();
            isPlay = true;
        }
    }

    void ResizeByWebCam()
    {
        var AspectRaInY = cameraTexture.width / (float)cameraTexture.height;
        // Height is fixed at 1280 and width follows the aspect ratio, so a 640x480 feed gives
        // 1706.67 by 1280.
        var sizeInX = 1280f * AspectRaInY;
        var sizeInY = 1280f;
        tran.sizeDelta = new Vector2(sizeInX, sizeInY);
    }

    public void StopWork()
    {
        cameraTexture.Stop();
        isPlay = false;
    }
}
