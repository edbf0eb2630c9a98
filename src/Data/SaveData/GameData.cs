using System.IO;
using UnityEngine;

namespace Data.SaveData
{
    /// <summary>
    /// The save: record is kept as JSON in record.json under Application.persistentDataPath.
    /// </summary>
    public class GameData
    {
        public Record record = new Record();

        static string FilePath { get { return Application.persistentDataPath + "/record.json"; } }

        /// <summary>
        /// Reads the saved record, or starts a new one when there is none.
        /// </summary>
        public void Load()
        {
            if (File.Exists(FilePath))
                record = JsonUtility.FromJson<Record>(File.ReadAllText(FilePath));
            else
                record = new Record();
        }

        public void SaveContext()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonUtility.ToJson(record));
        }
    }
}
