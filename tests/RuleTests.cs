using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Alpha;
using Data;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;
using Record = Data.SaveData.Record;

/// <summary>
/// The rules the jobs rest on, each through the program as it joins itself: a chosen save record, the
/// example's typed commands, then the game's state (screen, GameManager, the saved record, the wallet).
/// </summary>
public class RuleTests
{
    readonly ITestOutputHelper o;
    public RuleTests(ITestOutputHelper o) { this.o = o; }

    const string Play = "call MainPage OnClickPlay";
    const TileType N = TileType.NORMAL;

    /// <summary>A saved level with this board and the balls resting at the launch spot (320, 256.5 px).</summary>
    static Record Board(int level, int balls, params TileData[] blocks)
    {
        Record r = NewRecord(level, balls, blocks);
        r.ballPosY = -3.115f;
        r.patternIndex = 6;
        return r;
    }

    static CBlock At(int x, int y) => Game.blockSlots[y * GameManager.width + x].Block;

    /// <summary>Shoots the balls straight up column 3 and waits for the turn to end.</summary>
    static string ShootUp(TestGame g, float wait = 4f) => g.Run("press 320 900", "release", "wait " + wait);

    static List<CBlock> Row(int y) => Enumerable.Range(0, 7).Select(x => At(x, y)).Where(b => b != null && b.TT != TileType.NONE).ToList();

    /// <summary>A new game's balls and first-row life by level band (1-15: level + 4 balls, life = level; 16-20: 20
    /// balls, life = level; then fixed steps); a double block gets twice the life.</summary>
    [Theory]
    [InlineData(3, 7, 3)]
    [InlineData(18, 20, 18)]
    [InlineData(30, 25, 25)]
    [InlineData(50, 30, 30)]
    [InlineData(70, 35, 35)]
    [InlineData(90, 40, 40)]
    [InlineData(110, 50, 50)]
    [InlineData(200, 60, 60)]
    [InlineData(300, 70, 70)]
    [InlineData(400, 80, 80)]
    [InlineData(500, 90, 90)]
    [InlineData(600, 100, 100)]
    public void NewGame_BallsAndFirstRowLife_FollowTheLevelBand(int level, int balls, int life)
    {
        using var g = new TestGame(NewRecord(level));
        o.WriteLine(g.Run(Play, "wait 1", "screen"));
        Assert.Equal(balls, Game.ballList.Count);
        List<CBlock> row = Row(7);
        Assert.Contains(row, b => b.TT == TileType.BALLADD);
        Assert.All(row, b => Assert.Equal(b.TT == TileType.NORMALX2 ? 2 * life : life, b.Life));
        CheckNoExceptions();
    }

    [Fact]
    public void NewRow_LifeGrowsByOnePerRowAlreadyMade()
    {
        Record r = Board(30, 1, Block(N, 99, 0, 6));
        r.makeLineCount = 4;
        using var g = new TestGame(r);
        g.Run(Play, "wait 1");
        ShootUp(g);
        List<CBlock> row = Row(7);
        Assert.NotEmpty(row);
        Assert.All(row, b => Assert.Equal(b.TT == TileType.NORMALX2 ? 58 : 29, b.Life));
        Assert.Equal(5, Saved.makeLineCount);
        CheckNoExceptions();
    }

    [Fact]
    public void NewGame_OnLevels1To6_UsesPatternLevelMinus1()
    {
        using var g = new TestGame(NewRecord(4));
        g.Run(Play, "wait 1");
        // levels/4.txt is pattern 3: its first row's 1 cells become blocks (N, N2 or ghost), its 0 cells the rest.
        List<int> pattern = JsonUtility.FromJson<LevelData>(File.ReadAllText(Path.Combine(g.DataPath, "Data/text/levels/4.txt"))).blockInfo;
        for (int x = 0; x < 7; x++)
        {
            CBlock b = At(x, 7);
            bool solid = b != null && (b.TT == N || b.TT == TileType.NORMALX2 || b.TT == TileType.GO);
            Assert.True(solid == (pattern[x] == 1), "column " + x);
        }
        ShootUp(g);
        Assert.Equal(3, Saved.patternIndex);
        CheckNoExceptions();
    }

    /// <summary>A resumed level whose pattern is used up draws the next one from its band's range, leaving out
    /// the patterns already used, and records it. All but the band's last pattern are marked used.</summary>
    [Theory]
    [InlineData(4, 3, 3)]
    [InlineData(10, 6, 29)]
    [InlineData(20, 6, 79)]
    [InlineData(60, 6, 139)]
    [InlineData(120, 6, 149)]
    public void UsedUpPattern_DrawsAnUnusedOneInTheBand_AndRecordsIt(int level, int first, int last)
    {
        Record r = Board(level, 1, Block(N, 99, 0, 6));
        r.patternIndex = 0;
        r.patternMakeLineCount = 3; // pattern 0 has 3 rows
        r.patternUsedLevel = Enumerable.Range(first, last - first).ToList();
        using var g = new TestGame(r);
        g.Run(Play, "wait 1");
        ShootUp(g);
        Assert.Equal(last, Saved.patternIndex);
        Assert.Equal(1, Saved.patternMakeLineCount);
        Assert.Equal(Enumerable.Range(first, last - first + 1), Saved.patternUsedLevel.OrderBy(i => i));
        CheckNoExceptions();
    }

    /// <summary>Starting a level clears the used-pattern record at 1-7, 16, 51 and 101, or when it holds the
    /// whole band (7-15 has 24 patterns); otherwise it is kept.</summary>
    [Theory]
    [InlineData(7, 3, false)]
    [InlineData(16, 3, false)]
    [InlineData(51, 3, false)]
    [InlineData(101, 3, false)]
    [InlineData(17, 3, true)]
    [InlineData(8, 24, false)]
    public void UsedPatternRecord_ResetsAtRangeStartsOrWhenFull(int level, int used, bool kept)
    {
        Record r = NewRecord(level);
        r.patternUsedLevel = Enumerable.Range(6, used).ToList();
        using var g = new TestGame(r);
        g.Run(Play, "wait 1");
        Assert.Equal(kept ? used : 0, Saved.patternUsedLevel.Count);
        CheckNoExceptions();
    }

    /// <summary>Row weights (empty, normal, x2, booster, ghost, row hit, coin) after the streaks: each clear moves
    /// 3 from normal to x2 (normal floored at 0); 2-4 fails move 2 from x2 to normal; from 5 fails every fifth
    /// cuts empty by 4 (floored) for +2 booster and row hit, the others move 3 from x2 to normal.</summary>
    [Theory]
    [InlineData(0, 1, 1, 88, 4, 0, 3)]
    [InlineData(3, 0, 1, 79, 13, 0, 3)]
    [InlineData(30, 0, 1, 0, 94, 0, 3)]
    [InlineData(0, 3, 1, 90, 2, 0, 3)]
    [InlineData(0, 10, 0, 88, 4, 2, 5)]
    [InlineData(0, 6, 1, 91, 1, 0, 3)]
    public void StreakWeights(int clears, int fails, float empty, float normal, float x2, float booster, float rowHit)
    {
        Record r = NewRecord(10);
        r.continueousClear = clears;
        r.continueousFail = fails;
        using var g = new TestGame(r);
        g.Run(Play, "wait 1");
        var probs = (float[])typeof(GameManager).GetField("blockProbs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game);
        Assert.Equal(new[] { empty, normal, x2, booster, 4f, rowHit, 0f }, probs);
        CheckNoExceptions();
    }

    /// <summary>A full booster shot at (3,2) takes out row 2 and column 3 above it: 11 loss-causing blocks in one
    /// turn score 10 each, 50 for the 5th, 70 for the 10th, and the 11th, the last on the board, nothing.</summary>
    [Fact]
    public void Score_10Each_50AtThe5th_70AtThe10th_NothingForTheLast()
    {
        var blocks = Enumerable.Range(0, 7).Select(x => Block(N, 1, x, 2)).Concat(Enumerable.Range(3, 4).Select(y => Block(N, 1, 3, y)));
        Record r = Board(10, 1, blocks.ToArray());
        r.boosterCount = 6;
        r.totalScore = 1000;
        using var g = new TestGame(r);
        g.Run(Play, "wait 1", "call BoosterHandler OnClickBooster", "press 320 900", "release", "wait 0.5");
        List<string> pops = Commands.Shown<ScoreEffect>().Select(e => e.GetComponentsInChildren<TMPro.TextMeshPro>()[0].text).ToList();
        Assert.Equal(new[] { "10", "10", "10", "10", "50", "10", "10", "10", "10", "70" }, pops);
        g.Run("wait 3");
        Assert.Equal(200, Game.scoreHandler.CurrentScore);
        Assert.Equal(1200, Game.scoreHandler.TotalScore);
        Assert.Contains("PlayPage/ScoreText: 1200", g.Screen());
        CheckNoExceptions();
    }

    /// <summary>A booster ball hitting (3,2) also hits each other block of row 2 and of column 3 once (no chain);
    /// blocks elsewhere are untouched. Checked after the turn, when all moved down a row.</summary>
    [Fact]
    public void BoosterHit_SpreadsAlongTheRowAndColumn()
    {
        var blocks = Enumerable.Range(0, 7).Select(x => Block(N, 5, x, 2)).Concat(Enumerable.Range(3, 4).Select(y => Block(N, 5, 3, y)))
            .Append(Block(N, 5, 0, 5)).Append(Block(N, 5, 6, 3));
        Record r = Board(10, 1, blocks.ToArray());
        r.boosterCount = 6;
        using var g = new TestGame(r);
        g.Run(Play, "wait 1", "call BoosterHandler OnClickBooster");
        Assert.True(Game.boosterHandler.UseBooster);
        Assert.Equal(0, Game.boosterHandler.currentCount);
        ShootUp(g);
        o.WriteLine(g.Screen());
        Assert.All(Enumerable.Range(0, 7), x => Assert.Equal(4, At(x, 1).Life));
        Assert.All(Enumerable.Range(2, 4), y => Assert.Equal(4, At(3, y).Life));
        Assert.Equal(5, At(0, 4).Life);
        Assert.Equal(5, At(6, 2).Life);
        Assert.False(Game.boosterHandler.UseBooster);
        CheckNoExceptions();
    }

    /// <summary>One ball up column 3 through a ball-add, a booster and a coin block: a ball more at the turn's
    /// end, a booster gauge step, a coin; each pickup is gone and the save counts them.</summary>
    [Fact]
    public void Pickups_BallAddBoosterAndCoin()
    {
        using var g = new TestGame(Board(10, 1, Block(TileType.BALLADD, 10, 3, 2), Block(TileType.BOOSTER, 10, 3, 3),
            Block(TileType.COINADD, 10, 3, 4), Block(N, 9, 0, 6)));
        g.Run(Play, "wait 1", "press 320 900", "release", "wait 0.5");
        Assert.Single(Game.ballList);
        g.Run("wait 4");
        o.WriteLine(g.Screen());
        Assert.Equal(2, Game.ballList.Count);
        Assert.Equal(1, Game.boosterHandler.currentCount);
        Assert.Equal(1, PriveLio.Wallet.GetItemCount("coin"));
        Assert.Equal(1, Game.gainCoinCount);
        Assert.All(new[] { 1, 2, 3 }, y => Assert.Null(At(3, y)));
        Assert.Equal(new[] { 2, 1, 1 }, new[] { Saved.ballCount, Saved.boosterCount, Saved.gainCoinCount });
        CheckNoExceptions();
    }

    /// <summary>A row hitter hits every other block of its row and a column hitter every other block of its column,
    /// each time a ball passes (up and back down: twice); both are gone at the turn's end. Blocks off their lines
    /// keep their life; (3,5) caps the column and takes the ball's own hit as well.</summary>
    [Fact]
    public void LineHitters_HitTheirRowOrColumn()
    {
        using var g = new TestGame(Board(10, 1, Block(TileType.COLUMNHIT, 10, 3, 2), Block(TileType.ROWHIT, 10, 3, 3),
            Block(N, 5, 0, 3), Block(N, 5, 6, 3), Block(N, 50, 3, 5), Block(N, 5, 3, 6), Block(N, 5, 0, 5), Block(N, 5, 6, 2)));
        g.Run(Play, "wait 1");
        ShootUp(g);
        o.WriteLine(g.Screen());
        Assert.Equal(new[] { 3, 3 }, new[] { At(0, 2).Life, At(6, 2).Life });
        Assert.Equal(new[] { 47, 3 }, new[] { At(3, 4).Life, At(3, 5).Life });
        Assert.Equal(new[] { 5, 5 }, new[] { At(0, 4).Life, At(6, 1).Life });
        Assert.Null(At(3, 1));
        Assert.Null(At(3, 2));
        CheckNoExceptions();
    }

    /// <summary>An open ghost takes hits and closes when the board moves down; a closed one lets the ball through,
    /// keeps its life and opens on the next move.</summary>
    [Fact]
    public void GhostBlocks_OpenAndCloseEachTurn()
    {
        using var g = new TestGame(Board(10, 1, Block(TileType.GO, 5, 3, 4), Block(TileType.GC, 5, 4, 4), Block(N, 9, 0, 6)));
        g.Run(Play, "wait 1");
        ShootUp(g);
        Assert.Equal((TileType.GC, 4), (At(3, 3).TT, At(3, 3).Life));
        Assert.Equal((TileType.GO, 5), (At(4, 3).TT, At(4, 3).Life));
        ShootUp(g);
        o.WriteLine(g.Screen());
        Assert.Equal((TileType.GO, 4), (At(3, 2).TT, At(3, 2).Life));
        Assert.Equal(TileType.GC, At(4, 2).TT);
        CheckNoExceptions();
    }

    /// <summary>The hammer costs 100 coins, then 150, and clears the loss-causing blocks of the lowest line that
    /// has one (pickups stay, nothing scores); with too few coins it opens the store and changes nothing.</summary>
    [Fact]
    public void Hammer_Costs100Then150_StoreWhenCoinsAreShort()
    {
        using var g = new TestGame(Board(10, 1, Block(TileType.COINADD, 1, 3, 2), Block(N, 5, 0, 2), Block(N, 5, 6, 2),
            Block(N, 5, 0, 3), Block(N, 5, 0, 4)));
        PriveLio.Wallet.Gain("coin", 260, "test");
        g.Run(Play, "wait 1", "call GameManager OnClickHammer", "wait 1");
        Assert.Equal(160, PriveLio.Wallet.GetItemCount("coin"));
        Assert.Equal(new[] { true, true, false }, new[] { At(0, 2) == null, At(6, 2) == null, At(3, 2) == null });
        Assert.Contains("PlayPage/HammerCost: 150", g.Screen());
        g.Run("call GameManager OnClickHammer", "wait 1");
        Assert.Equal(10, PriveLio.Wallet.GetItemCount("coin"));
        Assert.Null(At(0, 3));
        Assert.Equal(2, Saved.hammerUseCount);
        string screen = g.Run("call GameManager OnClickHammer", "wait 1", "screen");
        Assert.Contains("popups: StorePopup", screen);
        Assert.Contains("PlayPage/HammerCost: 200", screen);
        Assert.Equal(10, PriveLio.Wallet.GetItemCount("coin"));
        Assert.NotNull(At(0, 4));
        Assert.Equal(0, Game.scoreHandler.CurrentScore);
        CheckNoExceptions();
    }

    /// <summary>A block reaching row 0 ends the game; reviving for 150 coins clears the three lowest lines holding
    /// loss-causing blocks, play goes on, and the run can't revive again. A double tap pays once.</summary>
    [Fact]
    public void Revival_ClearsThreeLines()
    {
        using var g = new TestGame(Board(10, 1, Enumerable.Range(1, 5).Select(y => Block(N, 50, 0, y)).ToArray()));
        PriveLio.Wallet.Gain("coin", 300, "test");
        g.Run(Play, "wait 1");
        ShootUp(g, 3);
        Assert.Contains("popups: RevivalPopup", g.Screen());
        g.Run("call RevivalPopup OnClickRevive", "call RevivalPopup OnClickRevive", "wait 2");
        o.WriteLine(g.Screen());
        Assert.Equal(GameManager.STATE.CAN_INPUT, Game.State);
        Assert.Equal(150, PriveLio.Wallet.GetItemCount("coin"));
        Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(0, 5).Select(y => At(0, y) == null));
        Assert.False(Saved.canRevival);
        CheckNoExceptions();
    }

    /// <summary>Clearing a level (575 at level 5) saves the next level fresh: level 6 with its 10 balls, the clear
    /// streak up and the fail streak reset, totals, hammer uses and booster gauge kept, the best raised.</summary>
    [Fact]
    public void ClearSaveData_OnAClear_MovesToTheNextLevel_KeepingTotals()
    {
        Record r = Board(5, 1, Block(N, 1, 3, 3), Block(N, 50, 0, 6));
        r.currentScore = 570;
        r.totalScore = 3000;
        r.bestScore = 100;
        r.continueousClear = 2;
        r.continueousFail = 4;
        r.hammerUseCount = 1;
        r.boosterCount = 3;
        using var g = new TestGame(r);
        g.Run(Play, "wait 1");
        string screen = ShootUp(g, 5) + g.Screen();
        Assert.Contains("popups: ResultPopup", screen);
        Assert.Contains("ResultPopup/LevelUp: 6", screen);
        Assert.Equal((6, 3, 0), (Saved.currentLevel, Saved.continueousClear, Saved.continueousFail));
        Assert.Equal((3010, 3010, 0), (Saved.totalScore, Saved.bestScore, Saved.currentScore));
        Assert.Equal((1, 3), (Saved.hammerUseCount, Saved.boosterCount));
        Assert.Equal((10, 10), (Saved.startBallCount, Saved.ballCount));
        Assert.Empty(Saved.savedBlocks);
        Assert.True(Saved.canRevival);
        CheckNoExceptions();
    }

    /// <summary>Giving up a level ("reset" in the pause menu, yes in QuitPopup) keeps the level, counts a fail,
    /// zeroes the totals, hammer uses, booster and coin count, and starts the level again.</summary>
    [Fact]
    public void ClearSaveData_OnAFail_KeepsTheLevel_ZeroesTheTotals()
    {
        Record r = Board(5, 3, Block(N, 9, 3, 3), Block(N, 50, 0, 6));
        r.currentScore = 200;
        r.totalScore = 3000;
        r.bestScore = 100;
        r.continueousClear = 2;
        r.hammerUseCount = 1;
        r.boosterCount = 3;
        r.useVideoBooster = true;
        r.gainCoinCount = 4;
        r.canRevival = false;
        using var g = new TestGame(r);
        g.Run(Play, "wait 1", "call PlayPage OnClickPuase", "wait 0.5", "call PlaySettingPopup OnClickReset", "wait 0.5",
            "call QuitPopup OnClickYes", "wait 1");
        string screen = g.Screen();
        o.WriteLine(screen);
        Assert.Equal((5, 0, 1), (Saved.currentLevel, Saved.continueousClear, Saved.continueousFail));
        Assert.Equal((0, 3000, 0), (Saved.totalScore, Saved.bestScore, Saved.currentScore));
        Assert.Equal((0, 0, 0, false), (Saved.hammerUseCount, Saved.boosterCount, Saved.gainCoinCount, Saved.useVideoBooster));
        Assert.True(Saved.canRevival);
        Assert.Contains("popups: none", screen);
        Assert.Contains("PlayPage/CurLevelText: 5", screen);
        Assert.Contains("PlayPage/ScoreText: 0", screen);
        Assert.Contains("PlayPage/HammerCost: 100", screen);
        Assert.Equal(9, Game.ballList.Count);
        Assert.Equal(0, Game.boosterHandler.currentCount);
        CheckNoExceptions();
    }

    /// <summary>The editor makes a board under the next free level number (151 with files 1..150), saves the cells
    /// as toggled, loads any level's pattern, and takes the first gap in the numbers (3 once 3.txt is gone).</summary>
    [Fact]
    public void EditPage_SavesLoads_AndTakesTheNextFreeLevelNumber()
    {
        using var g = new TestGame();
        string levels = Path.Combine(g.DataPath, "Data/text/levels");
        g.Run("call MainPage OnClickLevelPage", "wait 1", "call EditPage OnChangeHeight 2", "call EditPage OnMakeBoard");
        Assert.Contains("EditPage/LevelInput: [151]", g.Screen());
        g.Run("press 80 268", "release", "press 320 348", "release", "press 560 348", "release");
        int[] made = { 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 1 };
        Assert.Equal(made, Cells());
        g.Run("call EditPage OnSave");
        Assert.Equal(made, JsonUtility.FromJson<LevelData>(File.ReadAllText(Path.Combine(levels, "151.txt"))).blockInfo);
        g.Run("call EditPage OnChangeLevel 1", "call EditPage OnLoad");
        Assert.Equal(JsonUtility.FromJson<LevelData>(File.ReadAllText(Path.Combine(levels, "1.txt"))).blockInfo, Cells());
        g.Run("call EditPage OnChangeLevel 151", "call EditPage OnLoad");
        Assert.Equal(made, Cells());
        File.Delete(Path.Combine(levels, "3.txt"));
        g.Run("call EditPage OnMakeBoard");
        Assert.Contains("EditPage/LevelInput: [3]", g.Screen());
        CheckNoExceptions();
    }

    static List<int> Cells() => Commands.Shown<EBlock>().Select(c => c.State).ToList();

    /// <summary>A popup's callback gets Hide's result once the popup has closed, and may open the next one:
    /// settings "help" opens HowToPlayPopup only after LevelSettingPopup is gone.</summary>
    [Fact]
    public void PopupCallback_RunsAfterTheClose_AndCanOpenTheNext()
    {
        using var g = new TestGame();
        g.Run("call MainPage OnClickSetting", "wait 0.5", "call LevelSettingPopup OnClickHelp");
        Assert.Equal("LevelSettingPopup", APPopupManager.CurrentPopup.name);
        Assert.Contains("popups: LevelSettingPopup\n", g.Screen());
        g.Run("wait 0.5");
        Assert.Contains("popups: HowToPlayPopup\n", g.Screen());
        CheckNoExceptions();
    }

    /// <summary>Escape closes only the front popup; on MainPage it asks to quit only when no popup is open.</summary>
    [Fact]
    public void Escape_ClosesOnlyTheFrontPopup_MainPageWaitsForNone()
    {
        using var g = new TestGame();
        g.Run("call MainPage OnClickStore", "wait 0.5", "call StorePopup OnClickRestore", "wait 0.5");
        Assert.Contains("popups: StorePopup, RestorePopup\n", g.Screen());
        g.Run("key Escape", "wait 0.5");
        Assert.Contains("popups: StorePopup\n", g.Screen());
        g.Run("key Escape", "wait 0.5");
        Assert.Contains("popups: none", g.Screen());
        g.Run("key Escape", "wait 0.5");
        Assert.Contains("popups: QuitPopup\n", g.Screen());
        CheckNoExceptions();
    }

    /// <summary>During the level 1 tutorial, Escape on PlayPage goes to the tutorial instead of the pause menu:
    /// here it closes the booster tutorial that a full gauge opened.</summary>
    [Fact]
    public void Escape_DuringTheTutorial_GoesToTheTutorial()
    {
        Record r = Board(1, 1, Block(TileType.BOOSTER, 1, 3, 2), Block(N, 9, 0, 6));
        r.boosterCount = 5;
        using var g = new TestGame(r, tutorial: true);
        g.Run(Play, "wait 1");
        Assert.True(Game.tutorialHandler.IsTutorial);
        ShootUp(g);
        Assert.Contains("shown: BoosterTutorial", g.Screen());
        g.Run("key Escape", "wait 0.5");
        string screen = g.Screen();
        o.WriteLine(screen);
        Assert.Contains("popups: none", screen);
        Assert.DoesNotContain("BoosterTutorial", screen);
        CheckNoExceptions();
    }
}
