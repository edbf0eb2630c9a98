/*
 * Item block that ignores direct hits. When something enters its trigger, it sends a collision to
 * every other live block in its own row and shows a horizontal line effect. Once triggered, its
 * next MoveDown removes it instead of moving it; otherwise it moves down and removes itself on
 * reaching height 0.
 */
using Alpha;
using UnityEngine;

public class RowHitBlock : CBlock
{
    bool isHit = false;

    public override void SetLayer()
    {
    }

    public override void SetInfo(Data.TileData tileData)
    {
        base.SetInfo(tileData);
        isHit = false;
    }

    public override void HitBlock()
    {
    }

    public override void OnCollistion(Collision2D collision)
    {
    }

    public override void OnTrigger(Collider2D collider)
    {
        isHit = true;

        CBlock block = null;
        int startSlot;
        // Row slots are height * 7 + i for i from 0 to 6, so height 2 covers slots 14 to 20.
        for (int i = 0; i < 7; ++i)
        {
            startSlot = height * 7 + i;
            block = GameManager.Instance.blockSlots[startSlot].Block;
            if (block == null)
                continue;
            if (this == block) //아이템과 자기자신은 체크하지 않음
                continue;
            if (block.IsRemove)
                continue;

            // Going through OnCollistion lets an active booster extend each struck block's hit to
            // its own row and column.
            block.OnCollistion(null);
        }

        GameObject effect = ObjectPoolManager.Instance.GetObject("ItemLine");

        effect.transform.position = myTransform.position;
        effect.transform.localEulerAngles = UnityEngine.Vector3.zero;
    }

    public override void MoveDown()
    {
        if (isHit)
        {
            isRemove = true;
            life = 0; // 검에 맞지않게 하기위함
            GameManager.Instance.RemoveBlock(this);
        }
        else
        {
            base.MoveDown();

            if (Height == 0)
            {
                isRemove = true;
                GameManager.Instance.RemoveBlock(this);
            }
        }
    }
}
