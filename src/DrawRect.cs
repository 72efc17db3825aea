/*
 * Draws a translucent green rectangle with outlined edges while the left mouse button is held. The
 * rectangle runs from where the button went down to where the mouse is now. Update records the
 * corners and a draw flag from mouse input, and OnGUI reads them and renders with GL in pixel
 * coordinates.
 */
using UnityEngine;

public class DrawRect : MonoBehaviour
{
    Vector2 mMouseStart;//鼠标选择区域起始位置
    Vector2 mMouseEnd;//鼠标选择区域结束位置
    bool mBDrawMouseRect;//是否绘制区域

    private void Start()
    {
        mBDrawMouseRect = false;
        // Draw uses rectMat, which is filled only from mat here.
        if (mat != null)
        {
            rectMat = mat;
        }
        rectMat.hideFlags = HideFlags.HideAndDontSave;
        rectMat.shader.hideFlags = HideFlags.HideAndDontSave;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // The start corner is captured only on the press frame, so it stays fixed while the
            // end corner follows the mouse.
            Vector3 currentPos = Input.mousePosition;
            mMouseStart = new Vector2((float)currentPos.x, (float)(currentPos.y));//设置鼠标起始选择区域的位置
        }
        if (Input.GetMouseButton(0))
        {
            mBDrawMouseRect = true;
            Vector3 currentPos = Input.mousePosition;
            mMouseEnd = new Vector2((float)currentPos.x, (float)(currentPos.y));//设置鼠标选择区域的结束位置
        }
        if (Input.GetMouseButtonUp(0))
        {
            mBDrawMouseRect = false;
        }
    }
    private Material rectMat;
    public Material mat;
    void OnGUI()
    {
        if (mBDrawMouseRect)
        {
            Draw(mMouseStart, mMouseEnd);
        }
    }
    void Draw(Vector2 start, Vector2 end)
    {
        rectMat.SetPass(0);
        GL.PushMatrix();

        Color col = Color.green;
        col.a = 0.1f;

        // LoadPixelMatrix maps vertices to screen pixels with the origin at the bottom left, the
        // same space as Input.mousePosition, so mouse coordinates go in unchanged.
        GL.LoadPixelMatrix();
        GL.Begin(GL.QUADS);
        GL.Color(col);
        GL.Vertex3(start.x, start.y, 0);
        GL.Vertex3(end.x, start.y, 0);
        GL.Vertex3(end.x, end.y, 0);
        GL.Vertex3(start.x, end.y, 0);
        GL.End();
        // Four separate line pairs trace the rectangle's edges in opaque green over the 0.1-alpha
        // fill.
        GL.Begin(GL.LINES);
        GL.Color(Color.green);
        GL.Vertex3(start.x, start.y, 0);
        GL.Vertex3(end.x, start.y, 0);
        GL.End();
        GL.Begin(GL.LINES);
        GL.Color(Color.green);
        GL.Vertex3(start.x, end.y, 0);
        GL.Vertex3(end.x, end.y, 0);
        GL.End();
        GL.Begin(GL.LINES);
        GL.Color(Color.green);
        GL.Vertex3(start.x, start.y, 0);
        GL.Vertex3(start.x, end.y, 0);
        GL.End();
        GL.Begin(GL.LINES);
        GL.Color(Color.green);
        GL.Vertex3(end.x, start.y, 0);
        GL.Vertex3(end.x, end.y, 0);
        GL.End();
        // This logs both corners as an error on every OnGUI pass that draws.
        Debug.LogError("start:" + start.x + "," + start.y + "_end:" + end.x + "," + end.y);
        GL.PopMatrix();
    }
}
