/*
 * Picks a brick sprite name from the block's life, cycling through 70 names.
 */
using UnityEngine;
using BNB;

public class BoxBlock : CBlock
{
    #region public methods
    public override void SetSprite()
    {
        int index = life%70;
        // Life 70 or 140 gives remainder 0, which is mapped to 70, so positive lives use brick_1
        // to brick_70.
        if (index == 0)
        {
            index = 70;
        }
        var ss = string.Format("brick_{0}", index);
        spriteRenderer.sprite = SpriteManager.Instance.GetSprite(ss);
    }
    #endregion
}
