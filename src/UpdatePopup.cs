using System;
using UnityEngine;
using Alpha;
using PriveLio;

/// <summary>
/// Tells the player a newer version of the app is out and leads to the store.
/// </summary>
public class UpdatePopup : APPopupHandler
{
    /// <summary>
    /// True when the platform's newest version is newer than this app's, e.g. 1.2.0 over 1.1.9;
    /// a version that does not parse shows nothing.
    /// </summary>
    public static bool CheckUpdatePopup()
    {
        Version latest;
        Version current;
        if (!Version.TryParse(Context.BMPlatform.latestVersion, out latest))
            return false;
        if (!Version.TryParse(NativeInterface.GetBundleVersion(), out current))
            return false;
        return latest > current;
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    public override void OnWillEnter(object param)
    {
        APSound.Play("popup");
    }

    public override void OnWillLeave()
    {
        APSound.Play("popup");
    }

    /// <summary>
    /// Opens the app's store page; the popup stays until closed.
    /// </summary>
    public void OnClickUpdate()
    {
        APSound.Play("btn");
        Application.OpenURL("market://details?id=" + NativeInterface.GetBundleIdentifier());
    }

    public void OnClickClose()
    {
        APSound.Play("btn");
        Hide();
    }

    void OnEscape()
    {
        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        Hide();
    }
}
