/*
 * Speeds up game time as a turn runs long. After StartFastForword, a coroutine adds up frame time
 * while not paused. It sets Time.timeScale to firstFactor and shows the label at firstCondition
 * seconds, then sets secondFactor at secondCondition and ends. Pause and Resume only freeze that
 * count. ReleaseFastForward restores a time scale of 1, stops the coroutine and hides the visuals,
 * while Init resets only the visuals and flags.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class FastForwardHandler : MonoBehaviour
{
    [SerializeField]
    float firstCondition = 4.0f;

    [SerializeField]
    float secondCondition = 10.0f;

    [SerializeField]
    float firstFactor = 2.0f;

    [SerializeField]
    float secondFactor = 3.0f;

    [SerializeField]
    SpriteRenderer image;

    [SerializeField]
    GameObject info;

    [SerializeField]
    TMPro.TextMeshPro infoText;

    Coroutine coroutine = null;
    bool isDone = false;
    bool isPause = false;

    public void Init()
    {
        Color temp = Color.white;
        temp.a = 0.0f;
        image.color = temp;
        isDone = false;
        info.SetActive(false);
        isPause = false;
    }

    public void Pause()
    {
        isPause = true;
    }

    public void Resume()
    {
        isPause = false;
    }

    public void StartFastForword()
    {
        coroutine = StartCoroutine(CoFastForword());
    }

    /// <summary>
    /// Clearing isDone here lets a later StartFastForword run the full two-step sequence again.
    /// </summary>
    public void ReleaseFastForward()
    {
        Time.timeScale = 1f;
        isDone = false;

        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        Color temp = Color.white;
        temp.a = 0.0f;
        image.color = temp;

        DOTween.Complete("fastforward");
        info.SetActive(false);

        isPause = false;
    }

    private void ShowImage()
    {
        DOTween.Complete("fastforward");
        Sequence seq = DOTween.Sequence().SetLoops(2, LoopType.Yoyo).SetId("fastforward");

        Color temp = Color.white;
        temp.a = 0.8f;
        seq.Append(image.DOColor(temp, 0.2f));
        temp.a = 0.0f;
        seq.Append(image.DOColor(temp, 0.2f));
        seq.Play();
    }

    IEnumerator CoFastForword()
    {
        float deltaTime = 0.0f;
        bool isFirst = false;
        bool isSecond = false;

        while (!isDone)
        {
            if (!isPause)
            {
                // Time.deltaTime is scaled, so the count speeds up after the first step: with the
                // defaults, x2 arrives after 4 real seconds, and the remaining 6 counted seconds
                // take 3 real seconds, so x3 comes at about 7.
                deltaTime += Time.deltaTime;

                if (deltaTime >= secondCondition && !isSecond)
                {
                    isSecond = true;
                    Time.timeScale = secondFactor;
                    // Reaching the second factor is final and ends the loop.
                    isDone = true;
                    infoText.text = string.Format("X3");
                }
                else if (deltaTime >= firstCondition && !isFirst)
                {
                    isFirst = true;
                    Time.timeScale = firstFactor;
                    info.SetActive(true);
                    infoText.text = string.Format("X2");
                }
            }

            yield return new WaitForEndOfFrame();
        }

        coroutine = null;
    }
}
