/*
 * Continue offer after a failed round. Entry starts a five-second countdown bar and shows the
 * video button if a video can be shown, otherwise the play button, along with level progress and
 * the coin balance. The popup closes with "yes" after a rewarded ad or after spending 150 coins.
 * It closes with "no" from No Thanks, escape, or the end of the countdown. isClicked makes the
 * first close choice final, and isAnimation freezes the countdown and all buttons while an ad is
 * pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alpha;
using UnityEngine.UI;
using TMPro;

public class RevivalPopup : APPopupHandler
{
    bool isClicked;
    bool isAnimation;
    Coroutine coroutine;

    [SerializeField]
    Image progress;

    [SerializeField]
    GameObject btnVideoPlay;
    [SerializeField]
    GameObject btnPlay;
    [SerializeField]
    TextMeshProUGUI currentLevel;
    [SerializeField]
    TextMeshProUGUI nextLevel;
    [SerializeField]
    Image levelProgress;
    [SerializeField]
    TextMeshProUGUI complateRate;
    [SerializeField]
    TextMeshProUGUI coinText;
    [SerializeField]
    GameObject score;

    public override void OnWillEnter(object param)
    {
        APSound.Play("revival");

        score.SetActive(true);
        isClicked = false;
        isAnimation = false;
        progress.fillAmount = 1;
        coroutine = StartCoroutine(CoCountDown());


        bool isVideo = PriveLio.Context.AdManager.IsPossibleToShowVideo();
        btnVideoPlay.SetActive(isVideo);
        btnPlay.SetActive(!isVideo);
            
        currentLevel.text = string.Format("{0}", DataContainer<Data.Root>.Data.gameData.record.currentLevel);
        nextLevel.text = string.Format("{0}", DataContainer<Data.Root>.Data.gameData.record.currentLevel + 1);

        // The score ratio is mapped into the 0.135–0.865 part of the bar: score 50 of goal 100
        // gives 0.5 × 0.73 + 0.135 = 0.5.
        float rate = (float)Singleton<GameManager>.Instance.scoreHandler.CurrentScore / (float)Singleton<GameManager>.Instance.scoreHandler.GoalScore;
        rate *= 0.73f;
        rate += 0.135f;
        levelProgress.fillAmount = rate;
        // Integer arithmetic truncates, so 73 of 200 shows 36%.
        complateRate.text = string.Format("{0}% COMPLETED", Singleton<GameManager>.Instance.scoreHandler.CurrentScore * 100 / Singleton<GameManager>.Instance.scoreHandler.GoalScore);

        coinText.text = string.Format("{0}", PriveLio.Wallet.GetItemCount("coin"));


    }

    public override void OnDidLeave()
    {
        // Stops the countdown if it is still running, so it cannot call Hide("no") after the popup
        // has left.
        APSound.Stop("revival");
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    IEnumerator CoCountDown()
    {
        float count = 5;
        bool isDone = false;
        while (!isDone)
        {
            // The countdown waits while an ad is pending, so it cannot refuse during the ad.
            if (!isAnimation)
                count -= Time.deltaTime;

            // At count 2.5 the bar is half full.
            progress.fillAmount = count / 5;

            if (count <= 0)
            {
                isDone = true;
            }

            yield return new WaitForEndOfFrame();
        }

        // Cleared before Hide so that OnDidLeave finds no coroutine left to stop.
        coroutine = null;

        Hide("no");
    }

    public override void OnWillLeave()
    {
        APSound.Play("popup");
    }

    private void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    void OnEscape()
    {
        if (isAnimation)
            return;

        if (isClicked)
            return;

        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        isClicked = true;
        Hide("no");
    }

    public void OnClickNoThanks()
    {
        if (isAnimation)
            return;

        if (isClicked)
            return;
        APSound.Play("btn");

        isClicked = true;
        Hide("no");
    }
    public void OnClickReviveVideo()
    {
        if (isAnimation)
            return;

        if (isClicked)
            return;

        APSound.Play("btn");
        PriveLio.Platform.SetRecoverPoint("video");
        // Blocks input and holds the countdown until the ad callback; a failed or skipped ad leaves
        // the popup open.
        isAnimation = true;
        PriveLio.Context.AdManager.ShowVideo("rewardad", (result) =>
        {
            if (result)
            {
                // On success isAnimation stays true, so input and the countdown stay frozen while
                // the popup closes with "yes".
                GetVideoReward();
            }
            else
            {
                isAnimation = false;
            }
        }, 0);
    }
    public void OnClickRevive()
    {
        if (isAnimation)
            return;

        if (isClicked)
            return;

        // With fewer than 150 coins the tap is ignored and isClicked stays false, so another
        // choice can still be made.
        if (PriveLio.Wallet.GetItemCount("coin") < 150)
            return;

        APSound.Play("btn");
        isClicked = true;

        PriveLio.Wallet.Use("coin", 150, "revive");
        PriveLio.Wallet.Save();

        Hide("yes");
    }
    void GetVideoReward()
    {
        Hide("yes");
    }
}
