/*
 * Builds the loading and play scenes in code: it creates GameObjects, adds components and fills
 * their serialized fields by reflection. Register pairs each scene name with its builder. Each
 * builder clears the pending root list, creates a camera and its objects, then calls Wake, which
 * activates the roots only once every reference is set. New roots start inactive through Place,
 * and their children inherit that, so wiring can happen in any order, while creation order still
 * counts for overlapping colliders. Pool prefabs live under a holder that is never activated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;
using Alpha;

/// <summary>
/// The game's two scenes and its pooled prefabs, made as Unity's scene and prefab files hold them:
/// objects, components, serialized references, colliders, layers, names, sizes and positions. Nothing
/// here calls the game; Unity's messages (Awake, Start...) do that once the frames run.
/// </summary>
public static class Scenes
{
    /// <summary>The phone's screen: 640 x 1136 pixels, 100 pixels a world unit with orthographicSize 5.68,
    /// the size the game's scaling (GameManager, CBlock, GuideLine) takes as 1.</summary>
    public const int ScreenWidth = 640, ScreenHeight = 1136;
    /// <summary>
    /// Half the screen height in world units: 1136 pixels / 2 / 100 pixels per unit = 5.68. The
    /// full view is therefore 6.4 by 11.36 units.
    /// </summary>
    public const float CameraSize = 5.68f;

    /// <summary>
    /// Root objects created since the last Wake, waiting inactive; Wake and each builder empty it.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>Sets the screen and registers "loading" and "play" with the engine.</summary>
    public static void Register()
    {
        // The resolution is set before the scenes are registered, so it is in place for any scene
        // built afterwards.
        Screen.SetResolution(ScreenWidth, ScreenHeight, true);
        Engine.RegisterScene("loading", BuildLoading);
        Engine.RegisterScene("play", BuildPlay);
    }

    static void BuildLoading()
    {
        // Starting from an empty list means Wake activates only this scene's roots.
        roots.Clear();
        MakeCamera();
        Transform canvas = Ui("Canvas", null).transform;
        GameObject loading = Ui("Loading", canvas);
        // The bar starts empty. It is the first Image under Loading, which Commands.Screen reads
        // for its loading percentage.
        Image bar = Add<Image>(Ui("Progress", loading.transform), "fillAmount", 0f);
        Add<LoadingHandler>(loading, "progress", bar);
        Wake();
    }

    static void BuildPlay()
    {
        roots.Clear();
        Camera camera = MakeCamera();
        // The holder is made with new GameObject rather than Obj, so it never enters roots and
        // Wake never activates it.
        var holder = new GameObject("Prefabs"); // never active: prefabs only get copied
        holder.SetActive(false);
        Transform prefabs = holder.transform;

        // The board, in world units: 7 columns of 0.8 centred on x = 0, row 0 just above the balls,
        // the balls resting at y -3.115 on the floor "down". Made first so its touch collider is the
        // oldest, which takes the mouse where colliders overlap at the same depth.
        GameObject game = Obj("Game", null);
        // The touch collider covers the whole view: 640 / 100 by 1136 / 100 world units.
        BoxCollider2D touch = Add<BoxCollider2D>(game, "size", new Vector2(6.4f, 11.36f), "isTrigger", true);
        Transform ballParent = Obj("Balls", game.transform, 0f, -3.075f).transform;
        // x -2.4 is the centre of the leftmost of seven 0.8-wide columns centred on 0, because -3
        // * 0.8 = -2.4.
        Transform blockParent = Obj("Blocks", game.transform, -2.4f, -2.55f).transform;
        GuideLine guideLine = Add<GuideLine>(Obj("GuideLine", game.transform), "camera", camera);
        GameObject shooter = Obj("Shooter", game.transform);
        GameObject shooterImg = Obj("Img", shooter.transform);
        // The sprites are listed in order, normal then booster, and the renderer sits on the child
        // Img.
        ShooterHandler shooterHandler = Add<ShooterHandler>(shooter, "sprites", Sprites("shooter", "shooter_booster"),
            "spriteRenderer", Add<SpriteRenderer>(shooterImg, "sprite", Art("shooter")), "imgShooter", shooterImg.transform);
        GameObject ballText = Obj("BallText", game.transform);
        TextMeshPro ballLabel = Add<TextMeshPro>(ballText);
        // The ball-count text's SortingGroup is also handed to the tutorial handler below.
        SortingGroup ballTextSorting = Add<SortingGroup>(ballText);
        // Warning starts hidden, and Commands.Screen lists it among its markers once it shows.
        GameObject warning = Off(Obj("Warning", game.transform, 0f, -1.75f));
        Add<SpriteRenderer>(warning, "sprite", Art("warning"));
        GameObject gameStart = Off(Obj("GameStart", game.transform));
        Add<SpriteRenderer>(gameStart, "sprite", Art("game_start"));
        TextMeshPro probLog = Add<TextMeshPro>(Obj("ProbLog", game.transform, 0f, 4f));
        LevelInfo.LevelManager levelManager = Add<LevelInfo.LevelManager>(Obj("LevelManager", game.transform));
        GameObject fast = Obj("FastForward", game.transform, 0f, 1f);
        GameObject fastInfo = Off(Obj("Info", fast.transform));
        // The info panel starts hidden, and its text lives inside it, so the text shows only while
        // the panel is active.
        FastForwardHandler fastForward = Add<FastForwardHandler>(fast, "image", Add<SpriteRenderer>(fast, "sprite", Art("fastforward")),
            "info", fastInfo, "infoText", Add<TextMeshPro>(Obj("InfoText", fastInfo.transform)));
        // The booster ball particle starts hidden and is handed to BoosterHandler below.
        GameObject boosterBall = Off(Obj("BoosterBallParticle", game.transform));

        // The walls that BgHandler sizes to the screen: [0] top and [1] the floor span the width, [2] left
        // and [3] right the height.
        GameObject bg = Obj("Bg", null);
        var walls = new BoxCollider2D[4];
        string[] wallNames = { "Top", "down", "Left", "Right" };
        // Only positions and the BG layer are set here: top at y 3.525, floor at y -3.295, and
        // side walls at x ±2.875. The collider sizes are left at their defaults.
        Vector2[] wallPos = { new Vector2(0f, 3.525f), new Vector2(0f, -3.295f), new Vector2(-2.875f, 0f), new Vector2(2.875f, 0f) };
        for (int i = 0; i < 4; i++)
        {
            GameObject wall = Obj(wallNames[i], bg.transform, wallPos[i].x, wallPos[i].y);
            wall.layer = LayerMask.NameToLayer("BG");
            walls[i] = Add<BoxCollider2D>(wall);
        }
        // Only the floor, walls[1], gets BgBottomCollider.
        Add<BgBottomCollider>(walls[1].gameObject);
        Add<BgHandler>(bg, "camera", camera, "collider2Ds", walls);

        GameObject pool = Obj("ObjectPoolManager", null);
        // The pool receives every prefab from MakePoolPrefabs, all under the inactive holder.
        Add<ObjectPoolManager>(pool, "objects", MakePoolPrefabs(prefabs));
        Add<BNB.SpriteManager>(Obj("SpriteManager", null));

        // The canvas: pages and popups.
        Transform canvas = Ui("Canvas", null).transform;
        GameObject pageManager = Ui("PageManager", canvas);
        GameObject popupManager = Ui("PopupManager", canvas);

        GameObject main = Ui("MainPage", pageManager.transform);
        MainPage mainPage = Add<MainPage>(main, "coinText", Text("CoinText", main.transform, "0"),
            "buttons", new[] { Ui("BtnPlay", main.transform), Ui("BtnSetting", main.transform), Ui("BtnStore", main.transform),
                Ui("BtnContact", main.transform), Ui("BtnEdit", main.transform) });
        // The toggles are set after Add because Toggle needs the MainPage instance's handler
        // methods, which exist only once the component is created.
        Set(mainPage, "soundToggle", Toggle("SoundToggle", main.transform, mainPage.OnClickSound));
        Set(mainPage, "notificationToggle", Toggle("NotificationToggle", main.transform, mainPage.OnClickNotification));

        // The play page starts hidden; APPageManager below names MainPage as the first page.
        GameObject play = Off(Ui("PlayPage", pageManager.transform));
        GameObject score = Ui("Score", play.transform);
        GameObject scoreA = Ui("ScoreA", score.transform);
        GameObject scoreB = Off(Ui("ScoreB", score.transform));
        GameObject progress = Ui("Progress", score.transform);
        Image progressImage = Add<Image>(progress);
        // PuddingAnimation is added disabled, and the tutorial handler receives it as its progress
        // animation.
        var pudding = Add<Brick.PuddingAnimation>(progress, "enabled", false);
        // The same NextLevelText is handed to both ScoreHandler and PlayPage.
        TextMeshProUGUI nextText = Text("NextLevelText", score.transform, "2");
        TextMeshProUGUI curText = Text("CurLevelText", score.transform, "1");
        // ScoreHandler's score array holds a single text, and abObject pairs ScoreA, shown, with
        // ScoreB, hidden.
        ScoreHandler scoreHandler = Add<ScoreHandler>(score, "score", new[] { Text("ScoreText", scoreA.transform, "0") },
            "progress", progressImage, "nextLevelText", nextText, "abObject", new[] { scoreA, scoreB });
        Add<PlayPage>(play, "ballText", ballLabel, "coinText", Text("CoinText", play.transform, "0"), "curText", curText, "nextText", nextText);

        GameObject hammer = Ui("BtnHammer", play.transform);
        TextMeshProUGUI hammerCost = Text("HammerCost", hammer.transform, "100");
        GameObject stopBall = Ui("BtnStopBall", play.transform);
        GameObject boosterButton = Ui("BtnBooster", play.transform);
        BoosterHandler boosterHandler = Add<BoosterHandler>(boosterButton,
            "boosterGauge", Add<Image>(Ui("Gauge", boosterButton.transform), "fillAmount", 0f),
            "completeImage", Off(Ui("BoosterComplete", boosterButton.transform)),
            "boosterGetParticle", Off(Ui("GetParticle", boosterButton.transform)),
            "boosterCompleteParticle", Off(Ui("CompleteParticle", boosterButton.transform)),
            "boosterIdleParticle", Off(Ui("IdleParticle", boosterButton.transform)),
            "boosterBallParticle", boosterBall,
            "btnVideo", Off(Ui("BtnBoosterVideo", boosterButton.transform)));
        GameObject touchArea = Ui("JoystickArea", play.transform);
        GameObject joystick = Ui("Joystick", play.transform);
        // The joystick angle runs from 10 to 170 and starts at 90.
        Slider slider = Add<Slider>(joystick, "maxValue", 170f, "minValue", 10f, "value", 90f);
        JoystickHandler joystickHandler = Add<JoystickHandler>(joystick, "touchArea", touchArea,
            "handleImage", Add<Image>(Ui("Handle", joystick.transform)), "btnHammer", hammer, "btnBooster", boosterButton,
            "btnStopBall", stopBall, "slider", slider);
        // The listener is added after JoystickHandler exists, so each slider change, including
        // Commands' joystick value, reaches OnSliderChangeValue.
        slider.onValueChanged.AddListener(joystickHandler.OnSliderChangeValue);

        GameObject tutorial = Ui("Tutorial", play.transform);
        GameObject boosterTutorial = Off(Ui("BoosterTutorial", tutorial.transform));
        Text("BoosterTutorialText", boosterTutorial.transform, "Booster full! Tap it to power up your balls.");
        TextMeshProUGUI tutorialText = Text("TutorialText", tutorial.transform, "");
        // Text returns the component, so the tutorial text's object is hidden separately after
        // creation.
        Off(tutorialText.gameObject);
        TutorialHandler tutorialHandler = Add<TutorialHandler>(tutorial, "text", tutorialText,
            "hand", Off(Ui("Hand", tutorial.transform)).transform, "boosterTutorial", boosterTutorial,
            "ballTextSortingGroup", ballTextSorting, "progressAnimation", pudding, "camera", camera);

        // GameManager is added last, once every part it references exists. Game is still an
        // inactive root, so none of its scripts have woken yet.
        Add<GameManager>(game, "camera", camera, "ballParent", ballParent, "blockParent", blockParent, "guideLine", guideLine,
            "shooterHandler", shooterHandler, "ballTextTrans", ballText.transform, "boxCollider2D", touch, "warning", warning,
            "joystickHandler", joystickHandler, "gameStart", gameStart, "levelManager", levelManager, "probLog", probLog,
            "textHammerCost", hammerCost, "tutorialHandler", tutorialHandler, "boosterHandler", boosterHandler,
            "scoreHandler", scoreHandler, "fastForwardHandler", fastForward);

        GameObject edit = Off(Ui("EditPage", pageManager.transform));
        // The editor cell prefab is 0.8 units square, matching the row pitch Commands.EditorBoard
        // divides by.
        GameObject cell = Obj("EBlock", prefabs);
        Add<SpriteRenderer>(cell, "sprite", Art("brick_1"));
        Add<BoxCollider2D>(cell, "size", new Vector2(0.8f, 0.8f));
        Add<EBlock>(cell);
        InputField levelInput = InputBox("LevelInput", edit.transform, "1");
        EditPage editPage = Add<EditPage>(edit, "prefabParent", Obj("Board", edit.transform, 0f, -3f, -1f).transform, "prefab", cell,
            "textLevel", levelInput);
        // Both inputs report to EditPage, so they are wired only after EditPage has been added.
        levelInput.onValueChanged.AddListener(editPage.OnChangeLevel);
        InputBox("HeightInput", edit.transform, "1").onValueChanged.AddListener(editPage.OnChangeHeight);
        // The pages array holds the three page handlers, and the first page is chosen by name.
        Add<APPageManager>(pageManager, "pages", new APPageHandler[] { mainPage, play.GetComponent<PlayPage>(), editPage }, "firstPage", "MainPage");

        // Popups, closed until shown.
        var popups = new List<APPopupHandler>();
        Transform p = popupManager.transform;
        GameObject howTo = Popup<HowToPlayPopup>("HowToPlayPopup", p, popups);
        GameObject scroll = Ui("Scroll", howTo.transform);
        var items = new RectTransform[5];
        // Five RectTransforms, Page1 to Page5, give the snap scroller its items, which matches the
        // "1/5" page info text.
        for (int i = 0; i < 5; i++) items[i] = (RectTransform)Ui("Page" + (i + 1), scroll.transform).transform;
        Set(howTo.GetComponent<HowToPlayPopup>(), "scrollRectSnap", Add<APHorizontalScrollRectSnap>(scroll, "items", items),
            "pageInfo", Text("PageInfo", howTo.transform, "1/5"));
        Popup<LevelSettingPopup>("LevelSettingPopup", p, popups);
        GameObject playSetting = Popup<PlaySettingPopup>("PlaySettingPopup", p, popups);
        // The play-setting popup has its own SoundToggle, wired to that popup's OnClickSound.
        Set(playSetting.GetComponent<PlaySettingPopup>(), "soundToggle",
            Toggle("SoundToggle", playSetting.transform, playSetting.GetComponent<PlaySettingPopup>().OnClickSound));
        GameObject quit = Popup<QuitPopup>("QuitPopup", p, popups);
        Set(quit.GetComponent<QuitPopup>(), "text", Text("Text", quit.transform, ""));
        MakeResultPopup(Popup<ResultPopup>("ResultPopup", p, popups));
        MakeRevivalPopup(Popup<RevivalPopup>("RevivalPopup", p, popups));
        GameObject restore = Popup<RestorePopup>("RestorePopup", p, popups);
        // The restore popup's Curtain starts hidden and is one of the markers Commands.Screen
        // reports.
        Set(restore.GetComponent<RestorePopup>(), "restoreCurtain", Off(Ui("Curtain", restore.transform)));
        Popup<StorePopup>("StorePopup", p, popups);
        Popup<UpdatePopup>("UpdatePopup", p, popups);
        // The popups go to the manager in the order they were created.
        Add<APPopupManager>(popupManager, "popups", popups.ToArray());
        // Activates Camera, Game, Bg, ObjectPoolManager, SpriteManager and Canvas in that order.
        Wake();
    }

    static void MakeResultPopup(GameObject popup)
    {
        Transform t = popup.transform;
        // Three success objects and three fail objects. NewBest, BestScore and Score sit under
        // FailScore, and GainCoin under FailCoin, so those show only while their parent does.
        GameObject[] success = { Ui("SuccessTitle", t), Ui("SuccessLevel", t), Ui("SuccessNext", t) };
        GameObject[] fails = { Ui("FailTitle", t), Ui("FailScore", t), Ui("FailCoin", t) };
        GameObject coinUI = Ui("CoinUI", t);
        Set(popup.GetComponent<ResultPopup>(), "coinText", Text("CoinText", coinUI.transform, "0"),
            "btnVideo", Ui("BtnVideo", t), "textNewbest", Off(Ui("NewBest", fails[1].transform)),
            "textScore", Text("Score", fails[1].transform, "0"), "textBestScore", Text("BestScore", fails[1].transform, ""),
            "textCoin", Text("GainCoin", fails[2].transform, "0"), "success", success, "fails", fails,
            "levelUpText", Text("LevelUp", success[1].transform, ""), "btnHome", Ui("BtnHome", t), "coinUI", coinUI,
            "particle", Off(Ui("Particle", t)));
    }

    static void MakeRevivalPopup(GameObject popup)
    {
        Transform t = popup.transform;
        GameObject score = Ui("Score", t);
        // The revival popup's Score object is passed whole as "score", alongside the texts and
        // image created inside it.
        Set(popup.GetComponent<RevivalPopup>(), "progress", Add<Image>(Ui("Countdown", t)), "btnVideoPlay", Ui("BtnReviveVideo", t),
            "btnPlay", Ui("BtnRevive", t), "currentLevel", Text("CurLevel", score.transform, "1"),
            "nextLevel", Text("NextLevel", score.transform, "2"), "levelProgress", Add<Image>(Ui("LevelProgress", score.transform)),
            "complateRate", Text("CompleteRate", score.transform, ""), "coinText", Text("CoinText", t, "0"), "score", score);
    }

    /// <summary>Every prefab the game asks ObjectPoolManager for by name, kept under the inactive holder.</summary>
    static GameObject[] MakePoolPrefabs(Transform holder)
    {
        var list = new List<GameObject>();

        GameObject ball = Obj("Ball", holder);
        // Balls sit on the "ball" layer, with a 0.1-unit circle collider and a Rigidbody2D left at
        // its defaults.
        ball.layer = LayerMask.NameToLayer("ball");
        Add<Ball>(ball, "sprites", Sprites("ball", "ball_booster"), "spriteRenderer", Add<SpriteRenderer>(ball, "sprite", Art("ball")));
        Add<Rigidbody2D>(ball);
        Add<CircleCollider2D>(ball, "radius", 0.1f);
        list.Add(ball);

        // Blocks: solid boxes that balls bounce off (layer "block"), or pickups that balls pass through.
        list.Add(Block<EmptyBlock>(holder, "EmptyBlock", true, "brick_empty"));
        list.Add(Block<BoxBlock>(holder, "BoxBlock", false, "brick_1"));
        GameObject ghost = Block<GhostBlock>(holder, "GhostBlock", false, "brick_1");
        // The ghost block gets an extra child renderer, Ghost, in addition to the parts Block
        // gives it.
        Set(ghost.GetComponent<GhostBlock>(), "ghost", Add<SpriteRenderer>(Obj("Ghost", ghost.transform), "sprite", Art("brick_ghost_on")));
        list.Add(ghost);
        list.Add(Block<RowHitBlock>(holder, "RowHitBlock", true, "item_row"));
        list.Add(Block<ColumnHitBlock>(holder, "ColumnHitBlock", true, "item_column"));
        list.Add(Block<BallAddBlock>(holder, "BallAddBlock", true, "item_ball"));
        list.Add(Block<BoosterBlock>(holder, "BoosterBlock", true, "item_booster"));
        list.Add(Block<CoinAddBlock>(holder, "CoinAddBlock", true, "item_coin"));

        // BallItem, RubyItem, BoosterItemGet and ItemLine each get a sprite renderer plus their
        // own script.
        GameObject item = Obj("BallItem", holder);
        Add<BallItem>(item, "spriteRenderer", Add<SpriteRenderer>(item, "sprite", Art("ball")));
        list.Add(item);
        GameObject guide = Obj("Guide", holder);
        Add<Guide>(guide, "sprites", Sprites("guide_dot", "guide_ball"), "spriteRenderer", Add<SpriteRenderer>(guide));
        list.Add(guide);
        GameObject boosterGuide = Obj("BoosterGuide", holder);
        Add<BoosterGuide>(boosterGuide, "spriteRenderer", Add<SpriteRenderer>(boosterGuide));
        list.Add(boosterGuide);
        GameObject good = Obj("GoodText", holder);
        Add<PraisePhrase>(good, "sprites", Sprites("text_good", "text_great", "text_excellent", "text_clear"),
            "spriteRenderer", Add<SpriteRenderer>(good));
        list.Add(good);
        GameObject scoreEffect = Obj("ScoreEffect", holder);
        Add<ScoreEffect>(scoreEffect, "scoreText", Add<TextMeshPro>(Obj("Text", scoreEffect.transform)));
        list.Add(scoreEffect);
        GameObject addBall = Obj("AddBallEffect", holder);
        Add<AddBallEffect>(addBall, "text", Add<TextMeshPro>(Obj("Text", addBall.transform)));
        list.Add(addBall);
        GameObject ruby = Obj("RubyItem", holder);
        Add<SpriteRenderer>(ruby, "sprite", Art("coin"));
        Add<RubyItem>(ruby);
        list.Add(ruby);
        GameObject boosterGet = Obj("BoosterItemGet", holder);
        Add<SpriteRenderer>(boosterGet, "sprite", Art("item_booster_get"));
        Add<BoosterItem>(boosterGet);
        list.Add(boosterGet);
        GameObject itemLine = Obj("ItemLine", holder);
        Add<SpriteRenderer>(itemLine, "sprite", Art("item_line"));
        Add<ItemLine>(itemLine);
        list.Add(itemLine);
        // Particle effects: art only.
        foreach (string name in new[] { "BlockCrash", "CoinBrickCrash", "BallAddGet", "FireLine", "ItemBoosterLine" })
        {
            // Each effect uses a sprite with the same name as its object.
            GameObject effect = Obj(name, holder);
            Add<SpriteRenderer>(effect, "sprite", Art(name));
            list.Add(effect);
        }
        return list.ToArray();
    }

    static GameObject Block<T>(Transform holder, string name, bool pickup, string sprite) where T : CBlock
    {
        GameObject go = Obj(name, holder);
        // Solid blocks go on the "block" layer so balls bounce off them; pickups keep the default
        // layer.
        if (!pickup) go.layer = LayerMask.NameToLayer("block");
        SpriteRenderer art = Add<SpriteRenderer>(go, "sprite", Art(sprite));
        SpriteRenderer damage = Add<SpriteRenderer>(Obj("Damage", go.transform), "sprite", Art("brick_damage"));
        TextMeshPro life = Add<TextMeshPro>(Obj("Life", go.transform));
        // A solid box is 0.78 wide, leaving a 0.02 gap inside a 0.8 column. Pickups are 0.5-wide
        // triggers that balls pass through.
        float size = pickup ? 0.5f : 0.78f;
        BoxCollider2D box = Add<BoxCollider2D>(go, "size", new Vector2(size, size), "isTrigger", pickup);
        // Every block gets the same four references: art, a Damage overlay, a Life text and its
        // collider.
        Add<T>(go, "spriteRenderer", art, "damageSpriteRenderer", damage, "textLife", life, "collider2D", box);
        return go;
    }

    // ---- building helpers ----

    static Camera MakeCamera()
    {
        GameObject go = Obj("Main Camera", null, 0f, 0f, -10f);
        // The MainCamera tag lets Camera.main find this camera.
        go.tag = "MainCamera";
        return Add<Camera>(go, "orthographicSize", CameraSize);
    }

    /// <summary>A new object at a local position. A scene root waits inactive until Wake, so no script
    /// wakes before the whole scene holds its references, as when Unity loads a scene file.</summary>
    static GameObject Obj(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f)
    {
        return Place(new GameObject(name), parent, x, y, z);
    }

    /// <summary>A UI object (with a RectTransform).</summary>
    static GameObject Ui(string name, Transform parent)
    {
        // The RectTransform is created with the object, so UI objects never carry a plain
        // Transform.
        return Place(new GameObject(name, typeof(RectTransform)), parent, 0f, 0f, 0f);
    }

    static GameObject Place(GameObject go, Transform parent, float x, float y, float z)
    {
        // A root starts inactive and waits in roots for Wake. Children are not tracked, because
        // they become active with their root.
        if (parent == null)
        {
            go.SetActive(false);
            roots.Add(go);
        }
        else
        {
            // worldPositionStays false keeps the parent's frame, so the position set next is
            // relative to the parent.
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static GameObject Off(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>Activates the scene's roots in order: Awake and OnEnable run now, Start before the next Update.</summary>
    static void Wake()
    {
        // Copying and clearing before activating means that roots created during Awake or OnEnable
        // go into a fresh list instead of the one being looped over.
        GameObject[] all = roots.ToArray();
        roots.Clear();
        foreach (GameObject go in all) go.SetActive(true);
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        return Add<TextMeshProUGUI>(Ui(name, parent), "text", text);
    }

    static InputField InputBox(string name, Transform parent, string text)
    {
        return Add<InputField>(Ui(name, parent), "text", text);
    }

    /// <summary>A switch with its On and Off art; a tap reports to the handler, as the scene wires it.</summary>
    static UGUIToggle Toggle(string name, Transform parent, Action<bool> onChange)
    {
        GameObject go = Ui(name, parent);
        UGUIToggle toggle = Add<UGUIToggle>(go, "on", Ui("On", go.transform), "off", Off(Ui("Off", go.transform)));
        // The handler is assigned, not added, so it replaces any earlier one.
        toggle.onValueChanged = onChange;
        return toggle;
    }

    static GameObject Popup<T>(string name, Transform parent, List<APPopupHandler> popups) where T : APPopupHandler
    {
        // Each popup starts hidden and is added to the list that APPopupManager receives.
        GameObject go = Off(Ui(name, parent));
        popups.Add(Add<T>(go));
        return go;
    }

    static Sprite Art(string name)
    {
        // Resources.Load returns null for an unknown name, which leaves that sprite unset instead
        // of failing the build.
        return Resources.Load<Sprite>(name);
    }

    static Sprite[] Sprites(params string[] names)
    {
        // The order is kept, so index 0 is the first name: for the shooter, [0] is normal and [1]
        // is booster.
        return Array.ConvertAll(names, Art);
    }

    /// <summary>Adds a component and sets its serialized fields: name, value, name, value...</summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        // The fields are filled right after AddComponent. Because the object is under an inactive
        // root, its Awake has not run yet, as with a scene file.
        Set(c, fields);
        return c;
    }

    /// <summary>
    /// DeclaredOnly, together with the base-class walk in FindField, reaches private fields
    /// declared in base classes, which GetField on the derived type alone would not return.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>Sets fields (public or private, as the inspector would) or settable properties by name.</summary>
    public static void Set(object target, params object[] fields)
    {
        // fields alternates names and values: ("size", v, "isTrigger", true) sets two members.
        for (int i = 0; i < fields.Length; i += 2)
        {
            string name = (string)fields[i];
            FieldInfo f = FindField(target.GetType(), name);
            if (f != null)
            {
                // A value of the wrong type makes FieldInfo.SetValue throw an ArgumentException.
                f.SetValue(target, fields[i + 1]);
                continue;
            }
            // The fallback takes public properties, inherited ones included, such as
            // Behaviour.enabled or Slider.value.
            PropertyInfo p = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            // A name matching neither a field nor a writable property throws MissingFieldException
            // naming the type and the member.
            if (p == null || !p.CanWrite) throw new MissingFieldException(target.GetType().Name, name);
            p.SetValue(target, fields[i + 1]);
        }
    }

    static FieldInfo FindField(Type type, string name)
    {
        // Walks from the component's own type up to object and returns the first declaration
        // found, so a field declared in a derived class hides a base-class field of the same name.
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, Members);
            if (f != null) return f;
        }
        return null;
    }
}
