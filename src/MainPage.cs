/*
 * Main menu page. On entering it shows the coin count and the sound and notification settings and
 * tweens the buttons into view; on leaving it tweens them away. Buttons play a click sound and
 * open pages, popups or an external help page. Play, the level page and the back key are ignored
 * while a page transition runs or a popup is open. isClick blocks repeat play taps until
 * OnDidEnter clears it.
 */
using System;
using UnityEngine;
using BNB;
using TMPro;
using DG.Tweening;
using PriveLio;
using Alpha;

public class MainPage : APPageHandler
{
    [SerializeField] private TextMeshProUGUI coinText;
    [SerializeField] private UGUIToggle soundToggle;
    [SerializeField] private UGUIToggle notificationToggle;
    [SerializeField] private GameObject[] buttons = default;

    private bool isClick = false;

    #region mono methods
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }
    private void ShowPopups()
    {
        // The update popup appears on each entry only when CheckUpdatePopup reports one is due.
        if (UpdatePopup.CheckUpdatePopup())
        {
            APPopupManager.Show("UpdatePopup", this);
        }
    }
    #endregion

    #region override methods
    public override void OnWillEnter(object param)
    {
        coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));

        soundToggle.IsOn = APSound.EnableBGM;
        notificationToggle.IsOn = APLNManager.IsEnabled;

        for (int i = 0; i < buttons.Length; i++)
        {
            FadeIn(buttons[i]);
        }
    }
    public override void OnDidEnter(object param)
    {
        // Re-arms the play button for this visit.
        isClick = false;
        ShowPopups();
    }

    public override void OnWillLeave()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            FadeOut(buttons[i]);
        }
    }
    #endregion
    #region public methods
    public void OnClickPlay()
    {
        if (isClick)
        {
            return;
        }

        if (APPageManager.IsPlayingTransition)
            return;
        if (APPopupManager.CurrentPopup != null)
            return;
        // Set after the transition and popup checks, so only an accepted tap blocks later taps
        // until the page is entered again.
        isClick = true;
        // 씬 이동
        APSound.Play("btn");
        APPageManager.Change("PlayPage");
    }

    public void OnClickSetting()
    {
        APSound.Play("btn");
        APPopupManager.Show("LevelSettingPopup", this, p =>
        {
            if (p != null)
            {
                string value = p as string;
                // Only a non-null result equal to "help" opens the how-to-play popup; any other
                // result just closes.
                if (p.Equals("help"))
                {
                    APPopupManager.Show("HowToPlayPopup", this);
                }
            }
        });
    }

    public void OnClickContact()
    {
        APSound.Play("btn");
        SendFeedback();
    }

    public void OnClickStore()
    {
        APSound.Play("btn");
        APPopupManager.Show("StorePopup", this, p =>
        {
            // The coin text is reread from the wallet when the store closes, since the balance may
            // have changed.
            coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));
        });
    }
    public void OnClickLevelPage()
    {
        // 씬 이동
        if (APPageManager.IsPlayingTransition)
            return;
        if (APPopupManager.CurrentPopup != null)
            return;

        APSound.Play("btn");
        APPageManager.Change("EditPage");
    }

    private void OnEscape()
    {
        // UI 이동 가능 상태 인지 체크
        if (APPageManager.IsPlayingTransition)
            return;
        if (APPopupManager.CurrentPopup != null)
            return;
        // The back key asks for confirmation through the quit popup rather than leaving directly.
        APPopupManager.Show("QuitPopup", this, "main");
    }
    public void OnClickSound(bool isOn)
    {
        // One toggle drives both music and effects, and the setting is saved before the click
        // sound, so the sound follows the new state.
        APSound.EnableBGM = APSound.EnableSFX = isOn;
        APSound.Save();
        APSound.Play("btn");
    }
    public void OnClickNotification(bool isOn)
    {
        APLNManager.IsEnabled = isOn;
        APSound.Play("btn");
    }

    /// <summary>
    /// FadeIn and FadeOut move the anchored y over 0.5 s, to -10 to show and to -1000 to push
    /// offscreen; objects without a RectTransform are left alone.
    /// </summary>
    private void FadeIn(GameObject go)
    {
        float interval = 0.5f;
        Transform trans = go.transform;
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOAnchorPosY(-10, interval);
        }
    }

    private void FadeOut(GameObject go)
    {
        float interval = 0.5f;
        Transform trans = go.transform;
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOAnchorPosY(-1000, interval);
        }
    }
    #endregion

    private void SendFeedback()
    {
        // Builds the help page query from the ad id, the app id without spaces, the bundle
        // version, the platform name and the publisher id, records a recover point named support,
        // then opens the page in the system browser.
        string adid = Profile.ADID;
        string appVersion = NativeInterface.GetBundleVersion();
        string os = Application.platform.ToString();
        string appid = Context.BMPlatform.appID.Replace(" ", string.Empty);
        string pubId = GetPubId();
        Debug.Log(pubId);

        string url = string.Format("http://help.example/faq/?adid={0}&appid={1}&app_version={2}&os={3}&pubid={4}",
         adid, appid, appVersion, os, pubId);
        
        PriveLio.Platform.SetRecoverPoint("support");

        Application.OpenURL(url);
    }

    private string GetPubId()
    {

        string bundleId = NativeInterface.GetBundleIdentifier();
        Debug.Log("bundleId");
        char[] sep = {'.'};
        // Splits the bundle id on dots: for com.a.b it takes a, and for kr.a.b it takes b; any
        // other first part gives an empty string.
        string[] arrBundleId = bundleId.Split(sep);

        string pubId = string.Empty;
        if (arrBundleId[0] == "kr")
            pubId = arrBundleId[2];
        else if (arrBundleId[0] == "com")
            pubId = arrBundleId[1];

        return pubId;
    }
}
