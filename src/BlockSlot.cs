/*
 * One grid cell's reference to a block. HasBlock counts the cell as filled only when the block
 * exists, its TT is not NONE and it is not marked removed.
 */
using UnityEngine;

public class BlockSlot
{
    public CBlock Block { get; set; }
    public BlockSlot()
    {
        Block = null;
    }
    ~BlockSlot()
    {
        Block = null;
    }

    public bool HasBlock()
    {
        if (Block == null)
            return false;
        if (Block.TT == TileType.NONE)
            return false;
        if (Block.IsRemove)
            return false;
        return true;
    }
}
