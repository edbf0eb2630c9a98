using System.Collections.Generic;

namespace Data
{
    /// <summary>
    /// One level pattern as EditPage saves it: a cell per block, 7 a row, row by row from the
    /// first row made. 1 marks a block, 0 a cell for an empty or item tile.
    /// </summary>
    [System.Serializable]
    public class LevelData
    {
        public List<int> blockInfo = new List<int>();
    }
}
