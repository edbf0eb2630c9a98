using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// The level patterns, levels[0] from levels/1.txt and so on.
    /// </summary>
    public class Pack
    {
        public List<LevelData> levels = new List<LevelData>();

        /// <summary>
        /// Reads Data/text[/postfix]/levels/1.txt, 2.txt, ... in order until a file is missing.
        /// </summary>
        public void Load(string postfix)
        {
            string folder = Application.dataPath + "/Data/text/levels/";
            if (!string.IsNullOrEmpty(postfix))
                folder = Application.dataPath + "/Data/text/" + postfix + "/levels/";

            levels.Clear();
            for (int level = 1; File.Exists(folder + level + ".txt"); level++)
            {
                levels.Add(JsonUtility.FromJson<LevelData>(File.ReadAllText(folder + level + ".txt")));
            }
        }
    }
}
