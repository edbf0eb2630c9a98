namespace Data
{
    /// <summary>
    /// One block: its TileType number, life and board position (x column, y row). The saved board
    /// is a list of these.
    /// </summary>
    [System.Serializable]
    public class TileData
    {
        public int type;
        public int life;
        public int x;
        public int y;

        // JsonUtility makes the saved ones through this.
        public TileData()
        {
        }

        public TileData(int type, int life)
        {
            this.type = type;
            this.life = life;
        }

        public TileData(int type, int life, int x, int y)
        {
            this.type = type;
            this.life = life;
            this.x = x;
            this.y = y;
        }
    }
}
