using UnityEngine;

namespace Alpha
{
    /// <summary>
    /// Data a DataContainer can hold: Load fills it from the files.
    /// </summary>
    public interface IContainerData
    {
        void Load();
    }

    /// <summary>
    /// Holds the one loaded instance of T, loaded on first use. It loads again when
    /// Application.dataPath or persistentDataPath has changed since, so a new save folder starts
    /// from its own save.
    /// </summary>
    public static class DataContainer<T> where T : class, IContainerData, new()
    {
        private static T data;
        private static string loadedPaths;

        public static T Data
        {
            get
            {
                string paths = Application.dataPath + "|" + Application.persistentDataPath;
                if (loadedPaths != paths)
                {
                    data = new T();
                    data.Load();
                    loadedPaths = paths;
                }
                return data;
            }
        }

        /// <summary>
        /// The data variant's folder name under Data/text, from the DATA_POSTFIX environment
        /// variable; null (no variant) when it is not set.
        /// </summary>
        public static string GetPostfix()
        {
            return System.Environment.GetEnvironmentVariable("DATA_POSTFIX");
        }
    }
}
