/*
 * Lets the user drag this object with the left mouse button at its current camera depth, pausing a
 * Gesture component during the drag. OnMouseDown runs as a coroutine that moves the object every
 * fixed step while the button is held. OnMouseUp waits for frame end, then re-enables the Gesture
 * and clears draging.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class Drag : MonoBehaviour
{

    private Vector3 _vec3TargetScreenSpace;//物体屏幕空间 
    private Vector3 _vec3TargetWorldSpace;//物体世界空间 
    private Transform _trans;
    private Vector3 _vec3MouseScreenSpace;//鼠标屏幕空间 
    private Vector3 _vec3Offset;
    public bool draging;
    public ModelType type;
    private Gesture ges;
    private void Awake()
    {
        _trans = transform;
        Debug.Log(_trans.gameObject.name);
    }
    void Update()
    {
    }

    IEnumerator OnMouseDown()
    {
        draging = true;
        // An object named "Model" takes the Gesture from its parent; any other object takes it
        // from itself.
        if (gameObject.name == "Model")
        {
            ges = _trans.parent.GetComponent<Gesture>();
        }
        else
        {
            ges = _trans.GetComponent<Gesture>();
        }
        if (ges != null && ges.enabled)
        {
            ges.enabled = false;
        }
        _vec3TargetScreenSpace = Camera.main.WorldToScreenPoint(_trans.position);

        _vec3MouseScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _vec3TargetScreenSpace.z);

        // The offset keeps the grab point under the cursor. If the mouse maps to world point P and
        // the object sits at P + (1,0,0), it stays one unit right of the cursor while it moves.
        _vec3Offset = _trans.position - Camera.main.ScreenToWorldPoint(_vec3MouseScreenSpace);

        while (Input.GetMouseButton(0))
        {
            _vec3MouseScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _vec3TargetScreenSpace.z);
            _vec3TargetWorldSpace = Camera.main.ScreenToWorldPoint(_vec3MouseScreenSpace) + _vec3Offset;
            _trans.position = _vec3TargetWorldSpace;
            yield return new WaitForFixedUpdate();
        }
    }
    IEnumerator OnMouseUp()
    {
        yield return new WaitForEndOfFrame();
        if (ges != null)
        {
            ges.enabled = true;
        }
        draging = false;
    }
}
