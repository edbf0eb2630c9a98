/*
 * Sets up three block-weight tables, which GameManager reads as Datas[0], Datas[1] and Datas[2] by
 * level tier, and stores for each an integer total of its seven weights.
 */
using UnityEngine;
using Alpha;

namespace LevelInfo {
    /// <summary>
    /// 가중치의 합은 100이 돼야함
    /// </summary>
    public partial class LevelData {
        public float STotal = 0;

        public float STotalProb { get { return EmptyBlock + BoxBlock + Lifex2Block + BoosterBlock + GhostBlock + RazerBlock + CoinBlock; } }
    }

    public partial class LevelManager : MonoBehaviour {
        public void Init() {
            datas = new LevelData[3];
            
            // level 1 (보통 1레벨에선 보통 만들어질 확률이 낮음 다른걸 채워준다. 1레벨은 같은 스테이지 이므로)
            Datas[0] = new LevelData();

            // level 2
            Datas[1] = new LevelData();

            // level 3
            Datas[2] = new LevelData();

            // Each weight is cut to an integer before adding, so weights 10.5 and 89.5 give STotal
            // 99 while STotalProb gives 100.
            int temp = 0;
            for(int i = 0; i < Datas.Length; i++) {
                temp = 0;
                temp += (int)Datas[i].EmptyBlock;
                temp += (int)Datas[i].BoxBlock;
                temp += (int)Datas[i].Lifex2Block;
                temp += (int)Datas[i].BoosterBlock;
                temp += (int)Datas[i].GhostBlock;
                temp += (int)Datas[i].RazerBlock;
                temp += (int)Datas[i].CoinBlock;
                Datas[i].STotal = temp;
            }
        }
    }
}
