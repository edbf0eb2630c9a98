/*
 * Serializable level settings. LevelData holds one float per block kind, with defaults of 1, 88,
 * 4, 0, 4, 3 and 0 (totaling 100), each behind a read-write property. LevelManager keeps an array
 * of them along with constant asset name, folder and extension strings.
 */
using UnityEngine;

namespace LevelInfo
{
    [System.Serializable]
    public partial class LevelData
    {
        /// <summary>
        /// These defaults only fill new entries; values saved in a serialized asset replace them on
        /// load.
        /// </summary>
        [SerializeField] private float emptyBlock = 1;
        [SerializeField] private float boxBlock = 88;
        [SerializeField] private float lifex2Block = 4;
        [SerializeField] private float boosterBlock = 0;
        [SerializeField] private float ghostBlock = 4;
        [SerializeField] private float razerBlock = 3;
        [SerializeField] private float coinBlock = 0;

        public float EmptyBlock { get { return emptyBlock; } set { emptyBlock = value; } }
        public float BoxBlock { get { return boxBlock; } set { boxBlock = value; } }
        public float Lifex2Block { get { return lifex2Block; } set { lifex2Block = value; } }
        public float BoosterBlock { get { return boosterBlock; } set { boosterBlock = value; } }
        public float GhostBlock { get { return ghostBlock; } set { ghostBlock = value; } }
        public float RazerBlock { get { return razerBlock; } set { razerBlock = value; } }
        public float CoinBlock { get { return coinBlock; } set { coinBlock = value; } }
    }

    /// <summary>
    /// Holds one LevelData per level band, in level order.
    /// </summary>
    public partial class LevelManager
    {
        private const string assetName = "LevelInfo";
        private const string path = "Resources";
        private const string assetExtension = ".asset";

        [SerializeField]
        private LevelData[] datas;
        /// <summary>
        /// Returns the stored array itself, so changing its elements changes the held data.
        /// </summary>
        public LevelData[] Datas { get { return datas; } }

    }
}
