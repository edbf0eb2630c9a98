/*
 * In-game page that ties the game manager to the HUD and popups. On entering it subscribes to ball
 * count, result and coin events, resets and starts the game and logs a stage start. On leaving it
 * logs an open stage as ended, unsubscribes and resets. stageLog pairs each start event with one
 * end event. A result goes through an optional revival popup to the result popup, whose answer
 * returns home or restarts. The pause button, the back key and app pause all open the same
 * settings popup.
 */
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;
using BNB;
using PriveLio;
using Alpha;

public class PlayPage : APPageHandler
{
    [SerializeField] private TextMeshPro ballText;
    [SerializeField] private TextMeshProUGUI coinText;
    [SerializeField] private TextMeshProUGUI curText;
    [SerializeField] private TextMeshProUGUI nextText;

    /// <summary>
    /// True between a logged stage start and its end.
    /// </summary>
    private bool stageLog;

    #region mono methods
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }
    private void SetLevelInfo()
    {
        // Labels show the saved current level and the next one; each path that starts a level
        // calls this after Init.
        curText.text = string.Format("{0}", DataContainer<Data.Root>.Data.gameData.record.currentLevel);
        nextText.text = string.Format("{0}", DataContainer<Data.Root>.Data.gameData.record.currentLevel+1);
    }
    #endregion

    #region override methods
    public override void OnWillEnter(object param)
    {
        coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));
        GameManager.Instance.OnUpdateBallCount += UpdateBallCount;
        GameManager.Instance.OnGameResult += OnGameResult;
        GameManager.Instance.OnUpdateCoin += OnUpdateCoin;
        // Release runs before Init to clear an earlier game. The stage start is logged between
        // them, reading the level from saved data before Init runs.
        GameManager.Instance.Release();
        StartStageEvent();
        GameManager.Instance.Init();
        SetLevelInfo();
    }
    public override void OnWillLeave()
    {
        // Logs the stage as not cleared with score 0 if it is still open; after a result popup it
        // is already closed, so this does nothing.
        EndStageEvent(false, 0);
        GameManager.Instance.OnUpdateBallCount -= UpdateBallCount;
        GameManager.Instance.OnGameResult -= OnGameResult;
        GameManager.Instance.OnUpdateCoin -= OnUpdateCoin;
        GameManager.Instance.Release();
    }
    #endregion

    #region private methods
    private void OnGameResult(bool isClear, int score, bool canRevival)
    {
        if (isClear)
        {
            ShowResultPopup(isClear, score);
        }
        else
        {
            if (canRevival)
            {
                // When revival is allowed, "no" leads to the result popup and any other answer
                // revives; the coin text is refreshed after either answer.
                APPopupManager.Show("RevivalPopup", this, p => 
                {
                    string value = p as string;
                    if (value.Equals("no"))
                    {
                        ShowResultPopup(isClear, score);
                    }
                    else
                    {
                        GameManager.Instance.Revival();
                    }
                    coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));
                });
            }
            else
            {
                ShowResultPopup(isClear, score);
            }
        }
    }

    private void StartStageEvent()
    {
        if (stageLog)
        {
            return;
        }

        stageLog = true;

        // D2 pads to two digits: level 7 becomes Level_07, and level 123 stays Level_123.
        string stage = string.Format("Level_{0:D2}", DataContainer<Data.Root>.Data.gameData.record.currentLevel);
        DWATTHelper.startStageEvent(stage);
    }

    private void EndStageEvent(bool state, int starCount)
    {
        if (!stageLog)
        {
            return;
        }

        stageLog = false;

        DWATTHelper.endStageEvent(state, starCount);
    }

    private void OnUpdateCoin()
    {
        coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));
    }

    private void ShowResultPopup(bool isClear, int score)
    {
        // Closes the stage log before showing the result, passing the clear flag and the score as
        // the star count.
        EndStageEvent(isClear, score);
        object[] param = new object[] { isClear, score };
        APPopupManager.Show("ResultPopup", this, param, p =>
        {
            coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));
            string value = p as string;
            // Only "home" leaves the page. Any other answer, including null, restarts in place
            // with the same Release, stage start, Init and label order as entering.
            if (!string.IsNullOrEmpty(value) && value.Equals("home"))
            {
                // 씬 이동
                APPageManager.Change("MainPage");
            }
            else
            {
                GameManager.Instance.Release();
                StartStageEvent();
                GameManager.Instance.Init();
                SetLevelInfo();
            }
        });
    }

    private void UpdateBallCount(int count, int bonusCount)
    {
        // Example: count 5 with bonus 2 shows "5+2"; a bonus of 0 or less shows just "5".
        if (bonusCount > 0)
        {
            ballText.text = string.Format("{0}+{1}", count, bonusCount);
        }
        else
        {
            ballText.text = string.Format("{0}", count);
        }
    }
    #endregion

    #region public methods
    public void OnClickPuase()
    {
        // Pause is refused during the tutorial. The game is paused before the popup so play stays
        // frozen while it is open.
        if (GameManager.Instance.tutorialHandler.IsTutorial)
            return;
        APSound.Play("btn");
        GameManager.Instance.OnPuaseGame();
        APPopupManager.Show("PlaySettingPopup", this, p =>
        {
            if (p != null)
            {
                string value = p as string;
                // Each branch that stays on the page resumes the game. Help resumes when its popup
                // closes, reset resumes before checking the answer, and other answers resume at
                // once; "home" leaves without resuming.
                if (p.Equals("home"))
                {
                    EndStageEvent(false, 0);
                    APPageManager.Change("MainPage");
                }
                else if (p.Equals("help"))
                {
                    APPopupManager.Show("HowToPlayPopup", this, p1 => 
                    {
                        GameManager.Instance.OnResumeGame();
                    });
                }
                else if (p.Equals("reset"))
                {
                    APPopupManager.Show("QuitPopup", this, "play", p1=>
                    {
                        GameManager.Instance.OnResumeGame();
                        if (p1 != null)
                        {
                            string value1 = p1 as string;
                            if (value1.Equals("yes"))
                            {
                                // A confirmed reset clears saved progress, closes the stage log as
                                // not cleared and restarts like a fresh entry.
                                GameManager.Instance.ClearSaveData(false);
                                EndStageEvent(false, 0);
                                GameManager.Instance.Release();
                                StartStageEvent();
                                GameManager.Instance.Init();
                                SetLevelInfo();
                            }
                        }
                    });
                }
                else
                {
                    GameManager.Instance.OnResumeGame();
                }
            }
            else
            {
                GameManager.Instance.OnResumeGame();
            }
        });
    }
    public void OnClickStore()
    {
        if (GameManager.Instance.tutorialHandler.IsTutorial)
            return;
        // The store opens only outside the tutorial and while the game state is CAN_INPUT.
        if (GameManager.Instance.State != GameManager.STATE.CAN_INPUT)
            return;
        
        APSound.Play("btn");
        APPopupManager.Show("StorePopup", this, p =>
        {
            coinText.text = string.Format("{0}", Wallet.GetItemCount("coin"));
        });
    }
    public void OnClickCheat()
    {
    }
    #endregion
    private void OnEscape()
    {
        // UI 이동 가능 상태 인지 체크
        if (APPageManager.IsPlayingTransition)
            return;
        if (APPopupManager.CurrentPopup != null)
            return;
        // During the tutorial, the back key goes to the tutorial handler, and only while input is
        // accepted; no pause popup appears.
        if (GameManager.Instance.tutorialHandler.IsTutorial)
        {
            if (GameManager.Instance.State != GameManager.STATE.CAN_INPUT)
                return;
            GameManager.Instance.tutorialHandler.OnEscape();
            return;
        }

        // From here on it follows the same settings-popup flow as the pause button.
        GameManager.Instance.OnPuaseGame();
        APPopupManager.Show("PlaySettingPopup", this, p =>
        {
            if (p != null)
            {
                string value = p as string;
                if (p.Equals("home"))
                {
                    EndStageEvent(false, 0);
                    APPageManager.Change("MainPage");
                }
                else if (p.Equals("help"))
                {
                    APPopupManager.Show("HowToPlayPopup", this, p1 =>
                    {
                        GameManager.Instance.OnResumeGame();
                    });
                }
                else if (p.Equals("reset"))
                {
                    APPopupManager.Show("QuitPopup", this, "play", p1 =>
                    {
                        GameManager.Instance.OnResumeGame();
                        if (p1 != null)
                        {
                            string value1 = p1 as string;
                            if (value1.Equals("yes"))
                            {
                                GameManager.Instance.ClearSaveData(false);
                                EndStageEvent(false, 0);
                                GameManager.Instance.Release();
                                StartStageEvent();
                                GameManager.Instance.Init();
                                SetLevelInfo();
                            }
                        }
                    });
                }
                else
                {
                    GameManager.Instance.OnResumeGame();
                }
            }
            else
            {
                GameManager.Instance.OnResumeGame();
            }
        });
    }

    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            // Going to the background opens the pause popup unless the platform's recoverPoint is
            // non-empty or a popup is already open.
            var pub = PriveLio.Context.BMPlatform;
            if (!string.IsNullOrEmpty(pub.recoverPoint))
                return;
            if (APPopupManager.CurrentPopup != null)
                return;
            // Unlike the pause button and the back key, this path has no tutorial check.
            GameManager.Instance.OnPuaseGame();
            APPopupManager.Show("PlaySettingPopup", this, p =>
            {
                if (p != null)
                {
                    string value = p as string;
                    if (p.Equals("home"))
                    {
                        EndStageEvent(false, 0);
                        APPageManager.Change("MainPage");
                    }
                    else if (p.Equals("help"))
                    {
                        APPopupManager.Show("HowToPlayPopup", this, p1 =>
                        {
                            GameManager.Instance.OnResumeGame();
                        });
                    }
                    else if (p.Equals("reset"))
                    {
                        APPopupManager.Show("QuitPopup", this, "play", p1 =>
                        {
                            GameManager.Instance.OnResumeGame();
                            if (p1 != null)
                            {
                                string value1 = p1 as string;
                                if (value1.Equals("yes"))
                                {
                                    GameManager.Instance.ClearSaveData(false);
                                    EndStageEvent(false, 0);
                                    GameManager.Instance.Release();
                                    StartStageEvent();
                                    GameManager.Instance.Init();
                                    SetLevelInfo();
                                }
                            }
                        });
                    }
                    else
                    {
                        GameManager.Instance.OnResumeGame();
                    }
                }
                else
                {
                    GameManager.Instance.OnResumeGame();
                }
            });
        }
    }
}
