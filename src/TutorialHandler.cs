/*
 * Runs the in-game tutorials. For level 1 it plays a queue of text steps, some with a looping hand
 * gesture, but only while a stored PlayerPrefs counter is 0. A coroutine shows each step and waits
 * until NextTutorial marks it done. A separate booster overlay is shown by Tutorial_Booster and
 * closed by tapping the booster or by escape. Release resets every visual, stops the coroutine and
 * clears IsTutorial. It runs before each level check and after the last step.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Brick;
using Alpha;
using DG.Tweening;

public class TutorialHandler : MonoBehaviour
{
    /// <summary>
    /// One queued step: its text and text position, whether the hand animates and where to, and the
    /// isDone flag set by NextTutorial. The constructor leaves canBackButton false and closeTime at
    /// 0.
    /// </summary>
    class TutorialInfo
    {
        public string text;
        public bool isShowHand;
        public Vector2 handPos;
        public bool isDone;
        public bool canBackButton;
        public float closeTime;
        public Vector2 textPos;

        public TutorialInfo(string text, bool isShowHand, Vector2 handPos, Vector2 textPos)
        {
            this.text = text;
            this.isShowHand = isShowHand;
            this.handPos = handPos;
            this.isDone = false;
            this.textPos = textPos;
            canBackButton = false;
            closeTime = 0;
        }
    }

    //튜토리얼 중인지 여부
    public bool IsTutorial { get; private set; }

    TutorialInfo curInfo;
    Queue<TutorialInfo> tutorialList = new Queue<TutorialInfo>();

    [SerializeField]
    TextMeshProUGUI text;

    [SerializeField]
    Transform hand;

    [SerializeField]
    GameObject boosterTutorial;

    [SerializeField]
    SortingGroup ballTextSortingGroup;

    [SerializeField]
    PuddingAnimation progressAnimation;

    [SerializeField]
    Camera camera;

    Coroutine tutorialCoroutine;

    public void CheckTutorial(int currentLevel)
    {
        // Clears any running tutorial first, so each call leaves no leftover text, hand or
        // coroutine.
        Release();

        if (currentLevel == 1)
        {
            // The counter is raised and saved before the tutorial starts, so quitting partway does
            // not replay it.
            var count = PlayerPrefs.GetInt("TUTORIAL_1_COUNT", 0);
            if (count == 0)
            {
                count += 1;
                PlayerPrefs.SetInt("TUTORIAL_1_COUNT", count);
                PlayerPrefs.Save();

                Tutorial_1();

                tutorialCoroutine = StartCoroutine(CoTutorial());
            }
        }
    }

    //튜토리얼 진행
    public void Tutorial_1()
    {
        tutorialList.Clear();

        // Starting hand position. The first step's tween moves the hand from here to (217, 14).
        hand.transform.localPosition = new Vector3(150, 14, 0);

        //볼 쏘기 가이드
        var info = new TutorialInfo("Tap&Drag!!", true, new Vector2(217, 14), new Vector2(0, -7));
        tutorialList.Enqueue(info);

        //발사하고나면 본게임으로 돌아가기
        info = new TutorialInfo("Super! <color=#34C300>Earn score from brick breaking\nto clear a level!</color>", false, Vector2.zero, new Vector2(0, 576));
        tutorialList.Enqueue(info);
    }

    public void Tutorial_Booster()
    {
        boosterTutorial.SetActive(true);

        PlayerPrefs.SetInt("TUTORIAL_BOOSTER", 1);
        PlayerPrefs.Save();
    }

    public void OnClickBooster()
    {
        IsTutorial = false;
        Alpha.Singleton<GameManager>.Instance.boosterHandler.OnClickBooster();
        boosterTutorial.SetActive(false);
    }

    public void Release()
    {
        IsTutorial = false;

        hand.DOKill();
        text.gameObject.SetActive(false);
        hand.transform.localPosition = new Vector3(0, 95, 0);
        hand.gameObject.SetActive(false);
        curInfo = null;
        boosterTutorial.SetActive(false);

        if(tutorialCoroutine != null)
        {
            StopCoroutine(tutorialCoroutine);
            tutorialCoroutine = null;
        }

        progressAnimation.enabled = false;
    }

    public void HideTutorial()
    {
        text.gameObject.SetActive(false);
        hand.gameObject.SetActive(false);

        progressAnimation.enabled = false;
    }

    public void NextTutorial()
    {
        // Only flags the current step as done. CoTutorial sees the flag on its next frame and
        // moves on.
        if (curInfo == null)
            return;
            
        curInfo.isDone = true;
    }

    public void OnEscape()
    {
        if (boosterTutorial.activeSelf)
        {
            // Bubble scale follows the camera's orthographic size, capped at 1: size 4.26 gives
            // 0.75, and size 6 gives 1.
            float bubbleSizeRatio = camera.orthographicSize / 5.68f;
            if (bubbleSizeRatio > 1)
            {
                bubbleSizeRatio = 1;
            }

            // Booster blocks go back to order 0 with their tweens killed and their scale reset.
            // Balls and the ball text group go to order 2.
            for (var i = 0; i < Singleton<GameManager>.Instance.blocks.Count; i++)
            {
                if (Singleton<GameManager>.Instance.blocks[i].TT == TileType.BOOSTER)
                {
                    Singleton<GameManager>.Instance.blocks[i].ChangeOrderInLayer(0);
                    Singleton<GameManager>.Instance.blocks[i].DOKill();
                    Singleton<GameManager>.Instance.blocks[i].myTransform.localScale = Vector3.one * bubbleSizeRatio;
                }
            }

            for (var i = 0; i < Singleton<GameManager>.Instance.ballList.Count; i++)
            {
                Singleton<GameManager>.Instance.ballList[i].ChangeOrderInLayer(2);
            }

            ballTextSortingGroup.sortingOrder = 2;

            IsTutorial = false;
            boosterTutorial.SetActive(false);
        }
        else
        {
            // Outside the booster overlay, escape skips only a step whose canBackButton is true,
            // and Tutorial_1 builds none.
            if(curInfo != null && curInfo.canBackButton)
            {
                NextTutorial();
            }
        }
    }

    IEnumerator CoTutorial()
    {
        float deltaTime = 0;
        while (tutorialList.Count > 0)
        {
            deltaTime = 0;
            
            IsTutorial = true;

            curInfo = tutorialList.Dequeue();

            // The progress animation turns on when the last step is dequeued.
            if(tutorialList.Count == 0)
            {
                progressAnimation.enabled = true;
            }

            text.gameObject.SetActive(true);
            text.text = curInfo.text;
            ((RectTransform)text.transform).anchoredPosition = curInfo.textPos;
            hand.gameObject.SetActive(curInfo.isShowHand);
            if (curInfo.isShowHand)
            {
                // Tweens the hand from its current spot to handPos over 1.6 s and restarts
                // forever. SetId(hand) lets hand.DOKill() stop it.
                DOTween.To(new DG.Tweening.Core.DOGetter<Vector3>((() => { return hand.localPosition; })), x => { hand.localPosition = x; }, new Vector3(curInfo.handPos.x, curInfo.handPos.y), 1.6f).SetLoops(-1).SetId(hand);
            }
            else
            {
                hand.DOKill();
            }

            while (!curInfo.isDone)
            {
                deltaTime += Time.deltaTime;
                // Advances on its own after closeTime seconds, but only when closeTime is
                // positive.
                if (curInfo.closeTime > 0 && curInfo.closeTime < deltaTime)
                {
                    NextTutorial();
                }
                yield return new WaitForEndOfFrame();
            }
        }

        tutorialCoroutine = null;

        // After the last step, Release hides everything and clears IsTutorial.
        Release();
    }
}
