/*
 * Turns touch input into rotation and pinch scaling of this object, and runs a callback on a
 * triple tap. With one finger, the object rotates when type is _3D, either in four snapped
 * directions or freely depending on isFreeRoate. With two fingers, it scales. A pinch sets
 * changeScale, which blocks one-finger handling until CanRotate clears it one second after a
 * second finger lifts.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// UI 手势缩放
/// </summary>
public class Gesture : MonoBehaviour
{
    // 第一个点，后面会用到
    Touch oldTouch1;
    // 第二个点，后面会用到
    Touch oldTouch2;

    float time;
    int count;
    public float speed = 0.1f;
    public Space space;

    private Touch newTouch;//定义一个新的手势
    private Touch oldTouch;//定义一个老的手势

    Vector3 _position = Vector3.zero;
    public GestureType type; //当前手势类型
    Drag drag;

    Rotate rota;//自由旋转状态
    public bool isFreeRoate;
    public UnityAction action;
    /// <summary>
    /// This is true from the first two-finger frame until CanRotate runs. While it is true, a lone
    /// remaining finger neither rotates the object nor triggers the action.
    /// </summary>
    private bool changeScale;
    private bool _mouseDown;
    private Vector3 newPos;
    private Vector3 oldPos;
    void Start()
    {
        if (transform.gameObject.name == "Stair")
        {
            transform.eulerAngles = new Vector3(315, 22.4f, 109.8f);
        }
        if (transform.gameObject.name == "PlatformStair")
        {
            transform.Rotate(new Vector3(-45, -225, 0), space);
        }
    }
    void Update()
    {
        drag = gameObject.GetComponent<Drag>();
        if (Input.touchCount > 0)
        {
            try
            {
                // With only one touch, GetTouch(1) throws and the catch ignores it. Each frame in
                // which the second touch reports Ended schedules another CanRotate.
                if (Input.GetTouch(1).phase == TouchPhase.Ended)
                {
                    Invoke("CanRotate", 1f);
                }
            }
            catch
            {

            }
            if (Input.touchCount == 1 && !changeScale)
            {
                if (Input.GetTouch(0).tapCount == 3)
                {
                    // The action fires on the Began phase of the third tap. The return skips
                    // rotation for every frame while tapCount stays 3.
                    if (action != null && Input.GetTouch(0).phase == TouchPhase.Began)
                    {
                        action();
                    }
                    return;
                }
                if (type == GestureType._3D)
                {
                    ChangeRotate(isFreeRoate);
                }
            }
            if (Input.touchCount == 2)
            {
                changeScale = true;
                _position = gameObject.transform.position;
                ChangeScale();
            }
        }
    }
    void CanRotate()
    {
        changeScale = false;
    }
    /// <summary>
    /// 以水平为轴心上下翻转
    /// </summary>
    void ChangeRotate()
    {
        newTouch = Input.GetTouch(0);
        if (newTouch.phase == TouchPhase.Began)
        {
            oldTouch = newTouch;
            return;
        }
        // The larger axis of movement since the last frame picks one of four directions. For
        // example, a move of (30, -5) pixels is mostly horizontal and positive, so it chooses
        // Down, a spin about world up at -50 degrees per second.
        float newX = Mathf.Abs(newTouch.position.x - oldTouch.position.x);
        float newY = Mathf.Abs(newTouch.position.y - oldTouch.position.y);
        if (newX > newY)
        {
            if ((newTouch.position.x - oldTouch.position.x) > 0)
            {
                rota = Rotate.Down;
            }
            else
            {
                rota = Rotate.Up;
            }
        }
        else
        {
            if ((newTouch.position.y - oldTouch.position.y) > 0)
            {
                rota = Rotate.Right;
            }
            else
            {
                rota = Rotate.Left;
            }
        }
        switch (rota)
        {
            case Rotate.Down:
                transform.Rotate(Vector3.up * -1 * Time.deltaTime * 50, Space.World);
                break;
            case Rotate.Up:
                transform.Rotate(Vector3.up * Time.deltaTime * 50, Space.World);
                break;
            case Rotate.Left:
                transform.Rotate(Vector3.right * -1 * Time.deltaTime * 50, Space.World);
                break;
            case Rotate.Right:
                transform.Rotate(Vector3.right * Time.deltaTime * 50, Space.World);
                break;
        }
        oldTouch = newTouch;
    }
    /// <summary>
    /// 自由翻转，以滑动方向为轴心翻转
    /// </summary>
    void ChangeRotate(bool state)
    {
        if (!state)
        {
            ChangeRotate();
            return;
        }
        newTouch = Input.GetTouch(0);
        if (newTouch.phase == TouchPhase.Began)
        {
            oldTouch = newTouch;
            return;
        }
        // Rotation follows the swipe directly. A finger moving 20 pixels right gives newCenter
        // (-20, 0), which turns the object 2 degrees about -y in the chosen space.
        Vector2 newCenter = (oldTouch.position - newTouch.position);
        float newX = Mathf.Abs(newCenter.x);
        float newY = Mathf.Abs(newCenter.y);
        transform.Rotate(new Vector3(-newCenter.y, newCenter.x, 0) / 10, space);
        oldTouch = newTouch;//传值给老手势
    }
    /// <summary>
    /// 通过两个点之间的缩放比例判定缩放两个点与点连成的线段的长短影响缩放比例
    /// </summary>
    void ChangeScale()
    {
        // 第一个点
        Touch t1 = Input.GetTouch(0);
        // 第二个点
        Touch t2 = Input.GetTouch(1);
        // 如果第二根手指刚按下，那么暂时不进行计算，返回
        if (t2.phase == TouchPhase.Began)
        {
            // 记录此时两根手指的位置，供下次进入计算
            oldTouch2 = t2;
            oldTouch1 = t1;
            return;
        }
        // 计算老的两点距离和新的两点间距离，变大要放大模型，变小要缩放模型
        float oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position);
        float newDistance = Vector2.Distance(t1.position, t2.position);
        // 两个距离之差，为正表示放大手势， 为负表示缩小手势
        float offset = newDistance - oldDistance;
        // 放大因子， 一个像素按 0.002倍来算
        float scaleFactor = offset / 5 / 100;
        Vector3 localScale = transform.localScale;
        Vector3 scale = new Vector3(localScale.x + scaleFactor, localScale.y + scaleFactor, localScale.z + scaleFactor);
        if (type == GestureType._3D)
        {
            // A 3D object takes the new scale only if every axis stays within 0.05 to 5. Otherwise
            // this frame's change is dropped, though the touches below still advance.
            if (scale.x >= 0.05f && scale.y >= 0.05f && scale.z >= 0.05f && scale.x <= 5 && scale.y <= 5 && scale.z <= 5)
            {
                transform.localScale = scale;//缩放物体
            }
        }
        else
        {
            // For UI objects, a scale that would make both x and y negative is applied only while
            // the current displayed size (scale times sizeDelta) is at least 52 on both axes.
            // Every other scale is applied as is.
            if (scale.x < 0 && scale.y < 0)
            {
				if(transform.localScale.x*this.GetComponent<RectTransform>().sizeDelta.x>=52)
                {
					if(transform.localScale.y*this.GetComponent<RectTransform>().sizeDelta.y>=52)
                    {
						transform.localScale = scale;
                    }
                }
            }
            else{
                    transform.localScale = scale;
            }
        }
        // Storing this frame's touches makes each step relative to the previous frame, not to the
        // start of the pinch.
        oldTouch1 = t1;
        oldTouch2 = t2;

    }
    public void ScreenShot(string path)
    {
        StartCoroutine(TextureUtility.getScreenTexture(path));
    }
}
/// <summary>
/// 滑动方向
/// </summary>
public enum Rotate
{
    Down,
    Up,
    Left,
    Right
}
