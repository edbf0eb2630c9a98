using Alpha;
using Data.SaveData;

namespace Data
{
    /// <summary>
    /// Everything DataContainer holds: the player's save (gameData) and the level patterns (pack).
    /// </summary>
    public class Root : IContainerData
    {
        public GameData gameData = new GameData();
        public Pack pack = new Pack();

        public void Load()
        {
            pack.Load(DataContainer<Root>.GetPostfix());
            gameData.Load();
        }
    }
}
