/*
 * Shows a fixed damaged-brick sprite on its renderer, whatever tile type SetImage receives.
 */
using Alpha;
using BNB;
using UnityEngine;

public class BoosterGuide : MonoBehaviour
{
    [SerializeField]
    SpriteRenderer spriteRenderer;

    public void SetImage(TileType tileType)
    {
        spriteRenderer.sprite = SpriteManager.Instance.GetSprite("obj_brick_1_demage");
    }
}
