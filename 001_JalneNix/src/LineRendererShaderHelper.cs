/*
 * Every frame, in edit mode as well as play mode, passes the LineRenderer's total polyline length
 * to its shader as _LineLength through a property block. It also applies the inspector sorting
 * order to the renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class LineRendererShaderHelper : MonoBehaviour
{
    public int orderInLayer;
    
    private LineRenderer lr;
    private MaterialPropertyBlock block;

    void Update()
    {
        if(lr == null) this.lr = GetComponent<LineRenderer>();

        // Seeded once from the renderer's existing block, so its other overrides are kept when the
        // block is reapplied.
        if (block == null)
        {
            this.block = new MaterialPropertyBlock();
            lr.GetPropertyBlock(block);
        }

        block.SetFloat("_LineLength", GetLineRendererLength(lr));
        lr.SetPropertyBlock(block);
        
        ((Renderer)lr).sortingOrder = orderInLayer;
    }

    private static float GetLineRendererLength(LineRenderer lineRenderer)
    {
        Vector3[] nodes = new Vector3[lineRenderer.positionCount];
        lineRenderer.GetPositions(nodes);

        float length = 0f;
        for (int i = 0; i < nodes.Length - 1; i++)
        {
            length += Vector3.Distance(nodes[i + 1], nodes[i]);
        }

        return length;
    }
}
