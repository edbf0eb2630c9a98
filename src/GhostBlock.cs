/*
 * Block that alternates each turn between two states. When open (GO) it is drawn solid, collides
 * and takes hits; when closed (GC) it is faded, has no collider or life text, and ignores hits.
 * SetInfo and Show apply the state matching the tile type, and each MoveDown below height 7 flips
 * it. Its sprite cycles through 70 brick images by life.
 */
using BNB;
using UnityEngine;

public class GhostBlock : CBlock
{
    [SerializeField]
    private bool isOpen = false;
    [SerializeField]
    private SpriteRenderer ghost;

    public override void SetSprite()
    {
        // Life maps cyclically onto brick_1 to brick_70: life 70 stays 70 because a zero remainder
        // becomes 70, 71 gives 1, and 140 gives 70.
        int modLifeVal = life % 70;
        if (modLifeVal == 0)
            modLifeVal = 70;
        string spriteName = string.Format("brick_{0}", modLifeVal);
        spriteRenderer.sprite = SpriteManager.Instance.GetSprite(spriteName);
    }

    public override void SetInfo(Data.TileData tileData)
    {
        base.SetInfo(tileData);

        if (TT == TileType.GO)
            ChangeInfoPerTurn(1);
        else if (TT == TileType.GC)
            ChangeInfoPerTurn(0);

        // Blocks above row 7 start fully hidden and without a collider.
        if (Height > 7)
        {
            spriteRenderer.enabled = false;
            ghost.gameObject.SetActive(false);
            collider2D.enabled = false;
            textLife.enabled = false;
        }
    }

    public override void Show()
    {
        spriteRenderer.enabled = true;
        Color alpha = textLife.color;
        alpha.a = 1.0f;
        textLife.color = alpha;

        ghost.gameObject.SetActive(true);

        if (TT == TileType.GO)
            ChangeInfoPerTurn(1);
        else if (TT == TileType.GC)
            ChangeInfoPerTurn(0);
    }

    public override void ChangeInfoPerTurn(int info)
    {
        if (info == 1) // true
        {
            isOpen = true;
            tileType = TileType.GO;
            spriteRenderer.color = new Color32(255, 255, 255, 255);
            collider2D.enabled = true;
            textLife.enabled = true;
            ghost.sprite = SpriteManager.Instance.GetSprite("brick_ghost_on");
        }
        else
        {
            isOpen = false;
            tileType = TileType.GC;
            Color temp = new Color32(255, 255, 255, 80);
            // The closed state fades the sprite to 80/255, about 0.31 alpha.
            temp.a = 80.0f / 255.0f;
            spriteRenderer.color = temp;
            collider2D.enabled = false;
            textLife.enabled = false;
            ghost.sprite = SpriteManager.Instance.GetSprite("brick_ghost_off");
        }
    }

    public override void MoveDown()
    {
        base.MoveDown();

        // While the block is still at height 7 or above after moving, its state is left as is, so
        // toggling starts only within rows 0 to 6.
        if (Height >= 7)
            return;

        if (isOpen)
            ChangeInfoPerTurn(0);
        else
            ChangeInfoPerTurn(1);
    }

    public override void OnCollistion(Collision2D collision)
    {
        if (isOpen)
            base.OnCollistion(collision);
    }

    public override void HitBlock()
    {
        if (isOpen)
            base.HitBlock();
    }
}
