// Stand-in for the maker's platform SDK (PriveLio): the wallet, counting items by id and kept in PlayerPrefs.
using System.Collections.Generic;
using UnityEngine;

namespace PriveLio
{
    public class WalletItem
    {
        public string id;
        public int count;
    }

    /// <summary>
    /// Counts in memory; Save writes them to PlayerPrefs. They are read back on the first use of a run
    /// (after start, after Engine.Reset, or once persistentDataPath points at another save folder).
    /// </summary>
    public static class Wallet
    {
        const string Key = "PriveLio.Wallet";
        static readonly Dictionary<string, int> counts = new Dictionary<string, int>();
        static string loadedPath;
        static PlatformAgent loadedRun;

        static Dictionary<string, int> Counts
        {
            // The platform's hidden object marks the run: a new one (after start or Engine.Reset) reloads.
            get
            {
                if (loadedRun != PlatformAgent.Instance || loadedPath != Application.persistentDataPath)
                {
                    loadedRun = PlatformAgent.Instance;
                    loadedPath = Application.persistentDataPath;
                    counts.Clear();
                    foreach (var pair in PlayerPrefs.GetString(Key, string.Empty).Split(';'))
                    {
                        int eq = pair.LastIndexOf('=');
                        int n;
                        if (eq > 0 && int.TryParse(pair.Substring(eq + 1), out n))
                            counts[pair.Substring(0, eq)] = n;
                    }
                }
                return counts;
            }
        }

        public static int GetItemCount(string id)
        {
            int n;
            return Counts.TryGetValue(id, out n) ? n : 0;
        }

        /// <summary>The item with its count, or null when the wallet never held it.</summary>
        public static WalletItem Get(string id)
        {
            int n;
            return Counts.TryGetValue(id, out n) ? new WalletItem { id = id, count = n } : null;
        }

        public static void Gain(string id, int count, string reason)
        {
            Counts[id] = GetItemCount(id) + count;
            Debug.Log(string.Format("Wallet: +{0} {1} ({2}), now {3}", count, id, reason, counts[id]));
        }

        /// <summary>Adds every reward of a bought shop item.</summary>
        public static void Gain(ShopItem item, string reason)
        {
            foreach (var reward in item.rewards)
                Gain(reward.itemId, reward.count, reason);
        }

        /// <summary>Takes count away; false (and nothing taken) when there are fewer.</summary>
        public static bool Use(string id, int count, string reason)
        {
            int have = GetItemCount(id);
            if (have < count)
                return false;
            counts[id] = have - count;
            Debug.Log(string.Format("Wallet: -{0} {1} ({2}), now {3}", count, id, reason, counts[id]));
            return true;
        }

        public static void Save()
        {
            var parts = new List<string>();
            foreach (var pair in Counts)
                parts.Add(pair.Key + "=" + pair.Value);
            PlayerPrefs.SetString(Key, string.Join(";", parts));
            PlayerPrefs.Save();
        }
    }
}
