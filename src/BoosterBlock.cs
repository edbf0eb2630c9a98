/*
 * A pickup block whose life is fixed at 1. Its trigger marks it removed, plays a sound, updates
 * the booster gauge, starts a pooled BoosterItem at its position and removes it from the board.
 * Hits and collisions do nothing, and it also leaves the board when MoveDown brings Height to
 * zero.
 */
using UnityEngine;
using Alpha;

public class BoosterBlock : CBlock
{
    #region public methods
    public override void SetLayer()
    {

    }
    public override void SetInfo(Data.TileData tileData)
    {
        base.SetInfo(tileData);
        // 부스터 블럭은 체력이 고정으로 1
        life = 1;
    }

    public override void HitBlock(){}
    public override void OnCollistion(Collision2D collision){}

    public override void OnTrigger(Collider2D collider)
    {
        // Guard keeps one pickup from updating the gauge twice.
        if (isRemove)
            return;
        
        isRemove = true;
        life = 0;
        APSound.Play("powerget");
        GameManager.Instance.boosterHandler.UpdateGauge();
        var item = ObjectPoolManager.Instance.GetObject<BoosterItem>("BoosterItemGet");
        item.Init(myTransform.position);
        GameManager.Instance.RemoveBlock(this);
    }

    public override void MoveDown()
    {
        base.MoveDown();
        if (Height == 0)
        {
            isRemove = true;
            GameManager.Instance.RemoveBlock(this);
        }
    }
    #endregion
}
