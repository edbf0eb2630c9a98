// Stand-in for the consent SDK (GDPR, TERMS): asks only in the region the CONSENT_REGION setting names, shows a ConsentDialog
// and waits for the player's OnClickAgree, remembers the answer in PlayerPrefs.
using System;
using UnityEngine;

static class ConsentRegion
{
    public static bool Is(string region)
    {
        return string.Equals(Environment.GetEnvironmentVariable("CONSENT_REGION"), region, StringComparison.OrdinalIgnoreCase);
    }

    public static void Ask(string key, string what, Action callback)
    {
        Debug.Log(string.Format("Consent: {0} asked", what));
        ConsentDialog dialog = new GameObject("ConsentDialog").AddComponent<ConsentDialog>();
        dialog.key = key;
        dialog.what = what;
        dialog.callback = callback;
    }
}

/// <summary>The question on screen; the player answers with OnClickAgree.</summary>
public class ConsentDialog : MonoBehaviour
{
    internal string key;
    internal string what;
    internal Action callback;

    public void OnClickAgree()
    {
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
        Debug.Log(string.Format("Consent: {0}, player agreed", what));
        if (callback != null)
            callback();
        Destroy(gameObject);
    }
}

public static class GDPR
{
    const string Key = "Consent.GDPR.Agreed";

    /// <summary>CONSENT_REGION=EU.</summary>
    public static bool IsEU
    {
        get { return ConsentRegion.Is("EU"); }
    }

    public static bool IsGDPRAgreed
    {
        get { return PlayerPrefs.GetInt(Key, 0) == 1; }
    }

    public static void Show(Action callback)
    {
        ConsentRegion.Ask(Key, "GDPR consent", callback);
    }
}

public static class TERMS
{
    const string Key = "Consent.TERMS.Agreed";

    /// <summary>CONSENT_REGION=KR.</summary>
    public static bool IsKR()
    {
        return ConsentRegion.Is("KR");
    }

    public static bool IsTermsAgree()
    {
        return PlayerPrefs.GetInt(Key, 0) == 1;
    }

    public static void ShowTerms()
    {
        ConsentRegion.Ask(Key, "terms of service", null);
    }
}
