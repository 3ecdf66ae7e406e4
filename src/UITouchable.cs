/*
 * Invisible UI graphic that draws no geometry and, while the component is enabled, catches every
 * raycast it is asked about, wherever the pointer is.
 */
using UnityEngine;
using UnityEngine.UI;

// uses no texture
public class UITouchable : Graphic
{
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return enabled;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
