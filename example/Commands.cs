/*
 * Turns text command lines into simulated player input, and prints a text picture of the current
 * screen. Run splits a line into words, echoes it, and hands it to Do. Do drives the mouse, keys,
 * scroll axis, pause state, reflective method calls or the joystick, then steps the engine a fixed
 * number of frames. Screen walks the active components of the scene to print the page, popups,
 * wallet, play state, texts, inputs and board, then the engine log lines not printed before,
 * tracked in logShown. Errors are caught per line, so one bad command never stops the run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Alpha;

/// <summary>
/// The player's hands and eyes: runs typed commands (one a line) against the running game and prints
/// what the screen shows. README lists the commands.
/// </summary>
public class Commands
{
    /// <summary>Frames run after each command (0.1 s), so the game reacts as it would to a person.</summary>
    public const int SettleFrames = 6;

    /// <summary>
    /// Receives the echoed commands, the error lines and the screen dumps; set once by the
    /// constructor.
    /// </summary>
    readonly TextWriter output;
    /// <summary>
    /// Index into Engine.Log of the first line not yet printed; Screen moves it to
    /// Engine.Log.Count, so each log line appears in at most one dump.
    /// </summary>
    int logShown;
    /// <summary>
    /// Set only by the quit command; Ended also turns true when the engine reports that the game
    /// quit.
    /// </summary>
    bool quit;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>True once `quit` was typed or the game called Application.Quit.</summary>
    public bool Ended { get { return quit || Engine.HasQuit; } }

    /// <summary>Runs one command line; returns false when the run has ended.</summary>
    public bool Run(string line)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the gaps,
        // so "  wait   3 " becomes ["wait", "3"].
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with # neither echo nor run, but the
        // result still reports whether the run has already ended.
        if (w.Length == 0 || w[0].StartsWith("#")) return !Ended;
        output.WriteLine("> " + string.Join(" ", w));
        try
        {
            // Usage errors raised by this class are ArgumentException and print as one "?" line;
            // any other exception, including one thrown by game code during the frames, prints as
            // "!" with its full text, and the run goes on.
            Do(w);
        }
        catch (ArgumentException e)
        {
            output.WriteLine("? " + e.Message);
        }
        catch (Exception e)
        {
            output.WriteLine("! " + e);
        }
        // Checked after every command, so a quit the game makes during the settle frames is
        // reported on that same command.
        if (Engine.HasQuit) output.WriteLine("(the game quit)");
        return !Ended;
    }

    void Do(string[] w)
    {
        // Cases that end in return skip the settle frames at the bottom of the method; cases that
        // end in break get them.
        switch (w[0])
        {
            case "wait":
                // wait hands its number straight to the engine and returns, so it adds no settle
                // frames of its own.
                Engine.Advance(Number(w, 1));
                return;
            case "mouse":
            // press moves the pointer like mouse does and then holds the button down; the button
            // stays down across later commands until release.
            case "press":
                UnityEngine.Input.SetMousePosition(new Vector3(Number(w, 1), Number(w, 2), 0f));
                if (w[0] == "press") UnityEngine.Input.SetMouseButton(true);
                break;
            case "release":
                UnityEngine.Input.SetMouseButton(false);
                break;
            case "call":
                if (w.Length < 3) throw new ArgumentException("usage: call <Component or object> <Method> [args...]");
                Call(w[1], w[2], w.Skip(3).ToArray());
                break;
            case "joystick":
                Joystick(w);
                break;
            case "key":
                // Parsing ignores case, so "key escape" and "key Escape" both press
                // KeyCode.Escape.
                if (w.Length < 2 || !Enum.TryParse(w[1], true, out KeyCode key)) throw new ArgumentException("usage: key Escape");
                UnityEngine.Input.PressKey(key);
                break;
            case "scroll":
                // The wheel value is held only for the settle frames and then reset to zero, so
                // one scroll command reads as a single turn; the early return skips the normal
                // settle batch.
                UnityEngine.Input.SetAxis("Mouse ScrollWheel", Number(w, 1));
                for (int i = 0; i < SettleFrames; i++) Engine.Frame();
                UnityEngine.Input.SetAxis("Mouse ScrollWheel", 0f);
                return;
            case "pause":
            case "resume":
                Engine.SetApplicationPause(w[0] == "pause");
                break;
            case "screen":
                // No frames run, so two screen commands in a row show the same game state, apart
                // from new log lines.
                output.Write(Screen());
                return;
            case "quit":
                quit = true;
                return;
            default:
                throw new ArgumentException("unknown command " + w[0] + " (wait, mouse, press, release, call, joystick, key, scroll, pause, resume, screen, quit)");
        }
        // Lets the game react for SettleFrames frames before the next line is read.
        for (int i = 0; i < SettleFrames; i++) Engine.Frame();
    }

    static float Number(string[] w, int index)
    {
        // Parsing uses the invariant culture, so "0.5" works on any system locale and "0,5" fails.
        // A missing word and a bad one give the same message; "press 320" has no word 2 and throws
        // "press: a number is missing".
        if (w.Length <= index || !float.TryParse(w[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            throw new ArgumentException(w[0] + ": a number is missing");
        return value;
    }

    /// <summary>Calls a public method on a shown component, as a button, toggle, slider or input field would.
    /// The target is a component type (MainPage) or an object's name (SoundToggle).</summary>
    void Call(string target, string method, string[] args)
    {
        // A component matches by its type's short name or by its GameObject's name, among active
        // objects only. The first candidate with a public instance method of that name and
        // argument count is invoked, and the search stops there; a failed argument conversion
        // throws rather than trying another overload.
        foreach (MonoBehaviour mb in Shown<MonoBehaviour>().Where(c => c.GetType().Name == target || c.name == target))
        {
            foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] ps = m.GetParameters();
                // Only the name and the count are compared here; Convert checks the argument
                // types.
                if (m.Name != method || ps.Length != args.Length) continue;
                object[] values = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) values[i] = Convert(args[i], ps[i].ParameterType);
                try
                {
                    m.Invoke(mb, values);
                }
                catch (TargetInvocationException e)
                {
                    // The game's own exception is unwrapped and sent to Debug.LogException, so the
                    // command still counts as done and its settle frames still run.
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }
        // Reached only when no shown component had a matching method.
        throw new ArgumentException(string.Format("nothing shown has {0}.{1} with {2} argument(s)", target, method, args.Length));
    }

    static object Convert(string text, Type type)
    {
        // Convert returns string and object parameters as the raw word. For bool it accepts 1/on
        // and 0/off before bool.TryParse; int uses int.TryParse and float the invariant culture.
        // An unparsed word, or any other parameter type, throws the error below.
        if (type == typeof(string) || type == typeof(object)) return text;
        if (type == typeof(bool))
        {
            if (text == "1" || text == "on") return true;
            if (text == "0" || text == "off") return false;
            if (bool.TryParse(text, out bool b)) return b;
        }
        else if (type == typeof(int) && int.TryParse(text, out int i)) return i;
        else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
        throw new ArgumentException(string.Format("'{0}' is not a {1}", text, type.Name));
    }

    /// <summary>The joystick slider, as the UI's pointer events and value changes drive it.</summary>
    void Joystick(string[] w)
    {
        // Takes the first shown JoystickHandler. The pointer event is built from the current mouse
        // position, so a preceding mouse command decides where the touch lands.
        JoystickHandler joystick = Shown<JoystickHandler>().FirstOrDefault();
        if (joystick == null) throw new ArgumentException("the joystick is not shown");
        var data = new PointerEventData(UnityEngine.Input.mousePosition);
        // A missing second word becomes "", which falls to the usage error.
        switch (w.Length > 1 ? w[1] : "")
        {
            case "down":
                joystick.OnPointerDown(data);
                break;
            case "value":
                // Setting the slider's value reaches the joystick through the slider's
                // onValueChanged listener, which the play scene wires to
                // JoystickHandler.OnSliderChangeValue.
                joystick.GetComponent<Slider>().value = Number(w, 2);
                break;
            case "up":
                joystick.OnPointerUp(data);
                break;
            default:
                throw new ArgumentException("usage: joystick down | joystick value <degrees> | joystick up");
        }
    }

    // ---- the screen ----

    /// <summary>What the screen shows now, and the log lines added since the last print.</summary>
    public string Screen()
    {
        var s = new StringBuilder();
        s.AppendFormat("=== screen: scene {0} ===\n", Engine.CurrentScene);
        // The percentage is the fill of the first Image under the loading object, times 100; a
        // fill of 0.5 prints "loading 50%".
        LoadingHandler loading = Shown<LoadingHandler>().FirstOrDefault();
        if (loading != null)
            s.AppendFormat(CultureInfo.InvariantCulture, "loading {0:0}%\n", loading.GetComponentsInChildren<Image>()[0].fillAmount * 100f);

        string page = null;
        // page stays null unless a page manager is shown and has a current page, which also hides
        // the play-page and edit-page sections below.
        if (Shown<APPageManager>().Any() && APPageManager.CurrentPage != null)
        {
            page = APPageManager.CurrentPage.name;
            List<APPopupHandler> popups = Shown<APPopupHandler>().ToList();
            APPopupHandler top = Shown<APPopupManager>().Any() ? APPopupManager.CurrentPopup : null;
            // Moves the popup manager's current popup to the end, so the topmost popup prints
            // last: shown A, B, C with current A prints "B, C, A". A current popup that is not
            // shown leaves the list unchanged.
            if (top != null && popups.Remove(top)) popups.Add(top);
            s.AppendFormat("page: {0}{1}   popups: {2}\n", page, APPageManager.IsPlayingTransition ? " (changing)" : "",
                popups.Count == 0 ? "none" : string.Join(", ", popups.Select(p => p.name)));
        }

        GameManager game = Shown<GameManager>().FirstOrDefault();
        if (page == "PlayPage" && game != null)
        {
            // Balls with IsMove count as flying; the rest of ballList counts as at rest.
            int flying = game.ballList.Count(b => b.IsMove);
            BoosterHandler booster = game.boosterHandler;
            s.AppendFormat("state: {0}   coins: {1}   balls: {2} ({3} flying, {4} at rest)   booster: {5}/6{6}   time x{7}\n",
                game.State, PriveLio.Wallet.GetItemCount("coin"), game.ballList.Count, flying, game.ballList.Count - flying,
                booster.currentCount, booster.UseBooster ? " (in use)" : "", Time.timeScale);
        }
        else
        {
            s.AppendFormat("coins: {0}\n", PriveLio.Wallet.GetItemCount("coin"));
        }

        // The aim line is left out when neither guide dots nor booster marks are shown.
        int dots = Shown<Guide>().Count(), marks = Shown<BoosterGuide>().Count();
        if (dots + marks > 0) s.AppendFormat("aim: {0} guide dots, {1} booster marks\n", dots, marks);
        string toggles = string.Join(", ", Shown<UGUIToggle>().Select(t => Owner(t.transform) + "/" + t.name + (t.IsOn ? " on" : " off")));
        if (toggles.Length > 0) s.Append("toggles: " + toggles + "\n");
        // A marker is listed when any active object carries exactly that name.
        Transform[] all = UnityEngine.Object.FindObjectsOfType<Transform>();
        string shown = string.Join(", ", Markers.Where(name => all.Any(t => t.name == name)));
        if (shown.Length > 0) s.Append("shown: " + shown + "\n");

        s.Append("texts:\n");
        foreach (TMP_Text text in Shown<TMP_Text>())
        {
            // The world (board, balls, score pops) shows only on the play page; block lives are on the board.
            if (!text.enabled || string.IsNullOrEmpty(text.text) || text.GetComponentInParent<CBlock>() != null) continue;
            if (text is TextMeshPro && page != "PlayPage") continue;
            // Newlines are escaped so each text stays on one output line.
            s.AppendFormat("  {0}/{1}: {2}\n", Owner(text.transform), text.name, text.text.Replace("\n", "\\n"));
        }
        foreach (InputField field in Shown<InputField>())
            s.AppendFormat("  {0}/{1}: [{2}]\n", Owner(field.transform), field.name, field.text);

        if (page == "PlayPage" && game != null && game.blockSlots.Count > 0) Board(s, game);
        if (page == "EditPage") EditorBoard(s);

        s.Append("log:\n");
        // Advancing logShown in the loop header makes later dumps start after the last line
        // printed here.
        for (; logShown < Engine.Log.Count; logShown++) s.Append("  " + Engine.Log[logShown] + "\n");
        return s.ToString();
    }

    /// <summary>Objects whose being shown the screen tells, besides texts.</summary>
    static readonly string[] Markers = { "Warning", "BoosterTutorial", "BoosterComplete", "BoosterBallParticle",
        "BtnBoosterVideo", "NewBest", "Curtain" };

    static readonly Dictionary<TileType, string> Kinds = new Dictionary<TileType, string>
    {
        { TileType.NONE, "E" }, { TileType.NORMAL, "N" }, { TileType.NORMALX2, "N2" }, { TileType.ROWHIT, "RH" },
        { TileType.COLUMNHIT, "CH" }, { TileType.BALLADD, "BA" }, { TileType.BOOSTER, "BO" }, { TileType.COINADD, "CO" },
        { TileType.GO, "GO" }, { TileType.GC, "GC" },
    };

    static void Board(StringBuilder s, GameManager game)
    {
        s.Append("board (kind/life; N normal, N2 double, RH row hit, CH column hit, BA ball add, BO booster, CO coin, GO/GC ghost open/closed, E empty):\n");
        // Slots are row-major, with cell (x, row) at row * width + x, and rows print from the top
        // down. With 63 slots and a width of 7, rows 8 to 0 print; integer division drops any
        // partial last row.
        for (int row = game.blockSlots.Count / GameManager.width - 1; row >= 0; row--)
        {
            s.AppendFormat("  {0} ", row);
            for (int x = 0; x < GameManager.width; x++)
            {
                BlockSlot slot = game.blockSlots[row * GameManager.width + x];
                CBlock block = slot == null ? null : slot.Block;
                // Each cell pads to seven characters; an empty slot prints ".", and a double block
                // with 12 life prints "  N2/12".
                s.Append((block == null ? "." : Kinds[block.TT] + "/" + block.Life).PadLeft(7));
            }
            s.Append('\n');
        }
    }

    static void EditorBoard(StringBuilder s)
    {
        List<EBlock> cells = Shown<EBlock>().ToList();
        if (cells.Count == 0) return;
        // The header's y is the local y of the first cell's parent, which shows how far the editor
        // board is scrolled.
        s.AppendFormat(CultureInfo.InvariantCulture, "editor board (1 block, 0 empty; top row first; scrolled to y {0:0.00}):\n", cells[0].transform.parent.localPosition.y);
        // Cells group into rows by local y over the 0.8 cell pitch, rounded, so y 1.6 is row 2 and
        // y -0.8 is row -1. Rows print highest first and cells print left to right by x.
        foreach (var row in cells.GroupBy(c => (int)Math.Round(c.transform.localPosition.y / 0.8f)).OrderByDescending(g => g.Key))
            s.AppendFormat("  {0,2}  {1}\n", row.Key, string.Join(" ", row.OrderBy(c => c.transform.localPosition.x).Select(c => c.State)));
    }

    /// <summary>The page or popup an object belongs to, else its root object's name.</summary>
    static string Owner(Transform t)
    {
        // The walk starts at the parent, so an object's own page or popup handler is not counted.
        // If no ancestor has one, t ends at the root and the root's name is returned.
        for (Transform p = t.parent; p != null; t = p, p = p.parent)
        {
            if (p.GetComponent<APPageHandler>() != null || p.GetComponent<APPopupHandler>() != null) return p.name;
        }
        return t.name;
    }

    /// <summary>Components of type T on objects that are active in the hierarchy, in creation order.</summary>
    public static IEnumerable<T> Shown<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>();
    }
}
