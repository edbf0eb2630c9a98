// Stand-in for the consent SDK (GDPR, TERMS): asks only in the region the CONSENT_REGION setting names, agrees at once, remembers it in PlayerPrefs.
using System;
using UnityEngine;

static class ConsentRegion
{
    public static bool Is(string region)
    {
        return string.Equals(Environment.GetEnvironmentVariable("CONSENT_REGION"), region, StringComparison.OrdinalIgnoreCase);
    }

    public static void Agree(string key, string what)
    {
        Debug.Log(string.Format("Consent: {0} shown, player agreed", what));
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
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
        ConsentRegion.Agree(Key, "GDPR consent");
        if (callback != null)
            callback();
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
        ConsentRegion.Agree(Key, "terms of service");
    }
}
