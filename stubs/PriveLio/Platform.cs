// Stand-in for the maker's platform SDK (PriveLio): app identity from settings, recover point, ads, billing, asserts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveLio
{
    /// <summary>Settings the README names, read from environment variables with plain defaults.</summary>
    internal static class Settings
    {
        public static string Get(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }

    public static class Context
    {
        public static readonly AdManager AdManager = new AdManager();
        public static readonly Shop UncleBill = new Shop();
        public static readonly BMPlatform BMPlatform = new BMPlatform();
    }

    public class BMPlatform
    {
        /// <summary>APP_ID, default "brickgame".</summary>
        public string appID
        {
            get { return Settings.Get("APP_ID", "brickgame"); }
        }

        /// <summary>The newest version the platform knows (APP_LATEST_VERSION, default the bundle version).</summary>
        public string latestVersion
        {
            get { return Settings.Get("APP_LATEST_VERSION", NativeInterface.GetBundleVersion()); }
        }

        /// <summary>Why the app is about to leave (ad, browser); cleared when it comes back.</summary>
        public string recoverPoint
        {
            get { return PlatformAgent.IsAlive ? PlatformAgent.Instance.recoverPoint : null; }
            set { PlatformAgent.Instance.recoverPoint = value; }
        }
    }

    public static class Platform
    {
        public static void SetRecoverPoint(string name)
        {
            Context.BMPlatform.recoverPoint = name;
        }
    }

    /// <summary>
    /// Hidden object kept across scenes that holds the SDK's state for one run: it clears the recover
    /// point when the app comes back from the background (OnApplicationPause(false)); Engine.Reset
    /// destroys it, so the next run starts afresh.
    /// </summary>
    internal sealed class PlatformAgent : MonoBehaviour
    {
        static PlatformAgent instance;
        internal string recoverPoint;
        internal readonly List<string> purchases = new List<string>();

        public static bool IsAlive
        {
            get { return instance != null; }
        }

        public static PlatformAgent Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("PriveLio");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<PlatformAgent>();
                }
                return instance;
            }
        }

        void OnApplicationPause(bool paused)
        {
            if (!paused)
                recoverPoint = null;
        }
    }

    public static class Profile
    {
        /// <summary>APP_ADID, default all zeros.</summary>
        public static string ADID
        {
            get { return Settings.Get("APP_ADID", "00000000-0000-0000-0000-000000000000"); }
        }
    }

    public static class NativeInterface
    {
        /// <summary>APP_VERSION, default "1.0.0".</summary>
        public static string GetBundleVersion()
        {
            return Settings.Get("APP_VERSION", "1.0.0");
        }

        /// <summary>APP_BUNDLE_ID, default "com.example.brickgame".</summary>
        public static string GetBundleIdentifier()
        {
            return Settings.Get("APP_BUNDLE_ID", "com.example.brickgame");
        }
    }

    /// <summary>Ads: a rewarded video is always ready and watched to the end; interstitials are logged.</summary>
    public class AdManager
    {
        public bool IsPossibleToShowVideo()
        {
            return true;
        }

        public void ShowVideo(string placement, Action<bool> callback, int n)
        {
            Debug.Log(string.Format("Ad: rewarded video {0} watched", placement));
            // The stand-in's ad never leaves the app, so it is already back when the ad closes.
            Context.BMPlatform.recoverPoint = null;
            if (callback != null)
                callback(true);
        }

        public bool IsPossibleToShowInterstitial(string placement)
        {
            return true;
        }

        public void ShowInterstitial(string placement)
        {
            Debug.Log(string.Format("Ad: interstitial {0} shown", placement));
            Context.BMPlatform.recoverPoint = null;
        }
    }

    public class Reward
    {
        public string itemId;
        public int count;
    }

    public class ShopItem
    {
        public string priceID;
        public bool consumable;
        public Reward[] rewards;
    }

    /// <summary>The shop's catalog (Context.UncleBill): what each price id gives.</summary>
    public class Shop
    {
        public readonly List<ShopItem> items = new List<ShopItem>
        {
            new ShopItem { priceID = "coin_pack", consumable = true, rewards = new[] { new Reward { itemId = "coin", count = 1000 } } },
            new ShopItem { priceID = "no_ads", consumable = false, rewards = new[] { new Reward { itemId = "no_ads", count = 1 } } },
        };

        public ShopItem GetShopItemByPriceID(string priceID)
        {
            return items.Find(i => i.priceID == priceID);
        }
    }
}

namespace PriveLio.Store
{
    /// <summary>Billing: nothing was bought, unless a test records a purchase (kept for this run only).</summary>
    public static class UncleBill
    {
        public static void RecordPurchase(string priceID)
        {
            PlatformAgent.Instance.purchases.Add(priceID);
        }

        public static void RestoreAllPurchases(Action<string[]> callback)
        {
            var bought = PlatformAgent.Instance.purchases.ToArray();
            Debug.Log(string.Format("Billing: restore found {0} purchase(s)", bought.Length));
            callback(bought);
        }
    }
}

namespace PriveLio.Diagnostics
{
    public static class Debugger
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
                Debug.LogError(message);
        }
    }
}
