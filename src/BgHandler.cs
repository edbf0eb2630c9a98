/*
 * Sizes four thin edge colliders at Start from the camera's visible world extent.
 */
using UnityEngine;

public class BgHandler : MonoBehaviour
{
    [SerializeField]
    private Camera camera;
    [SerializeField]
    private BoxCollider2D[] collider2Ds;
    #region mono methods
    private void Start()
    {
        SetColliders();
    }
    #endregion

    #region private methods
    private void SetColliders()
    {
        // World point of the screen's top-left corner. Doubling its absolute x and y gives the
        // full width and height when the view is centered on the origin.
        var pos = camera.ScreenToWorldPoint(new Vector3(0, camera.pixelHeight, camera.nearClipPlane));
        float offset = 0.1f;
        // Elements 0 and 1 get 0.15-thick horizontal strips and 2 and 3 get vertical ones. Only
        // sizes are set, not positions.
        var rectX = collider2Ds[0];
        var sizeX = new Vector2(Mathf.Abs(pos.x) * 2, 0.15f);
        collider2Ds[1].size = sizeX;
        rectX.size = sizeX;
        var rectY = collider2Ds[2];
        var sizeY = new Vector2(0.15f, Mathf.Abs(pos.y) * 2);
        collider2Ds[3].size = sizeY;
        rectY.size = sizeY;
    }
    #endregion
}
