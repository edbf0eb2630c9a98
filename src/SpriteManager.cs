using UnityEngine;
using Alpha;

namespace BNB
{
    /// <summary>
    /// Hands out the game's sprites by name.
    /// </summary>
    public class SpriteManager : Singleton<SpriteManager>
    {
        public Sprite GetSprite(string name)
        {
            return Resources.Load<Sprite>(name);
        }
    }
}
