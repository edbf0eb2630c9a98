/*
 * Drives the booster gauge, which fills one sixth per charge, and the booster mode it unlocks for
 * the shooter and every ball. Init must run first: it reloads the charge count and the
 * video-booster flag from the saved record, sets the gauge and particles, and restarts CoProgress.
 * UpdateGauge only queues a charge, and CoProgress animates queued charges one at a time.
 * OnClickBooster either spends six charges or, while uncharged, plays a rewarded video once.
 * ReleaseBooster ends the mode and restores the idle visuals.
 */
using Alpha;
using PriveLio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BoosterHandler : MonoBehaviour
{
    [SerializeField]
    Image boosterGauge;

    [SerializeField]
    GameObject completeImage;

    [SerializeField]
    GameObject boosterGetParticle;

    [SerializeField]
    GameObject boosterCompleteParticle;

    [SerializeField]
    GameObject boosterIdleParticle;

    [SerializeField]
    GameObject boosterBallParticle;

    [SerializeField]
    GameObject btnVideo;

    /// <summary>
    /// Charges per booster; the gauge fill is currentCount / totalCount, so 3 charges show 0.5.
    /// </summary>
    private const int totalCount = 6;
    public int currentCount { get; private set; }
    bool hasBooster = false;
    bool useBooster = false;
    public bool UseBooster { get { return useBooster; } }
    public bool useVideoBooster { get; private set; }

    Coroutine coroutine;

    public void Init()
    {
        // Stopping the previous loop keeps two CoProgress coroutines from draining the same queue
        // after a re-init.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        queueCount = 0;

        currentCount = DataContainer<Data.Root>.Data.gameData.record.boosterCount;
        // A saved count above 6 still counts as charged, and the surplus stays for later uses.
        hasBooster = (currentCount >= totalCount);

        boosterGauge.fillAmount = ((float)currentCount / totalCount);

        useBooster = false;
        boosterGetParticle.SetActive(false);
        boosterBallParticle.SetActive(false);
        boosterCompleteParticle.SetActive(hasBooster);
        boosterIdleParticle.SetActive(currentCount > 0);
        completeImage.SetActive(hasBooster);

        useVideoBooster = DataContainer<Data.Root>.Data.gameData.record.useVideoBooster;

        // The video button appears only while uncharged, before the video booster has been used,
        // and when an ad can be shown.
        if (!useVideoBooster && !hasBooster)
        {
            btnVideo.SetActive(PriveLio.Context.AdManager.IsPossibleToShowVideo());
        }
        else
        {
            btnVideo.SetActive(false);
        }

        coroutine = StartCoroutine(CoProgress());
    }

    /// <summary>
    /// Number of charges waiting to be animated; calls made during an animation wait here instead
    /// of overlapping.
    /// </summary>
    int queueCount = 0;
    public void UpdateGauge()
    {
        queueCount++;
    }

    IEnumerator CoProgress()
    {
        bool isDone = false;

        // isDone is never set inside the loop, so it runs until Init stops the coroutine.
        while (!isDone)
        {
            if (queueCount > 0)
            {
                boosterGetParticle.SetActive(true);

                // The count still rises once charged, but the gauge then stays full and no further
                // animation runs.
                currentCount++;

                if (!hasBooster)
                {
                    float goalAmount = ((float)currentCount / totalCount);

                    while ((boosterGauge.fillAmount < goalAmount) && (boosterGauge.fillAmount < 1f))
                    {
                        // Fill grows by deltaTime each frame, so one charge (1/6, about 0.17)
                        // takes about 0.17 s at normal time scale.
                        boosterGauge.fillAmount += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                }

                yield return new WaitForEndOfFrame();
                boosterGetParticle.SetActive(false);

                if (!hasBooster)
                {
                    // Charged state is re-evaluated only after the fill animation has finished.
                    hasBooster = (currentCount >= totalCount);
                    boosterCompleteParticle.SetActive(hasBooster);
                    boosterIdleParticle.SetActive(currentCount > 0);

                    if (hasBooster)
                    {
                        btnVideo.SetActive(false);

                        Alpha.APSound.Play("powerfinish");

                        if (!PlayerPrefs.HasKey("TUTORIAL_BOOSTER"))
                        {
                            GameManager.Instance.tutorialHandler.Tutorial_Booster();
                        }

                        // Holds the queue for 1.5 s after the gauge completes before the next
                        // queued charge is handled.
                        yield return new WaitForSeconds(1.5f);
                    }
                }

                // The decrement comes after the animation, so queued charges are processed
                // strictly one after another.
                queueCount--;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    public void OnClickBooster()
    {
        if (GameManager.Instance.State != GameManager.STATE.CAN_INPUT)
            return;
        if (useBooster) //이미 사용중이면 리턴
            return;

        if (!hasBooster)
        {
            // While uncharged, a click does nothing unless a video can be offered; a successful
            // video turns the booster on without spending charges, and it is offered once.
            if (PriveLio.Context.AdManager.IsPossibleToShowVideo() && btnVideo.activeSelf && !useVideoBooster)
            {
                APSound.Play("btn");
                Platform.SetRecoverPoint("video");
                PriveLio.Context.AdManager.ShowVideo("rewardad", (result) =>
                 {
                     if (result)
                     {
                         useBooster = true;

                         boosterBallParticle.SetActive(true);
                         boosterBallParticle.transform.position = GameManager.Instance.ballList[0].transform.position;
                         GameManager.Instance.shooterHandler.SetBooster(true);
                         for (int i = 0; i < GameManager.Instance.ballList.Count; i++)
                         {
                             GameManager.Instance.ballList[i].SetBooster(true);
                         }

                         useVideoBooster = true;
                         btnVideo.SetActive(false);
                     }
                 }, 0);
            }
            // The uncharged path always ends here, whether or not a video played.
            return;
        }

        APSound.Play("btn");
        APSound.Play(0.7f, "poweruse", true);

        useBooster = true;

        // Spends one booster's worth: 8 charges leave 2 and a gauge of about 0.33, while 12 leave
        // 6 and stay charged.
        currentCount -= 6;
        hasBooster = (currentCount >= totalCount);
        completeImage.SetActive(hasBooster);

        float goalAmount = ((float)currentCount / totalCount);
        boosterGauge.fillAmount = goalAmount;

        boosterBallParticle.SetActive(true);
        boosterIdleParticle.SetActive(currentCount > 0);

        // Assumes ballList holds at least one ball, because the particle is placed at the first
        // ball.
        boosterBallParticle.transform.position = GameManager.Instance.ballList[0].transform.position;
        GameManager.Instance.shooterHandler.SetBooster(true);
        for (int i = 0; i < GameManager.Instance.ballList.Count; i++)
        {
            GameManager.Instance.ballList[i].SetBooster(true);
        }
    }

    /// <summary>
    /// Hides only the ball particle; booster mode stays on until ReleaseBooster.
    /// </summary>
    public void ReleaseBoosterBallEffect()
    {
        if (useBooster)
        {
            boosterBallParticle.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing unless a booster is active; otherwise switches the shooter and every ball back
    /// to normal.
    /// </summary>
    public void ReleaseBooster()
    {
        if (useBooster)
        {
            useBooster = false;

            GameManager.Instance.shooterHandler.SetBooster(false);
            for (int i = 0; i < GameManager.Instance.ballList.Count; i++)
            {
                GameManager.Instance.ballList[i].SetBooster(false);
            }

            boosterGetParticle.SetActive(false);
            boosterBallParticle.SetActive(false);
            boosterCompleteParticle.SetActive(hasBooster);
            boosterIdleParticle.SetActive(currentCount > 0);

            // Re-offers the video button only while the video booster is unused.
            if (!useVideoBooster)
            {
                btnVideo.SetActive(PriveLio.Context.AdManager.IsPossibleToShowVideo());
            }
        }
    }

}
