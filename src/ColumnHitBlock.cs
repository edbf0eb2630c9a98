/*
 * Item block that ignores direct hits. When something enters its trigger, it sends a collision to
 * every other live block in its column and shows a vertical line effect. After that, its next
 * MoveDown removes it instead of moving it, while an untouched item moves down and removes itself
 * at height 0.
 */
using UnityEngine;
using Alpha;

public class ColumnHitBlock : CBlock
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
        // Column slots are i * 7 + x for rows 0 to 7, so column 3 visits 3, 10, and so on up to
        // 52.
        for (int i = 0; i < 8; ++i)
        {
            int startSlot = i * 7 + x;
            block = GameManager.Instance.blockSlots[startSlot].Block;
            if (block == null)
                continue;
            if (block == this) //아이템과 자기자신은 체크하지 않음
                continue;
            if (block.IsRemove)
                continue;
            // Going through OnCollistion rather than HitBlock means an active booster also
            // triggers each block's row-and-column strike.
            block.OnCollistion(null);
        }

        GameObject effect = ObjectPoolManager.Instance.GetObject("ItemLine");

        effect.transform.position = myTransform.position;
        effect.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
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
