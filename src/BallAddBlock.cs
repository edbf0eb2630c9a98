/*
 * A pickup block. When a trigger touches it, it marks itself removed, plays a sound, asks
 * GameManager for one ball item at its position, removes itself from the board and places a pooled
 * effect there. Hits and collisions do nothing. It also removes itself when MoveDown leaves Height
 * at zero.
 */
using UnityEngine;
using Alpha;

public class BallAddBlock : CBlock
{
    #region public methods
    public override void SetLayer()
    {

    }
    public override void SetInfo(Data.TileData tileData)
    {
        base.SetInfo(tileData);
    }

    public override void OnTrigger(Collider2D collider)
    {
        // The isRemove guard stops a second trigger from spawning another ball.
        if (isRemove)
            return;

        isRemove = true;
        life = 0;
        APSound.Play("addball");

        for (int index = 0, count = 1; index < count; ++index)
        {
            GameManager.Instance.CreateBallItem(myTransform.position);
        }
        GameManager.Instance.RemoveBlock(this);
        var go = ObjectPoolManager.Instance.GetObject("BallAddGet");
        go.transform.position = myTransform.position;
    }

    public override void HitBlock(){}
    public override void OnCollistion(Collision2D collision){}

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
