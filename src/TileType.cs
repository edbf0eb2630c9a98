/// <summary>
/// Kind of a board tile. The values are the type numbers TileData carries and
/// GameManager.CreateBlock switches on.
/// </summary>
public enum TileType
{
    NONE = -1,      // EmptyBlock
    NORMAL,         // 0
    NORMALX2,       // 1, double life
    ROWHIT,         // 2
    COLUMNHIT,      // 3
    BALLADD,        // 4
    BOOSTER,        // 5
    COINADD,        // 6
    GO,             // 7, ghost block open
    GC              // 8, ghost block closed
}
