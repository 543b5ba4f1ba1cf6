/*
 * Gives a SpriteRenderer's material the object's on-screen size in viewport units, as _WaterHeight
 * and _WaterWidth. If no camera is assigned, the main camera is used. The size is measured from
 * the object's position to its position plus lossyScale.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Water_R : MonoBehaviour
{
    private SpriteRenderer SpriteRef;
    private float TempWaterWidth;
    private float TempWaterHeight;
    [SerializeField] private Camera MainCamera;
    
    private void Start () {
        SpriteRef = GetComponent<SpriteRenderer> ();
        if (!MainCamera) {
            MainCamera = Camera.main;
        }
        if (MainCamera) {
            UpdateWaterHeight ();
        }
    }

    private void Update () {
        if (!MainCamera) {
            MainCamera = Camera.main;
        }
        if (MainCamera) {
            UpdateWaterHeight();
        }
    }

    private void UpdateWaterHeight () {
        if (!SpriteRef) {
            return;
        }

        // E.g. with an orthographic camera showing y from 0 to 10, an object at y 2 with scale 3
        // gives t 0.5, b 0.2 and h 0.3.
        float t = MainCamera.WorldToViewportPoint (new Vector2 (0, transform.position.y + transform.lossyScale.y)).y;
        float b = MainCamera.WorldToViewportPoint (new Vector2 (0, transform.position.y)).y; 
        float h = t - b;

        // Writes only on change; reading material gives this renderer its own material instance.
        if (h != this.TempWaterHeight) {
            this.TempWaterHeight = h;
            this.SpriteRef.material.SetFloat ("_WaterHeight", this.TempWaterHeight);
        }

        float r = MainCamera.WorldToViewportPoint (new Vector2 (transform.position.x + transform.lossyScale.x, 0)).x;
        float l = MainCamera.WorldToViewportPoint (new Vector2 (transform.position.x, 0)).x;
        float w = r - l;

        if (w != this.TempWaterWidth) {
            this.TempWaterWidth = w;
            this.SpriteRef.material.SetFloat ("_WaterWidth", this.TempWaterWidth);
        }
    }
}
