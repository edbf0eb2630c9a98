/*
 * Shows the score and level progress. UpdateScore counts removed blocks, awards 10 points per
 * block (50 for the fifth and 70 for the tenth, each with a praise phrase), spawns a score effect,
 * and queues the value. A single coroutine drains the queue, adding each value to the current and
 * total scores, updating the text and easing the progress bar. Init resets everything and stops
 * the coroutine, while Reset clears only the block count.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreHandler : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI[] score;
    [SerializeField] Image progress;
    public TextMeshProUGUI nextLevelText;

    int removeBlockCount;
    int currentScore;
    int totalScore;
    int goalScore;

    public int CurrentScore { get { return currentScore; } }
    public int TotalScore { get { return totalScore; } }
    public int GoalScore { get { return goalScore; } }

    /// <summary>
    /// Picks which score text gets written; only Init sets it, to 0.
    /// </summary>
    int scoreIndex;

    [SerializeField] GameObject[] abObject;
    public Queue<int> scoreQueue = new Queue<int>();

    Coroutine coroutine;

    public bool IsProcessing
    {
        // This goes false as soon as the last value is dequeued, before that value's bar animation
        // ends.
        get { return scoreQueue.Count > 0; }
    }

    public void Init(int goalScore, int currentScore, int totalScore)
    {
        abObject[0].SetActive(true);
        abObject[1].SetActive(false);
        scoreIndex = 0;

        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        this.totalScore = totalScore;
        this.goalScore = goalScore;
        this.currentScore = currentScore;

        // Maps progress into the 0.135 to 0.865 span of the fill. For example, 300 of 600 gives
        // 0.5 * 0.73 + 0.135 = 0.5.
        var progressValue = (float)currentScore / (float)goalScore;
        progressValue *= 0.73f;
        progressValue += 0.135f;

        progress.fillAmount = progressValue;
        removeBlockCount = 0;
        score[scoreIndex].text = string.Format("{0}", totalScore);
        nextLevelText.color = Color.white;

        scoreQueue.Clear();
    }

    public void UpdateLineScore(int lineScore)
    {
        score[scoreIndex].text = string.Format("{0}", lineScore);
    }

    public void UpdateScore(Vector3 pos)
    {
        removeBlockCount += 1;
        var value = 10;

        // Only the fifth and tenth removals get bonuses; the eleventh and later go back to 10
        // until Reset or Init clears the count.
        if (removeBlockCount == 5 || removeBlockCount == 10)
        {
            var phrase =
                ObjectPoolManager.Instance.GetObject<PraisePhrase>("GoodText");

            phrase.transform.localPosition = new Vector3(0, 0.45f, 10);

            if (removeBlockCount == 5)
            {
                phrase.Show(0);
                value = 50;
            }
            else if (removeBlockCount == 10)
            {
                phrase.Show(1);
                value = 70;
            }
        }

        var go = ObjectPoolManager.Instance.GetObject<ScoreEffect>("ScoreEffect");
        go.Show(value, pos);

        scoreQueue.Enqueue(value);

        // Only one drain runs at a time; values queued while it runs are picked up by its loop.
        if (coroutine == null)
        {
            coroutine = StartCoroutine(CoUpdateScore());
        }
    }

    IEnumerator CoUpdateScore()
    {
        while (scoreQueue.Count > 0)
        {
            var increaseScore = scoreQueue.Dequeue();
            currentScore += increaseScore;
            totalScore += increaseScore;

            score[scoreIndex].text = string.Format("{0}", totalScore);

            // Reaching the goal fills the bar at once and turns the next-level text black.
            if (currentScore >= goalScore)
            {
                progress.fillAmount = 1f;
                nextLevelText.color = Color.black;
            }
            else
            {
                var ratio = (float)currentScore / (float)goalScore;
                ratio *= 0.73f;
                ratio += 0.135f;

                float fillAmount = ratio - progress.fillAmount;

                // The bar moves in eight per-frame steps. For example, going from 0.3 to 0.5 uses
                // steps of 0.025, and any overshoot is clamped back to the target.
                float ratio1 = fillAmount / 8f;

                while (progress.fillAmount < ratio)
                {
                    progress.fillAmount += ratio1;
                    yield return new WaitForEndOfFrame();

                    if (progress.fillAmount > ratio)
                    {
                        progress.fillAmount = ratio;
                    }

                    if (progress.fillAmount >= 1f)
                    {
                        break;
                    }
                }


            }


            yield return new WaitForEndOfFrame();
        }

        // Clearing the handle lets the next UpdateScore start a new drain.
        coroutine = null;
    }

    public void Reset()
    {
        removeBlockCount = 0;
    }

}
