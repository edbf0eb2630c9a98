using System.Collections.Generic;

namespace Data.SaveData
{
    /// <summary>
    /// The player's saved progress: the level in play with its board, and the counts kept between
    /// levels. A new one is a new player at level 1.
    /// </summary>
    [System.Serializable]
    public class Record
    {
        public int currentLevel = 1;
        public int currentScore;
        public int totalScore;
        public int bestScore;

        // The board of the level in play; empty when the next start is a new game.
        public List<TileData> savedBlocks = new List<TileData>();
        public int makeLineCount;
        public int patternIndex;
        public int patternMakeLineCount;
        public List<int> patternUsedLevel = new List<int>();

        // Level 1's ball count, as ClearSaveData would store it (NewGame counts it itself).
        public int startBallCount = 5;
        public int ballCount = 5;
        public float ballPosX;
        public float ballPosY;

        public bool canRevival = true;
        public int hammerUseCount;
        public int gainCoinCount;
        public int boosterCount;
        public bool useVideoBooster;

        public int continueousClear;
        public int continueousFail;
    }
}
