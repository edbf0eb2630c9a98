using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Local notifications; the player's on/off choice is kept in PlayerPrefs (on by default).
    /// </summary>
    public static class APLNManager
    {
        const string Key = "APLNManager.IsEnabled";

        public static bool IsEnabled
        {
            get { return PlayerPrefs.GetInt(Key, 1) == 1; }
            set
            {
                PlayerPrefs.SetInt(Key, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }
}
