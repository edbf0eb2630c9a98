/*
 * Level-end popup for both a win and a loss. OnWillEnter unpacks an object[] of {bool success, int
 * score}, logs analytics and clears the saved game. It then fades in either the success set or the
 * fail set with staggered delays. A win also plays a level-up sound and turns on the particle
 * object after 0.9 s. Play and escape close the popup with "play", Home with "home", and the video
 * button grants the round's earned coins a second time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alpha;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ResultPopup : APPopupHandler
{
    [SerializeField]
    TextMeshProUGUI coinText;
    [SerializeField]
    GameObject btnVideo;
    [SerializeField]
    GameObject textNewbest;
    [SerializeField]
    TextMeshProUGUI textScore;
    [SerializeField]
    TextMeshProUGUI textBestScore;
    [SerializeField]
    TextMeshProUGUI textCoin;
    [SerializeField]
    GameObject[] success;
    [SerializeField]
    GameObject[] fails;
    [SerializeField]
    TextMeshProUGUI levelUpText;
    [SerializeField]
    GameObject btnHome;
    [SerializeField]
    GameObject coinUI;
    [SerializeField]
    GameObject particle;

    /// <summary>
    /// True only while the rewarded video is pending. It is cleared on entry and in the ad
    /// callback, and it blocks escape, Play, Home and Video.
    /// </summary>
    bool isAnimation;
    int currentScore;

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    public override void OnWillEnter(object param)
    {
        isAnimation = false;
        var objs = param as object[];

        // objs[0] and objs[1] are unboxed directly, so the param must be an object[] holding a
        // bool and then an int.
        var success = (bool)objs[0];
        currentScore = (int)objs[1];

        //make_line_count
        DWATTHelper.logEvent("make_line_count", new object[] { DataContainer<Data.Root>.Data.gameData.record.currentLevel, DataContainer<Data.Root>.Data.gameData.record.makeLineCount });

        if (success == false)
        {
            //gain_coin
            DWATTHelper.logEvent("gain_coin", new object[] { Singleton<GameManager>.Instance.gainCoinCount });
            //fail_info
            DWATTHelper.logEvent("fail_info", new object[] { DataContainer<Data.Root>.Data.gameData.record.currentLevel, DataContainer<Data.Root>.Data.gameData.record.continueousClear, DataContainer<Data.Root>.Data.gameData.record.continueousFail });
            //[ANALY] fail_pattern
            DWATTHelper.logEvent("fail_pattern", new object[] { DataContainer<Data.Root>.Data.gameData.record.patternIndex,
                            DataContainer<Data.Root>.Data.gameData.record.patternMakeLineCount - 7 });

            // Shortfall from the goal as a percent, logged negated: goal 200 and score 150 give
            // 25, logged as -25.
            float percent = ((float)Singleton<GameManager>.Instance.scoreHandler.GoalScore - Singleton<GameManager>.Instance.scoreHandler.CurrentScore) / (float)Singleton<GameManager>.Instance.scoreHandler.GoalScore * 100;
            DWATTHelper.logEvent("LevelQuality", new object[] { DataContainer<Data.Root>.Data.gameData.record.currentLevel, 0, -percent });
        }
        else
        {
            // Surplus over the goal as a percent, logged plus 1: score 260 and goal 200 give 30,
            // logged as 31.
            float percent = (Singleton<GameManager>.Instance.scoreHandler.CurrentScore - (float)Singleton<GameManager>.Instance.scoreHandler.GoalScore) / (float)(Singleton<GameManager>.Instance.scoreHandler.GoalScore) * 100;
            DWATTHelper.logEvent("LevelQuality", new object[] { DataContainer<Data.Root>.Data.gameData.record.currentLevel, 1, percent + 1 });
        }

        // Compared against the stored best before ClearSaveData(success) runs.
        textNewbest.SetActive(currentScore > DataContainer<Data.Root>.Data.gameData.record.bestScore);
        Singleton<GameManager>.Instance.ClearSaveData(success);

        particle.SetActive(false);

        // Both sets start hidden. The chosen set is then activated and set to alpha 0 with a
        // zero-length fade, so FadeIn brings it up from transparent.
        for (int i = 0; i < fails.Length; i++)
        {
            this.success[i].SetActive(false);
            this.fails[i].SetActive(false);
        }

        if (success)
        {
            for (int i = 0; i < this.success.Length; i++)
            {
                this.success[i].SetActive(true);

                FadeOut(this.success[i], 0, 0);
            }
        }
        else
        {
            for (int i = 0; i < fails.Length; i++)
            {
                fails[i].SetActive(true);

                FadeOut(fails[i], 0, 0);
            }
        }

        // Home and the coin panel are shown only after a loss.
        btnHome.SetActive(!success);
        coinUI.SetActive(!success);

        if (success)
        {
            APSound.Play("levelup");
            levelUpText.text = string.Format("{0}", DataContainer<Data.Root>.Data.gameData.record.currentLevel);

            StartCoroutine(CoAnimation());

            for (int i = 0; i < this.success.Length; i++)
            {
                // Element i starts fading at 0.5 + 0.4i seconds over 0.5 s, so three elements
                // begin at 0.5, 0.9 and 1.3 s.
                FadeIn(this.success[i], 0.5f + i * 0.4f, 0.5f);
            }
        }
        else
        {
            textScore.text = string.Format("{0}", currentScore);

            for (int i = 0; i < fails.Length; i++)
            {
                FadeIn(fails[i], 0.5f + i * 0.4f, 0.5f);
            }
        }
        textBestScore.text = string.Format("BEST {0}", DataContainer<Data.Root>.Data.gameData.record.bestScore);

        textCoin.text = string.Format("{0}", Singleton<GameManager>.Instance.gainCoinCount);

        // Shown only when the ad manager reports that a video can be shown now.
        btnVideo.SetActive(PriveLio.Context.AdManager.IsPossibleToShowVideo());

        coinText.text = string.Format("{0}", PriveLio.Wallet.GetItemCount("coin"));
    }

    public override void OnWillLeave()
    {
        // When allowed, an interstitial is shown first, with a recover point set before it.
        if (PriveLio.Context.AdManager.IsPossibleToShowInterstitial("clear"))
        {
            PriveLio.Platform.SetRecoverPoint("interstitial");
            PriveLio.Context.AdManager.ShowInterstitial("clear");
        }

        // Every element under the success and fail objects fades out over 0.5 s with no delay.
        for (int i = 0; i < fails.Length; i++)
        {
            FadeOut(success[i], 0, 0.5f);
            FadeOut(fails[i], 0, 0.5f);
        }
    }

    void OnEscape()
    {
        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        if (isAnimation)
            return;

        // Escape behaves like the Play button, with the same isAnimation guard.
        Hide("play");
    }
    public void OnClickPlay()
    {
        if (isAnimation)
            return;

        APSound.Play("btn");
        Hide("play");
    }
    public void OnClickHome()
    {
        if (isAnimation)
            return;

        APSound.Play("btn");
        Hide("home");
    }
    public void OnClickVideo()
    {
        if (isAnimation)
            return;
        isAnimation = true;

        APSound.Play("btn");
        PriveLio.Platform.SetRecoverPoint("video");
        // isAnimation is cleared whatever the result. The button is hidden only after a rewarded
        // result, which limits the reward to once per opening.
        PriveLio.Context.AdManager.ShowVideo("rewardad", (result) =>
        {
            isAnimation = false;

            if (result)
            {
                GetVideoReward();
                btnVideo.SetActive(false);
            }
        }, 0);
    }

    void GetVideoReward()
    {
        APSound.Play("reward");
        // The label shows twice the earned coins, because the wallet is granted the earned amount
        // once more.
        textCoin.text = string.Format("COIN {0}", Singleton<GameManager>.Instance.gainCoinCount * 2);

        // Granted and saved at once, then the balance label is read again from the wallet.
        PriveLio.Wallet.Gain("coin", Singleton<GameManager>.Instance.gainCoinCount, "resultvideo");
        PriveLio.Wallet.Save();
        coinText.text = string.Format("{0}", PriveLio.Wallet.GetItemCount("coin"));
    }

    /// <summary>
    /// Uses DOTween to tween the alpha of every active Image and TextMeshProUGUI under go to 0,
    /// keeping their RGB. Delay 0 with duration 0 makes the change effectively immediate.
    /// </summary>
    void FadeOut(GameObject go, float delay = 0.5f, float duration = 0.5f)
    {
        var images = go.GetComponentsInChildren<Image>();
        for (int i = 0; i < images.Length; i++)
        {
            var clr = images[i].color;
            clr.a = 0;
            images[i].DOColor(clr, duration).SetDelay(delay);
        }

        var textes = go.GetComponentsInChildren<TextMeshProUGUI>();
        for (int i = 0; i < textes.Length; i++)
        {
            var clr = textes[i].color;
            clr.a = 0;
            textes[i].DOColor(clr, duration).SetDelay(delay);
        }
    }
    /// <summary>
    /// Same as FadeOut, but tweens alpha to 1.
    /// </summary>
    void FadeIn(GameObject go, float delay = 0.5f, float duration = 0.5f)
    {
        var images = go.GetComponentsInChildren<Image>();
        for (int i = 0; i < images.Length; i++)
        {
            var clr = images[i].color;
            clr.a = 1;
            images[i].DOColor(clr, duration).SetDelay(delay);
        }

        var textes = go.GetComponentsInChildren<TextMeshProUGUI>();
        for (int i = 0; i < textes.Length; i++)
        {
            var clr = textes[i].color;
            clr.a = 1;
            textes[i].DOColor(clr, duration).SetDelay(delay);
        }
    }

    IEnumerator CoAnimation()
    {
        yield return new WaitForSeconds(0.9f);

        particle.SetActive(true);
    }
}
