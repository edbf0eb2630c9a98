/*
 * Runs one level of a ball-shooting game on a grid of 63 slots, seven columns wide. Init restores
 * progress from the saved record, picks a block pattern and weights, then builds a new or resumed
 * board. Mouse or joystick input aims and launches the balls through CoMoveBall. Each stopping
 * ball passes through StopBall, and when moveballCount reaches zero CoStopBall ends the turn: it
 * adds bonus balls, spawns a row, moves the blocks and lets CheckGameState choose clear, game
 * over, or save and take input again. removeBlocks links scoring, hammer, revival and game-over
 * checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using PriveLio;
using TMPro;
using Root = Data.Root;
using TileData = Data.TileData;
using LevelData = Data.LevelData;
using PriveLio.Diagnostics;
using Alpha;
using Data.SaveData;

/// <summary>
/// Derives from Singleton, so other components reach the manager through Instance; RemoveLowerLine
/// reads blockSlots that way too.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Raised through UpdateBallCount; every call in this class passes 0 as the second argument.
    /// </summary>
    public System.Action<int, int> OnUpdateBallCount;
    // bool: is clear, int: total score, bool: can revival
    public System.Action<bool, int, bool> OnGameResult;
    /// <summary>
    /// Invoked without a null check after a hammer purchase and when the store popup closes, so it
    /// needs a subscriber before OnClickHammer runs.
    /// </summary>
    public System.Action OnUpdateCoin;

    /// <summary>
    /// Assigned only through the State property, so the joystick always learns of the change.
    /// </summary>
    public enum STATE
    {
        NONE = -1,
        CAN_INPUT,
        MOVE_BALL,
        MOVE_BLOCK,
        GAMECLEAR,
        GAMEOVER,
        HAMMER,
        REVIVAL
    }
    /// <summary>
    /// Columns per row; a slot index is y * width + x, and the 63 slots made in Init give rows 0 to
    /// 8.
    /// </summary>
    public const int width = 7;

    [HideInInspector]
    public Dictionary<GameObject, Ball> balls = new Dictionary<GameObject, Ball>();
    [HideInInspector]
    public List<Ball> ballList = new List<Ball>();

    [HideInInspector]
    public List<CBlock> blocks = new List<CBlock>();
    [HideInInspector]
    public List<BlockSlot> blockSlots = new List<BlockSlot>();

    public Transform myTransform { get; private set; }
    /// <summary>
    /// False from launch until the first ball stops; it decides whether a stopping ball sets
    /// EndPoint or flies back to it.
    /// </summary>
    public bool HasEndPoint { get; private set; }
    /// <summary>
    /// Launch origin for the next shot; SaveData stores its x and y as the ball position.
    /// </summary>
    public Vector3 EndPoint { get; private set; }

    [SerializeField]
    new Camera camera;
    [SerializeField]
    Transform ballParent;
    [SerializeField]
    Transform blockParent;
    [SerializeField]
    GuideLine guideLine;
    
    public ShooterHandler shooterHandler;

    [SerializeField]
    Transform ballTextTrans;
    [SerializeField]
    BoxCollider2D boxCollider2D;
    [SerializeField]
    GameObject warning;
    [SerializeField]
    JoystickHandler joystickHandler;
    [SerializeField]
    GameObject gameStart;
    [SerializeField]
    LevelInfo.LevelManager levelManager;
    [SerializeField]
    TextMeshPro probLog;
    [SerializeField]
    TextMeshProUGUI textHammerCost;

    public TutorialHandler tutorialHandler;
    public BoosterHandler boosterHandler;

    public ScoreHandler scoreHandler;
    public FastForwardHandler fastForwardHandler;

    /// <summary>
    /// Balls launched and not yet stopped; when StopBall brings it to zero or below, the turn ends.
    /// </summary>
    int moveballCount = 0;
    /// <summary>
    /// Balls back at the end point this turn, shown through UpdateBallCount.
    /// </summary>
    int returnedballCount = 0;
    /// <summary>
    /// Rows created this game; CreateNewLineByData adds it to each new block's life, so later rows
    /// are tougher.
    /// </summary>
    int makeLineCount = 0;
    /// <summary>
    /// Bonus balls gathered during a turn; AddBonusBall turns them into real balls when the turn
    /// ends.
    /// </summary>
    List<BallItem> ballItems = new List<BallItem>();
    /// <summary>
    /// Blocks that count for scoring, the hammer and game over; AddRemoveBlocks leaves out the
    /// pickup and line-hit types.
    /// </summary>
    List<CBlock> removeBlocks = new List<CBlock>();
    bool canRevival = false;
    /// <summary>
    /// Raises the hammer price by 50 per use, starting from 100.
    /// </summary>
    int hammerUseCount = 0;
    public int gainCoinCount = 0;
    public int amountCoinInTurn = 0;

    /// <summary>
    /// Pattern indices into pack.levels that this level may still use; SetLevelData fills it and
    /// CreateNewLineByData removes each index it uses.
    /// </summary>
    List<int> patternCanLevel = new List<int>();

    /// <summary>
    /// When set, the next row is made entirely of type 6 blocks; CreateNewLineByData clears it
    /// after one row.
    /// </summary>
    bool isStrike = false;
    int currentLevel;

    /// <summary>
    /// Score that clears the level; Init sets it from currentLevel.
    /// </summary>
    int goalScore = 0;

    public STATE State
    {
        get { return state; }
        // Also tells the joystick handler the new state, so joystick input follows the same gating
        // as the mouse.
        private set
        {
            state = value;
            joystickHandler.SetJoystick(state);
        }
    }
    STATE state;

    // creation data
    int patternIndex;
    /// <summary>
    /// Pattern rows already used from patternIndex; when it reaches the pattern's row count, a new
    /// pattern is picked.
    /// </summary>
    int patternMakeLineCount;
    /// <summary>
    /// Weights aligned by index with blockTypes; SetBlockProbByData fills both.
    /// </summary>
    float[] blockProbs;
    TileType[] blockTypes;
    System.Random random;

    int startBallCount;

    /// <summary>
    /// Kept so StopAllBall, Init and Release can cut a launch short; CoMoveBall sets it to null
    /// when it finishes.
    /// </summary>
    Coroutine moveBallCoroutine;

    void Awake()
    {
        myTransform = transform;
    }

    /// <summary>
    /// Turns a world point into a unit aim vector from EndPoint, with the angle clamped to 5..173
    /// degrees. Any Atan2 result below 5, including the negative angles below the origin, becomes
    /// 5. Example: a point straight above EndPoint gives 90 degrees and (0, 1).
    /// </summary>
    public Vector3 GetDirection(Vector3 mousePos)
    {
        Vector3 pos1 = mousePos - EndPoint;
        float deg = Mathf.Atan2(pos1.y, pos1.x) * 180f / Mathf.PI;
        if (deg < 5f) deg = 5f;
        if (deg > 173f) deg = 173f;
        return new Vector3(Mathf.Cos(deg / 180f * Mathf.PI), Mathf.Sin(deg / 180f * Mathf.PI));
    }

    /// <summary>
    /// Unity calls this every frame while the pointer is over this object's collider; JoystickDown
    /// turns that collider off, so mouse aiming pauses while the joystick is in use.
    /// </summary>
    void OnMouseOver()
    {
        if (joystickHandler.IsUse) return;

        if (State == STATE.CAN_INPUT)
        {
            // Releasing the button fires the shot: the state moves to MOVE_BALL first, so later
            // frames ignore input until CheckGameState sets CAN_INPUT again.
            if (Input.GetMouseButtonUp(0))
            {
                State = STATE.MOVE_BALL;
                // Cleared so that the first ball to stop marks the new launch point (see
                // StopBall).
                HasEndPoint = false;
                Vector3 p = camera.ScreenToWorldPoint(Input.mousePosition);
                moveBallCoroutine = StartCoroutine(CoMoveBall(GetDirection(p)));
                guideLine.Release();
            }
            else if (Input.GetMouseButton(0))
            {
                // While the button is held, the guide line is released and redrawn each frame for
                // the current aim, in its golden-aim form when that is on.
                guideLine.Release();
                Vector3 p = camera.ScreenToWorldPoint(Input.mousePosition);
                Vector3 normal = GetDirection(p);
                if (guideLine.IsGoldenAim)
                    guideLine.UpdateGuideLineGoldenAim(EndPoint, normal);
                else
                    guideLine.UpdateGuideLine(EndPoint, normal);
            }
        }
    }

    /// <summary>
    /// Hides the aim line once the pointer leaves the play area.
    /// </summary>
    void OnMouseExit()
    {
        guideLine.Release();
    }

    /// <summary>
    /// Registers a block for game-over and score tracking unless its type is NONE or one of the
    /// pickup or line-hit types; CreateBlock calls it for every block it makes.
    /// </summary>
    void AddRemoveBlocks(CBlock cBlock)
    {
        if (cBlock.TT == TileType.NONE)
            return;
        if (cBlock.TT == TileType.ROWHIT)
            return;
        if (cBlock.TT == TileType.COLUMNHIT)
            return;
        if (cBlock.TT == TileType.BALLADD)
            return;
        if (cBlock.TT == TileType.BOOSTER)
            return;

        if (cBlock.TT == TileType.COINADD)
            return;

        // A pooled block can come back through CreateBlock again, so Contains keeps each block
        // listed once.
        if (!removeBlocks.Contains(cBlock))
        {
            removeBlocks.Add(cBlock);
        }
    }

    /// <summary>
    /// Base life of new blocks by level band. Levels 1 to 20 use the level itself, and higher bands
    /// step up to 100 from level 561. Example: level 12 gives 12, level 50 gives 30, and a level
    /// below 1 keeps the default 10.
    /// </summary>
    int CalcBlockLife()
    {
        int life = 10;

        if (currentLevel >= 1 && currentLevel <= 15)
            life = currentLevel;
        else if (currentLevel >= 16 && currentLevel <= 20)
            life = currentLevel;
        else if (currentLevel >= 21 && currentLevel <= 40)
            life = 25;
        else if (currentLevel >= 41 && currentLevel <= 60)
            life = 30;
        else if (currentLevel >= 61 && currentLevel <= 80)
            life = 35;
        else if (currentLevel >= 81 && currentLevel <= 100)
            life = 40;
        else if (currentLevel >= 101 && currentLevel <= 120)
            life = 50;
        else if (currentLevel >= 121 && currentLevel <= 230)
            life = 60;
        else if (currentLevel >= 231 && currentLevel <= 340)
            life = 70;
        else if (currentLevel >= 341 && currentLevel <= 450)
            life = 80;
        else if (currentLevel >= 451 && currentLevel <= 560)
            life = 90;
        else if (currentLevel >= 561)
            life = 100;

        return life;
    }

    /// <summary>
    /// Builds the list of pattern indices this level may draw and keeps it in step with the saved
    /// usage record. Example: level 3 gives the range [2, 3), so only pattern 2; level 10 gives
    /// patterns 6 to 29, minus those already used.
    /// </summary>
    void SetLevelData()
    {
        patternCanLevel.Clear();

        int levelMin = 0;   
        int levelMax = 0;
        // Bands from level 7 up share the range starting at 6 and widen with the level; levels
        // below 7 fall to the else branch and get just one pattern each.
        if (currentLevel >= 7 && currentLevel <= 15)
        {
            levelMin = 6;
            levelMax = 30;
        }
        else if (currentLevel >= 16 && currentLevel <= 50)
        {
            levelMin = 6;
            levelMax = 80;
        }
        else if (currentLevel >= 51 && currentLevel <= 100)
        {
            levelMin = 6;
            levelMax = 140;
        }
        else if (currentLevel >= 101)
        {
            levelMin = 6;
            levelMax = 150;
        }
        else
        {
            levelMin = currentLevel - 1;
            levelMax = currentLevel;
        }
        for (int i = levelMin; i < levelMax; i++)
        {
            patternCanLevel.Add(i);
        }

        // The first level of each band (1 to 7, 16, 51, 101) starts with an empty usage record.
        if (currentLevel >= 1 && currentLevel <= 7 || currentLevel == 16 || currentLevel == 51 || currentLevel == 101)
        {
            // 패턴 사용 기록 리셋
            DataContainer<Root>.Data.gameData.record.patternUsedLevel.Clear();
            DataContainer<Root>.Data.gameData.SaveContext();
        }
        else
        {
            // 클리어 가능 레벨 데이터 보다 클리어한 레벨 데이터가 크거나 같으면 리셋해서 반복하도록 함
            if (patternCanLevel.Count <= DataContainer<Root>.Data.gameData.record.patternUsedLevel.Count)
            {
                DataContainer<Root>.Data.gameData.record.patternUsedLevel.Clear();
                DataContainer<Root>.Data.gameData.SaveContext();
            }
            else
            {
                // 클리어 한 레벨 데이터를 클리어 가능 레벨 데이터 중 빼주어야함
                for (int i = 0; i < DataContainer<Root>.Data.gameData.record.patternUsedLevel.Count; i++)
                {
                    if (patternCanLevel.Contains(DataContainer<Root>.Data.gameData.record.patternUsedLevel[i]) == true)
                    {
                        patternCanLevel.Remove(DataContainer<Root>.Data.gameData.record.patternUsedLevel[i]);
                    }
                }
            }
        }

        // On a resumed game the saved pattern and row are kept, so a new pattern is drawn only
        // when there are no saved blocks, from those not used yet.
        if (DataContainer<Root>.Data.gameData.record.savedBlocks.Count <= 0)
        {
            patternIndex = patternCanLevel[UnityEngine.Random.Range(0, patternCanLevel.Count)];
            patternMakeLineCount = 0;
        }
    }

    /// <summary>
    /// Spawns one row of seven blocks into the bottom slots 56..62. The layout comes from the
    /// current pattern row, where a 0 entry marks a column free for the ball-add block, and each
    /// block's type is drawn from the weighted tables.
    /// </summary>
    void CreateNewLineByData()
    {
        CBlock block = null;
        int life = CalcBlockLife();
        // Example: at level 12 with makeLineCount 2, life is 14; a type-1 block in that row gets
        // 28.
        life += makeLineCount;
        TileData tileData = new TileData(0, life);

        // 패턴도 사용을 했는데 이런 경우
        // 패턴에 없는 패턴을 가지고 있는 경우
        // 레벨 패턴이 클리어를 하지 않았는데 패턴 사용 횟수가 같아진 경우
        if ((DataContainer<Root>.Data.pack.levels[patternIndex].blockInfo.Count / 7) <= patternMakeLineCount)
        {
            patternMakeLineCount = 0;

            if (patternCanLevel.Count <= 0)
            {
                SetLevelData();
            }

            // If no candidates remain even after a refill, any pattern in the pack is chosen.
            if (patternCanLevel.Count <= 0)
            {
                Debugger.Assert(false, "PattenCanLevel.Count is zero");
                patternIndex = UnityEngine.Random.Range(0, DataContainer<Root>.Data.pack.levels.Count);
            }
            else
            {
                patternIndex = patternCanLevel[UnityEngine.Random.Range(0, patternCanLevel.Count)];
            }

            // Each new index is stored once in the saved usage record and taken out of the
            // candidates, so it is not picked again until SetLevelData resets the record.
            if (DataContainer<Root>.Data.gameData.record.patternUsedLevel.Contains(patternIndex) == false)
            {
                patternCanLevel.Remove(patternIndex);
                DataContainer<Root>.Data.gameData.record.patternUsedLevel.Add(patternIndex);
                DataContainer<Root>.Data.gameData.SaveContext();
            }
        }

        LevelData levelData = DataContainer<Root>.Data.pack.levels[patternIndex];

        // Columns whose pattern entry is 0; one of them, chosen at random, will hold the ball-add
        // block.
        List<int> idxs = new List<int>();
        for (int i = 0; i < width; i++)
        {
            if (levelData.blockInfo[i + (width * patternMakeLineCount)] == 0)
            {
                idxs.Add(i);
            }
        }
        // Stays at column 0 when the row has no free entry.
        int ballAddIndex = 0;
        if (idxs.Count > 0)
            ballAddIndex = idxs[UnityEngine.Random.Range(0, idxs.Count)];
        else
        {
            PriveLio.Diagnostics.Debugger.Assert(false, "BallAddIndex.count is zero");
        }

        for (int j = 0; j < width; j++)
        {
            tileData.type = 0;
            tileData.life = life;
            if (isStrike)
            {
                tileData.type = 6;
            }
            else
            {
                // Type 4 maps to the BallAddBlock prefab in CreateBlock, so each non-strike row
                // gets exactly one ball-add block.
                if (j == ballAddIndex)
                {
                    tileData.type = 4;
                }
                else
                {
                    idxs.Clear();
                    float total = 0f;
                    // A pattern entry of 1 limits the draw to blockProbs indices 1, 2 and 4; any
                    // other entry draws from indices 0, 3, 5 and 6.
                    if (levelData.blockInfo[j + (width * patternMakeLineCount)] == 1)
                    {
                        idxs.Add(1);
                        idxs.Add(2);
                        idxs.Add(4);
                    }
                    else
                    {
                        idxs.Add(0);
                        idxs.Add(3);
                        idxs.Add(5);
                        idxs.Add(6);
                    }
                    for (int i = 0; i < idxs.Count; i++)
                    {
                        total += blockProbs[idxs[i]];
                    }
                    // Weighted pick: r is uniform in [0, total), and each candidate's weight is
                    // taken away until r falls below 1. Example: weights 10, 20 and 5 with r =
                    // 25.3 give 15.3 and then -4.7, so the second candidate is used.
                    float r = (float)(random.NextDouble()) * total;
                    for (int i = 0; i < idxs.Count; i++)
                    {
                        r -= blockProbs[idxs[i]];
                        if (r < 1f)
                        {
                            tileData.type = (int)blockTypes[idxs[i]];
                            break;
                        }
                    }
                }

                // Type 1 doubles the block's life.
                if (tileData.type == 1)
                {
                    tileData.life *= 2;
                }
                else if (tileData.type == 2)
                {
                    // Range(1, 11) returns 1 to 10, so 2 in 10 type-2 blocks become type 3
                    // (ColumnHitBlock instead of RowHitBlock).
                    int r = UnityEngine.Random.Range(1, 11);
                    if (r <= 2)
                    {
                        tileData.type = 3;
                    }
                }
            }

            // Slots 56..62 are row 8, the spawn row; MoveBlocks then shifts every block, including
            // this row.
            block = CreateBlock(j + 56, tileData);
            if (block != null)
            {
                // RemoveBlock leaves entries in blocks, so a pooled object handed out again may
                // already be in the list.
                if (!blocks.Contains(block))
                {
                    blocks.Add(block);
                }

                int idx = 56 + j;
                blockSlots[idx].Block = block;
            }
        }

        // Both counters go up once per row; makeLineCount raises future life and
        // patternMakeLineCount moves through the pattern.
        makeLineCount++;
        patternMakeLineCount++;
        // Refreshes the sprite of every tracked block, not only the new row.
        for (int i = 0; i < blocks.Count; i++)
        {
            blocks[i].SetSprite();
        }


        isStrike = false;
    }

    /// <summary>
    /// Takes a pooled prefab for the tile type, places it at column index % 7 and row index / 7
    /// under blockParent, and passes it the tile data. A type not listed leaves both g and cBlock
    /// null.
    /// </summary>
    CBlock CreateBlock(int index, TileData tileData)
    {

        GameObject g = null;
        CBlock cBlock = null;
        switch (tileData.type)
        {
            case -1:
                g = ObjectPoolManager.Instance.GetObject("EmptyBlock");
                cBlock = g.GetComponent<EmptyBlock>();
                break;
            case 0:
                g = ObjectPoolManager.Instance.GetObject("BoxBlock");
                cBlock = g.GetComponent<BoxBlock>();
                break;
            case 1:
                g = ObjectPoolManager.Instance.GetObject("BoxBlock");
                cBlock = g.GetComponent<BoxBlock>();
                break;
            case 2:
                g = ObjectPoolManager.Instance.GetObject("RowHitBlock");
                cBlock = g.GetComponent<RowHitBlock>();
                break;
            case 3:
                g = ObjectPoolManager.Instance.GetObject("ColumnHitBlock");
                cBlock = g.GetComponent<ColumnHitBlock>();
                break;
            case 4:
                g = ObjectPoolManager.Instance.GetObject("BallAddBlock");
                cBlock = g.GetComponent<BallAddBlock>();
                break;
            case 5:
                g = ObjectPoolManager.Instance.GetObject("BoosterBlock");
                cBlock = g.GetComponent<BoosterBlock>();
                break;
            case 6:
                g = ObjectPoolManager.Instance.GetObject("CoinAddBlock");
                cBlock = g.GetComponent<CoinAddBlock>();
                break;

            // Types 7 and 8 both use the GhostBlock prefab.
            case 7:
            case 8:

                g = ObjectPoolManager.Instance.GetObject("GhostBlock");
                cBlock = g.GetComponent<GhostBlock>();
                break;
        }

        int x = 0;
        int y = 0;
        if (g != null)
        {
            // Example: index 58 gives x = 2 and y = 8.
            x = index % width;
            y = index / width;
            g.transform.parent = blockParent;
        }
        if (cBlock != null)
        {
            cBlock.SetLayer();
            cBlock.SetInfo(tileData);
            cBlock.Init(camera.orthographicSize, index, x, y);
        }

        AddRemoveBlocks(cBlock);

        return cBlock;
    }
    /// <summary>
    /// Launches every ball along the given direction, one after another, then hands off to
    /// fast-forward. The parameter is a direction vector, from GetDirection or the joystick, not a
    /// position.
    /// </summary>
    IEnumerator CoMoveBall(Vector3 mousePos)
    {
        warning.SetActive(false);
        if (tutorialHandler.IsTutorial)
        {
            tutorialHandler.HideTutorial();
        }

        // Three fixed-update waits between launches spread the balls out along the path; each
        // launch adds to moveballCount, which StopBall counts back down.
        for (int i = 0; i < ballList.Count; i++)
        {
            ballList[i].Move(mousePos);
            moveballCount++;
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }

        fastForwardHandler.StartFastForword();
        boosterHandler.ReleaseBoosterBallEffect();
        // If no ball has stopped yet, no new launch point exists, so the shooter is hidden until
        // StopBall sets one.
        if (!HasEndPoint)
            shooterHandler.Hide();

        moveBallCoroutine = null;
    }

    /// <summary>
    /// Sends the count to listeners and moves the count label just above EndPoint.
    /// </summary>
    void UpdateBallCount(int count, int bonusCount)
    {
        if (OnUpdateBallCount != null)
        {
            OnUpdateBallCount(count, bonusCount);
        }
        ballTextTrans.position = new Vector3(EndPoint.x - 0.01f, EndPoint.y + 0.15f, 100f);
    }

    /// <summary>
    /// Starts the end-of-turn check after an optional delay: 0 after a normal turn, 0.5 s after the
    /// hammer or a revival.
    /// </summary>
    void CheckGameState(float delay = 0f)
    {
        StartCoroutine(CoCheckGameState(delay));
    }

    IEnumerator CoCheckGameState(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        warning.SetActive(false);
        // Reaching goalScore clears the level before any block height is looked at.
        if (goalScore <= scoreHandler.CurrentScore)
        {
            State = STATE.GAMECLEAR;
            StartCoroutine(CoGameClear());
        }
        else
        {
            // Any tracked block at height 0 or lower ends the game; one at height 1 plays the
            // warning sound and shows the warning. The loop stops at the first game-over block.
            for (int i = 0; i < removeBlocks.Count; i++)
            {
                if (removeBlocks[i].Height <= 0)
                {
                    State = STATE.GAMEOVER;

                    if (OnGameResult != null)
                    {
                        OnGameResult(false, scoreHandler.TotalScore, canRevival);
                    }

                    break;
                }
                else if (removeBlocks[i].Height <= 1)
                {
                    APSound.Play("warning", false);
                    warning.SetActive(true);
                }
            }

            // Only a game that goes on is saved and given back to input.
            if (State != STATE.GAMEOVER)
            {
                SaveData();
                State = STATE.CAN_INPUT;
            }
        }
    }

    /// <summary>
    /// Waits for the score animation to finish, shows the praise text, then removes the remaining
    /// blocks row by row before reporting a win.
    /// </summary>
    IEnumerator CoGameClear()
    {
        while (scoreHandler.IsProcessing)
        {
            yield return new WaitForEndOfFrame();
        }

        APSound.Play("clear");

        PraisePhrase phrase = ObjectPoolManager.Instance.GetObject<PraisePhrase>("GoodText");
        phrase.Show(3);
        phrase.transform.localPosition = new Vector3(0, 0.45f, 10f);

        yield return new WaitForSeconds(1f);

        int removeCount = 0;
        // Stops 7 short of the 63 slots, so rows 0 to 7 are cleared and the spawn row is skipped.
        for (int i = 0; i < blockSlots.Count - 7; i++)
        {
            if (blockSlots[i].Block != null)
            {
                blockSlots[i].Block.RemoveBlock(false);
                removeCount++;
            }

            // After each full row of 7 slots that removed at least one block, waits 0.2 s, so
            // empty rows add no delay.
            if ((i + 1) % 7 == 0 && removeCount > 0)
            {
                removeCount = 0;
                yield return new WaitForSeconds(0.2f);
            }
        }
        yield return new WaitForSeconds(0.5f);

        if (OnGameResult != null)
        {
            OnGameResult(true, scoreHandler.TotalScore, canRevival);
        }
    }

    /// <summary>
    /// Writes the board and the turn state to the record and saves it; CheckGameState calls this
    /// each time play goes on.
    /// </summary>
    void SaveData()
    {
        DataContainer<Root>.Data.gameData.record.savedBlocks.Clear();
        for (int i = 0; i < blockSlots.Count; i++)
        {
            // Blocks already marked IsRemove are left out so a resumed game does not bring them
            // back.
            if (blockSlots[i].Block != null
                && !blockSlots[i].Block.IsRemove)
            {
                // LoadGame turns each entry's y * width + x back into the slot index.
                DataContainer<Root>.Data.gameData.record.savedBlocks.Add(new TileData((int)blockSlots[i].Block.TT, blockSlots[i].Block.Life, blockSlots[i].Block.X, blockSlots[i].Block.Height));
            }
        }

        DataContainer<Root>.Data.gameData.record.makeLineCount = makeLineCount;
        DataContainer<Root>.Data.gameData.record.useVideoBooster = boosterHandler.useVideoBooster;
        DataContainer<Root>.Data.gameData.record.boosterCount = boosterHandler.currentCount;
        DataContainer<Root>.Data.gameData.record.currentScore = scoreHandler.CurrentScore;
        DataContainer<Root>.Data.gameData.record.totalScore = scoreHandler.TotalScore;
        DataContainer<Root>.Data.gameData.record.ballCount = ballList.Count;
        DataContainer<Root>.Data.gameData.record.ballPosX = EndPoint.x;
        DataContainer<Root>.Data.gameData.record.ballPosY = EndPoint.y;
        DataContainer<Root>.Data.gameData.record.canRevival = canRevival;
        DataContainer<Root>.Data.gameData.record.hammerUseCount = hammerUseCount;
        DataContainer<Root>.Data.gameData.record.gainCoinCount = gainCoinCount;
        DataContainer<Root>.Data.gameData.record.currentLevel = currentLevel;
        DataContainer<Root>.Data.gameData.record.patternIndex = patternIndex;
        DataContainer<Root>.Data.gameData.record.patternMakeLineCount = patternMakeLineCount;
        DataContainer<Root>.Data.gameData.SaveContext();
    }

    /// <summary>
    /// Ends the run in the record. A clear keeps the hammer count, boosters and total score and
    /// moves to the next level; a failure resets those and the win streak.
    /// </summary>
    public void ClearSaveData(bool isClear)
    {
        DataContainer<Root>.Data.gameData.record.savedBlocks.Clear();
        DataContainer<Root>.Data.gameData.record.currentScore = 0;
        DataContainer<Root>.Data.gameData.record.ballPosX = 0;
        DataContainer<Root>.Data.gameData.record.ballPosY = 0;
        DataContainer<Root>.Data.gameData.record.makeLineCount = 0;
        // Each new game starts with revival available again.
        DataContainer<Root>.Data.gameData.record.canRevival = true;

        if (DataContainer<Root>.Data.gameData.record.bestScore < scoreHandler.TotalScore)
        {
            DataContainer<Root>.Data.gameData.record.bestScore = scoreHandler.TotalScore;
        }

        if (isClear)
        {
            DataContainer<Root>.Data.gameData.record.hammerUseCount = hammerUseCount;
            DataContainer<Root>.Data.gameData.record.boosterCount = boosterHandler.currentCount;
            DataContainer<Root>.Data.gameData.record.totalScore = scoreHandler.TotalScore;

            currentLevel++;
            DataContainer<Root>.Data.gameData.record.currentLevel = currentLevel;
            DataContainer<Root>.Data.gameData.record.continueousClear++;
            DataContainer<Root>.Data.gameData.record.continueousFail = 0;
        }
        else
        {
            DataContainer<Root>.Data.gameData.record.hammerUseCount = 0;
            DataContainer<Root>.Data.gameData.record.useVideoBooster = false;
            DataContainer<Root>.Data.gameData.record.boosterCount = 0;
            DataContainer<Root>.Data.gameData.record.totalScore = 0;
            DataContainer<Root>.Data.gameData.record.continueousClear = 0;
            DataContainer<Root>.Data.gameData.record.continueousFail++;
            DataContainer<Root>.Data.gameData.record.gainCoinCount = 0;
        }

        // Uses the level after any increment. Example: clearing level 3 sets level 4, so the next
        // game starts with 8 balls.
        int ballCount = CalcBallCount();
        DataContainer<Root>.Data.gameData.record.startBallCount = ballCount;
        DataContainer<Root>.Data.gameData.record.ballCount = ballCount;

        // If the current pattern is used up, the next game is given a fresh pattern index and
        // starts at its first row.
        if ((DataContainer<Root>.Data.pack.levels[patternIndex].blockInfo.Count / width) <= patternMakeLineCount)
        {
            if (patternCanLevel.Count <= 0)
            {
                SetLevelData();
            }
            DataContainer<Root>.Data.gameData.record.patternIndex = patternCanLevel[UnityEngine.Random.Range(0, patternCanLevel.Count)];
            DataContainer<Root>.Data.gameData.record.patternMakeLineCount = 0;
        }

        DataContainer<Root>.Data.gameData.SaveContext();
    }

    /// <summary>
    /// Moves every live block down one step; the rows' new heights feed the game-over and warning
    /// checks.
    /// </summary>
    void MoveBlocks()
    {
        for (int i = 0; i < blockSlots.Count; i++)
        {
            if (blockSlots[i].Block != null
                && !blockSlots[i].Block.IsRemove)
            {
                blockSlots[i].Block.MoveDown();
            }
        }
    }

    /// <summary>
    /// Turns the gathered bonus items into real balls that fly to EndPoint, returns the items to
    /// the pool, and shows how many were added.
    /// </summary>
    void AddBonusBall()
    {
        if (ballItems.Count <= 0) return;

        GameObject g = null;
        Ball ball = null;
        for (int i = 0; i < ballItems.Count; i++)
        {
            g = ObjectPoolManager.Instance.GetObject("Ball");
            g.transform.parent = ballParent;
            g.transform.position = ballItems[i].transform.position;
            ball = g.GetComponent<Ball>();
            ball.Init(camera.orthographicSize);
            balls.Add(g, ball);
            ballList.Add(ball);
            // These balls are not counted in moveballCount, so their flight never ends the turn.
            ball.MoveToEndPoint(EndPoint, null);
            ObjectPoolManager.Instance.Release(ballItems[i].gameObject);
        }

        AddBallEffect addBallEffect = ObjectPoolManager.Instance.GetObject<AddBallEffect>("AddBallEffect");
        addBallEffect.transform.position = new Vector3(EndPoint.x, EndPoint.y + 0.5f, EndPoint.z);
        addBallEffect.Show(ballItems.Count);

        ballItems.Clear();
    }

    /// <summary>
    /// Aims from joystick degrees with no clamping, unlike GetDirection. Example: 90 degrees gives
    /// a guide line straight up from EndPoint.
    /// </summary>
    public void MoveAsJoystick(float degree)
    {
        if (State == STATE.CAN_INPUT)
        {
            Vector3 p = new Vector3(EndPoint.x + Mathf.Cos(degree / 180f * Mathf.PI), EndPoint.y + Mathf.Sin(degree / 180f * Mathf.PI), 0f);
            Vector3 normal = p - EndPoint;
            guideLine.Release();
            if (guideLine.IsGoldenAim)
                guideLine.UpdateGuideLineGoldenAim(EndPoint, normal);
            else
                guideLine.UpdateGuideLine(EndPoint, normal);
        }
    }

    /// <summary>
    /// Joystick release does what a mouse release does in OnMouseOver, then turns the board
    /// collider back on.
    /// </summary>
    public void MoveAsJoystickUp(float degree)
    {
        if (State == STATE.CAN_INPUT)
        {
            State = STATE.MOVE_BALL;
            HasEndPoint = false;
            Vector3 p = new Vector3(EndPoint.x + Mathf.Cos(degree / 180f * Mathf.PI), EndPoint.y + Mathf.Sin(degree / 180f * Mathf.PI), 0f);
            Vector3 normal = p - EndPoint;
            moveBallCoroutine = StartCoroutine(CoMoveBall(normal));
            guideLine.Release();
            boxCollider2D.enabled = true;
        }
    }

    /// <summary>
    /// Turns off the board collider so OnMouseOver stops reacting while the joystick is held.
    /// </summary>
    public void JoystickDown()
    {
        boxCollider2D.enabled = false;
    }

    public void JoystickExit()
    {
        guideLine.Release();
        boxCollider2D.enabled = true;
    }

    /// <summary>
    /// Balls at the start of a level, by the same bands as CalcBlockLife except levels 1 to 15 get
    /// level + 4 and 16 to 20 get 20. Example: level 10 gives 14.
    /// </summary>
    int CalcBallCount()
    {
        int maxBallCount = 10;
        if (currentLevel >= 1 && currentLevel <= 15)
            maxBallCount = currentLevel + 4;
        else if (currentLevel >= 16 && currentLevel <= 20)
            maxBallCount = 20;
        else if (currentLevel >= 21 && currentLevel <= 40)
            maxBallCount = 25;
        else if (currentLevel >= 41 && currentLevel <= 60)
            maxBallCount = 30;
        else if (currentLevel >= 61 && currentLevel <= 80)
            maxBallCount = 35;
        else if (currentLevel >= 81 && currentLevel <= 100)
            maxBallCount = 40;
        else if (currentLevel >= 101 && currentLevel <= 120)
            maxBallCount = 50;
        else if (currentLevel >= 121 && currentLevel <= 230)
            maxBallCount = 60;
        else if (currentLevel >= 231 && currentLevel <= 340)
            maxBallCount = 70;
        else if (currentLevel >= 341 && currentLevel <= 450)
            maxBallCount = 80;
        else if (currentLevel >= 451 && currentLevel <= 560)
            maxBallCount = 90;
        else if (currentLevel >= 561)
            maxBallCount = 100;

        return maxBallCount;
    }

    /// <summary>
    /// Fresh board: creates the starting balls at the launcher, takes EndPoint from them, then
    /// spawns and lowers the first row.
    /// </summary>
    void NewGame()
    {
        GameObject g = null;
        Ball ball = null;
        int maxBallCount = CalcBallCount();

        for (int i = 0; i < maxBallCount; i++)
        {
            g = ObjectPoolManager.Instance.GetObject("Ball");
            g.transform.parent = ballParent;
            g.transform.localPosition = new Vector3(0f, -0.04f, 0f);
            ball = g.GetComponent<Ball>();
            ball.Init(camera.orthographicSize);
            balls.Add(g, ball);
            ballList.Add(ball);
        }
        // g is the last ball created, and all balls share the same local position, so its world
        // position becomes EndPoint.
        if (balls.ContainsKey(g))
        {
            EndPoint = new Vector3(balls[g].GetTransform.position.x, balls[g].GetTransform.position.y, balls[g].GetTransform.position.z);
        }

        CreateNewLineByData();
        MoveBlocks();
    }

    /// <summary>
    /// Resumed board: restores the row counter and end point, recreates the saved number of balls
    /// there, and puts each saved block back in its slot. Blocks are not moved, since the saved
    /// heights already include earlier moves.
    /// </summary>
    void LoadGame()
    {
        makeLineCount = DataContainer<Root>.Data.gameData.record.makeLineCount;
        EndPoint = new Vector3(DataContainer<Root>.Data.gameData.record.ballPosX, DataContainer<Root>.Data.gameData.record.ballPosY, 99f);

        GameObject g = null;
        Ball ball = null;
        for (int i = 0; i < DataContainer<Root>.Data.gameData.record.ballCount; i++)
        {
            g = ObjectPoolManager.Instance.GetObject("Ball");
            g.transform.parent = ballParent;
            g.transform.position = EndPoint;
            ball = g.GetComponent<Ball>();
            ball.Init(camera.orthographicSize);
            balls.Add(g, ball);
            ballList.Add(ball);
        }

        CBlock block = null;
        for (int i = 0; i < DataContainer<Root>.Data.gameData.record.savedBlocks.Count; i++)
        {
            // Rebuilds the slot index from the saved row and column, the reverse of CreateBlock's
            // split.
            int idx = DataContainer<Root>.Data.gameData.record.savedBlocks[i].y * width + DataContainer<Root>.Data.gameData.record.savedBlocks[i].x;
            block = CreateBlock(idx, DataContainer<Root>.Data.gameData.record.savedBlocks[i]);
            if (block != null)
            {
                if (!blocks.Contains(block))
                {
                    blocks.Add(block);
                }

                int blockindex = idx;
                blockSlots[blockindex].Block = block;

            }
        }
    }

    /// <summary>
    /// Picks the weight table by level tier (Datas[0] for level 1, Datas[1] for 2 to 6, Datas[2]
    /// from 7), then shifts weights by the win or loss streak.
    /// </summary>
    void SetBlockProbByData()
    {
        // Index i here matches blockProbs[i] and the candidate index lists in CreateNewLineByData.
        blockTypes = new TileType[] { TileType.NONE, TileType.NORMAL, TileType.NORMALX2, TileType.BOOSTER, TileType.GO, TileType.ROWHIT, TileType.COINADD };

        if (currentLevel == 1)
        {
            blockProbs = new float[]{
            levelManager.Datas[0].EmptyBlock,
            levelManager.Datas[0].BoxBlock,
            levelManager.Datas[0].Lifex2Block,
            levelManager.Datas[0].BoosterBlock,
            levelManager.Datas[0].GhostBlock,
            levelManager.Datas[0].RazerBlock,
            levelManager.Datas[0].CoinBlock};
        }
        else if (currentLevel >= 2 && currentLevel <= 6)
        {
            blockProbs = new float[]{
            levelManager.Datas[1].EmptyBlock,
            levelManager.Datas[1].BoxBlock,
            levelManager.Datas[1].Lifex2Block,
            levelManager.Datas[1].BoosterBlock,
            levelManager.Datas[1].GhostBlock,
            levelManager.Datas[1].RazerBlock,
            levelManager.Datas[1].CoinBlock};
        }
        else
        {
            blockProbs = new float[]{
            levelManager.Datas[2].EmptyBlock,
            levelManager.Datas[2].BoxBlock,
            levelManager.Datas[2].Lifex2Block,
            levelManager.Datas[2].BoosterBlock,
            levelManager.Datas[2].GhostBlock,
            levelManager.Datas[2].RazerBlock,
            levelManager.Datas[2].CoinBlock};
        }

        // A win streak moves weight from normal to double-life blocks, based on Datas[1] in every
        // tier. Example: a streak of 2 gives Lifex2Block + 6 and BoxBlock - 6, floored at 0.
        if (DataContainer<Root>.Data.gameData.record.continueousClear > 0)
        {
            blockProbs[2] = levelManager.Datas[1].Lifex2Block + DataContainer<Root>.Data.gameData.record.continueousClear * 3;
            blockProbs[1] = levelManager.Datas[1].BoxBlock - DataContainer<Root>.Data.gameData.record.continueousClear * 3;
            if (blockProbs[1] <= 0f) blockProbs[1] = 0f;
        }
        else
        {
            // Two to four losses in a row favour plain boxes over double-life ones by 2; a single
            // loss changes nothing.
            if (DataContainer<Root>.Data.gameData.record.continueousFail >= 2 && DataContainer<Root>.Data.gameData.record.continueousFail <= 4)
            {
                blockProbs[1] = levelManager.Datas[1].BoxBlock + 2f;
                blockProbs[2] = levelManager.Datas[1].Lifex2Block - 2f;
                if (blockProbs[2] <= 0f) blockProbs[2] = 0f;
            }
            else if (DataContainer<Root>.Data.gameData.record.continueousFail >= 5)
            {
                // At 5, 10, 15… losses, empty cells drop by 4 while booster and laser weights rise
                // by 2; other counts from 5 up shift 3 from double-life to plain boxes.
                if (DataContainer<Root>.Data.gameData.record.continueousFail % 5 == 0)
                {
                    blockProbs[0] = levelManager.Datas[1].EmptyBlock - 4f;
                    if (blockProbs[0] <= 0f) blockProbs[0] = 0f;
                    blockProbs[3] = levelManager.Datas[1].BoosterBlock + 2f;
                    blockProbs[5] = levelManager.Datas[1].RazerBlock + 2f;
                }
                else
                {
                    blockProbs[1] = levelManager.Datas[1].BoxBlock + 3f;
                    blockProbs[2] = levelManager.Datas[1].Lifex2Block - 3f;
                    if (blockProbs[2] <= 0f) blockProbs[2] = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Sets up a level. It resets the turn state, builds 63 empty slots, reads progress from the
    /// record, and fills the board before the score, tutorial, booster and shooter are set up.
    /// SetLevelData and SetBlockProbByData rely on currentLevel and the pattern fields restored
    /// above them.
    /// </summary>
    public void Init()
    {
        Time.timeScale = 1f;

        gameStart.SetActive(false);
        APSound.Play("start");


        // A camera narrower than this aspect shrinks the whole board by aspect / min.
        float min = 0.5633803f;
        if (camera.aspect < min)
        {
            myTransform.localScale = Vector3.one * (camera.aspect / min);
        }

        // Block-type draws use their own System.Random, seeded from another generator.
        System.Random r = new System.Random();
        random = new System.Random(r.Next());

        moveballCount = 0;
        returnedballCount = 0;
        makeLineCount = 0;
        HasEndPoint = false;
        isStrike = false;
        EndPoint = Vector3.zero;

        guideLine.Init();

        State = STATE.CAN_INPUT;
        boxCollider2D.enabled = true;
        warning.SetActive(false);

        joystickHandler.Init();

        if (moveBallCoroutine != null)
            StopCoroutine(moveBallCoroutine);
        moveBallCoroutine = null;

        fastForwardHandler.Init();

        shooterHandler.SetScale(camera.orthographicSize);

        // Slots are added, not replaced, so Release must run before Init is called again, or the
        // list grows past 63.
        for (int i = 0; i < 63; i++)
        {
            blockSlots.Add(new BlockSlot());
        }

        amountCoinInTurn = 0;

        canRevival = DataContainer<Root>.Data.gameData.record.canRevival;
        hammerUseCount = DataContainer<Root>.Data.gameData.record.hammerUseCount;
        gainCoinCount = DataContainer<Root>.Data.gameData.record.gainCoinCount;
        currentLevel = DataContainer<Root>.Data.gameData.record.currentLevel;
        patternMakeLineCount = DataContainer<Root>.Data.gameData.record.patternMakeLineCount;
        patternIndex = DataContainer<Root>.Data.gameData.record.patternIndex;
        // Example: level 3 needs 345 points.
        goalScore = (currentLevel - 1) * 115 + 115;


        // Shows the price for the next hammer use: 100 plus 50 per use so far.
        textHammerCost.text = string.Format("{0}", hammerUseCount * 50 + 100);

        startBallCount = DataContainer<Root>.Data.gameData.record.startBallCount;

        SetLevelData();
        // Must run before SetBlockProbByData, which reads levelManager.Datas.
        levelManager.Init();
        SetBlockProbByData();
        // Saved blocks mean a game in progress, which is rebuilt as it was.
        if (DataContainer<Root>.Data.gameData.record.savedBlocks.Count <= 0)
        {
            NewGame();
        }
        else
        {
            LoadGame();
        }

        scoreHandler.Init(goalScore, DataContainer<Root>.Data.gameData.record.currentScore, DataContainer<Root>.Data.gameData.record.totalScore);

        tutorialHandler.CheckTutorial(currentLevel);

        if (!tutorialHandler.IsTutorial)
        {
            gameStart.SetActive(true);
        }

        boosterHandler.Init();
        shooterHandler.Init(EndPoint);


        UpdateBallCount(ballList.Count, 0);
    }

    /// <summary>
    /// Stops a running launch and returns balls, bonus items and every tracked block to the pool,
    /// then empties all collections so Init can rebuild.
    /// </summary>
    public void Release()
    {
        if (moveBallCoroutine != null)
            StopCoroutine(moveBallCoroutine);
        fastForwardHandler.ReleaseFastForward();

        for (int i = 0; i < ballItems.Count; i++)
            ObjectPoolManager.Instance.Release(ballItems[i].gameObject);
        for (int i = 0; i < blocks.Count; i++)
            ObjectPoolManager.Instance.Release(blocks[i].gameObject);
        for (int i = 0; i < ballList.Count; i++)
            ObjectPoolManager.Instance.Release(ballList[i].gameObject);
        // Nulls each slot before the list is cleared.
        for (int i = 0; i < blockSlots.Count; i++)
        {
            blockSlots[i] = null;
        }

        removeBlocks.Clear();
        blocks.Clear();
        balls.Clear();
        ballList.Clear();
        ballItems.Clear();
        blockSlots.Clear();
    }

    /// <summary>
    /// The block in the grid slot at column x, row y, or null.
    /// </summary>
    public CBlock GetBlock(int x, int y)
    {
        CBlock returnBlock = null;
        int ix = y * width + x;
        // Returns null for coordinates outside the 63 slots.
        if (ix < 0 || ix >= blockSlots.Count) return returnBlock;
        returnBlock = blockSlots[ix].Block;
        return returnBlock;
    }

    /// <summary>
    /// Returns the block to the pool and frees its slot at Height * width + X. Score is granted
    /// only for tracked blocks, only when isGetScore is true, and only if other tracked blocks
    /// remain after this one.
    /// </summary>
    public void RemoveBlock(CBlock cBlock, bool isGetScore = true)
    {
        ObjectPoolManager.Instance.Release(cBlock.gameObject);
        if (removeBlocks.Contains(cBlock))
        {
            removeBlocks.Remove(cBlock);
            if (removeBlocks.Count > 0 && isGetScore)
                scoreHandler.UpdateScore(cBlock.myTransform.position);
        }

        int blockIndex = cBlock.Height * width + cBlock.X;
        blockSlots[blockIndex].Block = null;
    }

    /// <summary>
    /// Ends a shot early: remaining launches are cancelled, moving balls are stopped and sent to
    /// EndPoint, and the rest fly there without a callback.
    /// </summary>
    public void StopAllBall()
    {
        APSound.Play("btn");
        HasEndPoint = true;
        if (moveBallCoroutine != null)
        {
            StopCoroutine(moveBallCoroutine);
            moveBallCoroutine = null;
        }
        // Only moving balls go through StopBall, so only they reduce moveballCount and can finish
        // the turn.
        for (int i = 0; i < ballList.Count; i++)
        {
            if (ballList[i].IsMove)
                StopBall(ballList[i].gameObject, true);
            else
            {
                ballList[i].MoveToEndPoint(EndPoint, null);
            }
        }
    }

    /// <summary>
    /// Handles one ball stopping. The first stop after a launch sets EndPoint where it lands; later
    /// stops fly back to it. Each path counts the ball as returned and hides it, and the last one
    /// starts CoStopBall.
    /// </summary>
    public void StopBall(GameObject g, bool isAll = false)
    {
        if (isAll)
        {
            // When stopping all, the ball halts where it is and returns to EndPoint; the counters
            // change only when it arrives.
            balls[g].StopInPlace();
            balls[g].MoveToEndPoint(EndPoint, () =>
            {
                moveballCount--;
                returnedballCount++;
                balls[g].SetVisible(false);
                UpdateBallCount(returnedballCount, 0);
                if (moveballCount <= 0)
                {
                    StartCoroutine(CoStopBall());
                }
            });
        }
        else
        {
            balls[g].Stop();
            if (HasEndPoint)
            {
                balls[g].MoveToEndPoint(EndPoint, () =>
                {
                    moveballCount--;
                    returnedballCount++;
                    balls[g].SetVisible(false);
                    UpdateBallCount(returnedballCount, 0);
                    if (moveballCount <= 0)
                    {
                        StartCoroutine(CoStopBall());
                    }
                });
            }
            else
            {
                // First ball to stop: its position becomes the new EndPoint and the shooter moves
                // there at once.
                moveballCount--;
                returnedballCount++;
                EndPoint = new Vector3(balls[g].GetTransform.position.x, balls[g].GetTransform.position.y, balls[g].GetTransform.position.z);
                HasEndPoint = true;
                UpdateBallCount(returnedballCount, 0);
                shooterHandler.Init(EndPoint);
                balls[g].SetVisible(false);
                if (moveballCount <= 0)
                {
                    StartCoroutine(CoStopBall());
                }

            }
        }
    }

    /// <summary>
    /// Spawns a bonus-ball item at pos, sends it toward EndPoint and keeps it in ballItems for
    /// AddBonusBall at the end of the turn.
    /// </summary>
    public void CreateBallItem(Vector3 pos)
    {
        BallItem b = ObjectPoolManager.Instance.GetObject<BallItem>("BallItem");
        b.Init();
        b.gameObject.transform.parent = myTransform;
        b.gameObject.transform.position = pos;
        if (b != null)
        {
            b.MoveAndChange(EndPoint);
            ballItems.Add(b);
        }
    }

    /// <summary>
    /// Finishes a turn: resets per-turn counters and effects, adds bonus balls, spawns and lowers a
    /// row unless the goal is reached, then checks the game state after 0.5 s.
    /// </summary>
    IEnumerator CoStopBall()
    {
        shooterHandler.Init(EndPoint);

        moveballCount = 0;
        returnedballCount = 0;

        amountCoinInTurn = 0;

        fastForwardHandler.ReleaseFastForward();
        boosterHandler.ReleaseBooster();

        scoreHandler.Reset();

        // Bonus balls are added first so the displayed count includes them.
        AddBonusBall();
        UpdateBallCount(ballList.Count, 0);

        // No new row is added once the goal score is reached; CheckGameState then goes to the
        // clear path.
        if (goalScore > scoreHandler.CurrentScore)
        {
            State = STATE.MOVE_BLOCK;

            CreateNewLineByData();
            // 블럭들을 한칸씩 움직인다.
            MoveBlocks();

        }


        yield return new WaitForSeconds(0.5f);

        if (tutorialHandler.IsTutorial)
        {
            tutorialHandler.NextTutorial();
        }

        // This is what returns the state to CAN_INPUT, or sets GAMEOVER or GAMECLEAR.
        CheckGameState(0f);

        joystickHandler.Reset();
        Time.timeScale = 1f;

        yield return null;
    }

    /// <summary>
    /// Clears the lowest row that holds any tracked block, skipping the types CanRemoveBlock leaves
    /// out, and shows a fire-line effect there.
    /// </summary>
    void RemoveLowerLine()
    {
        if (removeBlocks.Count <= 0) return;

        APSound.Play("itembomb");

        // The effect ends up at the last block removed; if none was removed, it uses the first
        // tracked block's position.
        Vector3 pos = removeBlocks[0].myTransform.position;
        int minHeight = removeBlocks[0].Height;
        for (int i = 1; i < removeBlocks.Count; i++)
        {
            if (minHeight > removeBlocks[i].Height)
            {
                minHeight = removeBlocks[i].Height;
            }
        }

        CBlock block = null;
        for (int i = 0; i < width; i++)
        {
            int blockIndex = minHeight * width + i;
            block = Alpha.Singleton<GameManager>.Instance.blockSlots[blockIndex].Block;
            if (CanRemoveBlock(block))
            {
                pos = block.myTransform.position;
                block.RemoveBlock(false);
            }
        }

        GameObject g = ObjectPoolManager.Instance.GetObject("FireLine");
        if (g != null)
        {
            g.transform.position = pos;
            g.transform.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// True only for a live block that is not a pickup or line-hit type.
    /// </summary>
    bool CanRemoveBlock(CBlock cb)
    {
        if (cb == null) return false;
        if (cb.IsRemove == true) return false;
        if (cb.TT == TileType.BALLADD) return false;
        if (cb.TT == TileType.BOOSTER) return false;
        if (cb.TT == TileType.COLUMNHIT) return false;
        if (cb.TT == TileType.ROWHIT) return false;
        if (cb.TT == TileType.COINADD) return false;
        return true;
    }

    /// <summary>
    /// Spends coins to clear the lowest tracked row. Example: after two uses the price is 200. It
    /// does nothing during a tutorial, outside CAN_INPUT, or with no tracked blocks.
    /// </summary>
    public void OnClickHammer()
    {
        int neededCoin = hammerUseCount * 50 + 100;

        if (tutorialHandler.IsTutorial)
        {
            return;
        }

        if (State != STATE.CAN_INPUT)
        {
            return;
        }

        if (removeBlocks.Count <= 0)
        {
            return;
        }

        // 보유 코인이 망치 사용 비용에 미치지 못하면 구매 창 열어줌
        if (Wallet.GetItemCount("coin") < neededCoin)
        {
            // The popup callback refreshes the coin display when the store closes.
            APPopupManager.Show("StorePopup", APPageManager.CurrentPage, p =>
            {
                OnUpdateCoin();
            });

            return;
        }

        APSound.Play("btn");
        Wallet.Use("coin", neededCoin, "hammer");
        Wallet.Save();
        OnUpdateCoin();

        // Blocks input until CheckGameState, 0.5 s later, sets the next state.
        State = STATE.HAMMER;

        // 한줄 제거
        RemoveLowerLine();

        scoreHandler.Reset();

        // The price rises by 50 for the next use and the label shows it.
        hammerUseCount++;
        neededCoin = hammerUseCount * 50 + 100;
        textHammerCost.text = string.Format("{0}", neededCoin);

        CheckGameState(0.5f);
    }

    public void Revival()
    {
        StartCoroutine(CoRevival());
    }

    /// <summary>
    /// A one-time rescue: clears the three lowest tracked rows 0.2 s apart, then rechecks the game.
    /// canRevival stays false in the record until ClearSaveData resets it.
    /// </summary>
    IEnumerator CoRevival()
    {
        canRevival = false;
        State = STATE.REVIVAL;

        RemoveLowerLine();
        yield return new WaitForSeconds(0.2f);

        RemoveLowerLine();
        yield return new WaitForSeconds(0.2f);

        RemoveLowerLine();
        yield return new WaitForSeconds(0.2f);

        CheckGameState(0.5f);
    }

    /// <summary>
    /// Pauses each ball and the fast-forward handler; OnResumeGame undoes both.
    /// </summary>
    public void OnPuaseGame()
    {
        for (int i = 0; i < ballList.Count; i++)
            ballList[i].Pause();

        fastForwardHandler.Pause();
    }

    public void OnResumeGame()
    {
        for (int i = 0; i < ballList.Count; i++)
            ballList[i].Resume();

        fastForwardHandler.Resume();
    }
}
