/*
 * Builds the game scene in code, making each object and filling every script field that the game's
 * scripts read. Prefabs makes, once, an inactive holder of templates that survives scene loads,
 * and registers three of them by name. Game then builds the camera, a canvas whose animator
 * triggers decide which panels are on, the level-complete and dialog UI, the planet with the
 * character, level selection, the logo and the managers with their buttons. Last, it gives the
 * Loader the GameManager and ResourcePool templates. Each script object is made before the buttons
 * that call its methods, because those calls are bound to it as they are added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class Scenes
{
    static GameObject prefabs, gameManagerPrefab, resourcePoolPrefab;

    /// <summary>
    /// Makes a one-channel 44100 Hz clip of the given length; for example 0.2 s gives (int)(0.2 ×
    /// 44100) = 8820 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    /// <summary>
    /// The prefabs, kept under an inactive holder that outlives scene loads, so they wake only as
    /// copies.
    /// </summary>
    static void Prefabs()
    {
        // The implicit bool test fails before the first call and also after Engine.Reset has
        // destroyed the holder along with everything else, so a fresh start builds new templates
        // instead of reusing dead ones.
        if (prefabs) return;
        prefabs = Obj("Prefabs", null);
        // With the holder inactive, the wake pass that follows the scene build skips its whole
        // tree, so template scripts never receive Awake, Start or Update.
        prefabs.SetActive(false);
        // Marks the holder's tree as kept, so later scene loads spare it and the early return
        // above stops a second set from being made.
        Object.DontDestroyOnLoad(prefabs);
        Transform p = prefabs.transform;
        gameManagerPrefab = Obj("GameManager", p, typeof(GameManager));
        resourcePoolPrefab = Obj("ResourcePool", p, typeof(ResourcePool));

        // Template for the level cubes. LevelInfo's text meshes and lock sprite sit under a Holder
        // child, and the lock starts inactive; copies keep that, since cloning carries over each
        // object's own active flag.
        GameObject cube = Obj("Level Cube", p, typeof(MeshRenderer), typeof(BoxCollider), typeof(LevelInfo), typeof(KeyboardControl));
        cube.layer = LayerMask.NameToLayer("MenuRaycast");
        Transform holder = Obj("Holder", cube.transform).transform;
        LevelInfo info = cube.GetComponent<LevelInfo>();
        info.tm = Obj("Name", holder, typeof(TextMesh)).GetComponent<TextMesh>();
        info.tm2 = Obj("Best", holder, typeof(TextMesh)).GetComponent<TextMesh>();
        info.lockSprite = Obj("Lock", holder, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        info.lockSprite.gameObject.SetActive(false);
        Resources.Register("Level Cube", cube);

        GameObject rocks = Obj("rocks1", p, typeof(BlockMeta));
        rocks.GetComponent<BlockMeta>().walls = new[] { true, true, true, true };
        Obj("Model", rocks.transform);
        Resources.Register("space/rocks1", rocks);

        GameObject ship = Obj("ship1", p);
        // Player.Grid prints a tile tagged Finish as S, so ship copies placed on a face show up in
        // the printed grid.
        ship.tag = "Finish";
        Obj("Ship", ship.transform, typeof(Animator));
        Resources.Register("space/ship1", ship);
    }

    /// <summary>
    /// Creates a child and sets its local position, and its local rotation from Euler angles in
    /// degrees.
    /// </summary>
    static Transform Place(string name, Transform parent, Vector3 position, Vector3 euler)
    {
        Transform t = Obj(name, parent).transform;
        t.localPosition = position;
        t.localEulerAngles = euler;
        return t;
    }

    /// <summary>
    /// Panels start inactive; the trigger handler set up in Game is what turns them on.
    /// </summary>
    static Transform Panel(string name, Transform parent)
    {
        Transform panel = Obj(name, parent, typeof(RectTransform)).transform;
        panel.gameObject.SetActive(false);
        return panel;
    }

    /// <summary>Scene 0: the game. The canvas animator's triggers show its screens.</summary>
    public static void Game()
    {
        Prefabs();
        Camera();
        GameObject hidden = Obj("Hidden", null);

        Transform canvas = Obj("Game Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(Animator)).transform;
        Transform menu = Panel("Main Menu", canvas), selection = Panel("Level Selection", canvas), hud = Panel("Level HUD", canvas);
        Transform toLanding = Panel("Back To Main Menu", canvas), toLevels = Panel("Back To Levels", canvas);
        // Maps each animator trigger to the panels it shows; every other panel in the handler's
        // list is switched off, and a trigger not in the map changes nothing. For example
        // "ToLevel" turns on the HUD and back-to-levels and turns off the menu, selection and
        // back-to-landing.
        var screens = new Dictionary<string, Transform[]> {
            { "LandingToMainMenu", new[] { menu } }, { "LevelSelectionToMainMenu", new[] { menu } },
            { "MainMenuToLevelSelection", new[] { selection, toLanding } }, { "FromLevel", new[] { selection, toLanding } },
            { "ToLevel", new[] { hud, toLevels } } };
        canvas.GetComponent<Animator>().triggered = trigger => {
            if (screens.ContainsKey(trigger))
                foreach (Transform screen in new[] { menu, selection, hud, toLanding, toLevels })
                    screen.gameObject.SetActive(screens[trigger].Contains(screen));
        };

        LevelCanvasController lcc = Obj("Level Complete", canvas, typeof(RectTransform), typeof(CanvasGroup), typeof(LevelCanvasController)).GetComponent<LevelCanvasController>();
        lcc.cg = lcc.GetComponent<CanvasGroup>();
        // Starts fully transparent, so Player's show command prints none of its texts until its
        // alpha rises.
        lcc.cg.alpha = 0;
        var words = new Dictionary<string, string> { { "levelComplete", "Level Complete" }, { "steps", "Steps" }, { "best", "Best" }, { "newBest", "New Best!" } };
        // Each public Text field gets a child Text named after the field, labelled from words or
        // left empty when the name is not there. If a public field with that name plus Shadow
        // exists, it gets a Shadow on that object. For example, steps gets "Steps" and stepsShadow
        // that Shadow.
        foreach (FieldInfo f in typeof(LevelCanvasController).GetFields().Where(f => f.FieldType == typeof(Text)))
        {
            Text text = Add<Text>(f.Name, lcc.transform);
            text.text = words.GetValueOrDefault(f.Name, "");
            f.SetValue(lcc, text);
            typeof(LevelCanvasController).GetField(f.Name + "Shadow")?.SetValue(lcc, text.gameObject.AddComponent<Shadow>());
        }
        lcc.newBest.gameObject.SetActive(false);

        DialogManager dm = Obj("Dialogs", canvas, typeof(RectTransform), typeof(DialogManager)).GetComponent<DialogManager>();
        dm.bgCg = Add<CanvasGroup>("Dialog Background", dm.transform);
        dm.bgCg.gameObject.SetActive(false);
        // Each dialog is an inactive panel holding a Text first and a Close button second; reqText
        // below depends on that order, because it takes child 0.
        RectTransform Dialog(string name, string text)
        {
            var rt = (RectTransform)Panel(name, dm.transform);
            Add<Text>("Text", rt).text = text;
            Button("Close", rt, dm.CloseOpenDialog);
            return rt;
        }
        RectTransform Galaxy(string name)
        {
            // For example Galaxy("Bajo") makes the panel "Bajo Dialog" showing "Bajo Galaxy", and
            // its Buy button calls IAPBuy("bajo").
            RectTransform rt = Dialog(name + " Dialog", name + " Galaxy");
            Button("Buy", rt, () => dm.IAPBuy(name.ToLower()));
            return rt;
        }
        dm.bajoRt = Galaxy("Bajo");
        dm.capoRt = Galaxy("Capo");
        dm.doitRt = Galaxy("Doit");
        dm.echoRt = Galaxy("Echo");
        dm.infoRt = Dialog("Info Dialog", "");
        dm.reqText = dm.infoRt.GetChild(0).GetComponent<Text>();
        dm.creditsRt = Dialog("Credits Dialog", "Credits");

        // The character sits under Planet, Cube and Face, and CharController is given the cube,
        // its face children and both animators by hand.
        Transform planet = Obj("Planet", null, typeof(Animator)).transform;
        GameObject cube = Obj("Cube", planet, typeof(MeshRenderer));
        GameObject face = Obj("Face", cube.transform);
        CharController cc = Obj("Character", face.transform, typeof(AudioSource), typeof(Animator), typeof(CharController)).GetComponent<CharController>();
        // At local (0, 2, 0) the character falls in Player.Grid's centre cell: row round(1 - 0) =
        // 1, column round(0 + 1) = 1, index 4.
        cc.transform.localPosition = new Vector3(0, 2, 0);
        cc.ze_cube = cube;
        cc.ze_face = face;
        cc.FrontFace = Obj("FrontFace", cube.transform);
        cc.BackFace = Obj("BackFace", cube.transform);
        // The top and right faces are turned 90 degrees about x and -90 about z; Player.Grid reads
        // their tiles by local x and z, whatever the turn.
        cc.TopFace = Place("TopFace", cube.transform, Vector3.zero, new Vector3(90, 0, 0)).gameObject;
        cc.RightFace = Place("RightFace", cube.transform, Vector3.zero, new Vector3(0, 0, -90)).gameObject;
        cc.BacksideContent = Obj("BacksideContent", cube.transform);
        cc.Hidden = hidden;
        cc.animator = cc.GetComponent<Animator>();
        cc.outerAnimator = planet.GetComponent<Animator>();
        cc.cameraStart = Place("Camera Start", null, Vector3.zero, Vector3.zero);
        cc.cameraEnd = Place("Camera End", null, new Vector3(0, 0, -15), Vector3.zero);
        cc.levelEndTransform = Place("Level End", null, Vector3.zero, new Vector3(20, -20, 0));
        cc.lcc = lcc;
        cc.levelText = Obj("Level Text", null, typeof(TextMesh)).GetComponent<TextMesh>();
        cc.planetRotateClip = Clip("rotate", 0.4f);
        cc.moveClips = new[] { Clip("move1", 0.2f), Clip("move2", 0.2f) };
        cc.failMoveClip = Clip("fail", 0.2f);
        cc.takeoffClip = Clip("takeoff", 1);
        // The step counters start at alpha 0 inside the HUD, so show leaves them out until the
        // group becomes visible.
        cc.uiStepCountContainer = Add<CanvasGroup>("Step Container", hud);
        cc.uiStepCountContainer.alpha = 0;
        cc.uiStepCount = Add<Text>("Steps", cc.uiStepCountContainer.transform);
        cc.uiBestCount = Add<Text>("Best", cc.uiStepCountContainer.transform);

        LevelSelection ls = Obj("LevelSelection", null).AddComponent<LevelSelection>();
        ls.cam = Obj("Level Selection Camera", null, typeof(Camera)).GetComponent<Camera>();
        ls.lcc = lcc;
        // Level selection writes to the same two Text objects as the character, so both share one
        // steps and best display.
        ls.stepsCount = cc.uiStepCount;
        ls.bestCount = cc.uiBestCount;
        ls.categoryName = Add<Text>("Category Name", selection);
        ls.categoryName.text = "Alto Galaxy";
        ls.dbg = Obj("Dynamic Background", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(DynamicBackground)).GetComponent<DynamicBackground>();

        LogoAnimation logo = Obj("Logo", null).AddComponent<LogoAnimation>();
        logo.cube = Obj("Logo Cube", logo.transform).transform;
        logo._l = Place("l", logo.transform, new Vector3(-2.5f, 0, 0), Vector3.zero);
        logo._i = Place("i", logo.transform, new Vector3(-1.5f, 0, 0), Vector3.zero);
        logo._n = Place("n", logo.transform, new Vector3(-0.5f, 0, 0), Vector3.zero);
        logo._k = Place("k", logo.transform, new Vector3(0.5f, 0, 0), Vector3.zero);
        logo._3 = Place("3", logo.transform, new Vector3(1.5f, 0, 0), Vector3.zero);
        logo._d = Place("d", logo.transform, new Vector3(2.5f, 0, 0), Vector3.zero);
        logo._escape = Place("escape", logo.transform, new Vector3(0, -1, 0), Vector3.zero);
        logo._inter = Place("inter", logo.transform, new Vector3(0, -1.5f, 0), Vector3.zero);
        Obj("Text", logo._escape, typeof(TextMesh));
        Obj("Text", logo._inter, typeof(TextMesh));

        IAPManager iap = Obj("IAPManager", null).AddComponent<IAPManager>();
        InputManager input = Obj("InputManager", null).AddComponent<InputManager>();
        input.backToLanding = (RectTransform)toLanding;
        input.backToLevels = (RectTransform)toLevels;
        // The back panels themselves get Button components. Player finds buttons by object name,
        // so a command such as "button Back To Levels" presses this one.
        toLanding.gameObject.AddComponent<Button>().onClick.AddListener(ls.FromLevelSelectionToMainMenu);
        toLevels.gameObject.AddComponent<Button>().onClick.AddListener(ls.TransitionToMenu);
        Button("Play", menu, ls.FromMainMenuToLevelSelection);
        Button("Credits", menu, dm.OpenCreditsDialog);
        Button("Restore Purchases", menu, iap.RestorePurchases);
        Button("Restart Game", menu, cc.Restart);
        Button("Previous Galaxy", selection, () => ls.ChangeCategory(-1));
        Button("Next Galaxy", selection, () => ls.ChangeCategory(1));
        Button("Restart", hud, ls.RestartLevel);
        Button("Next Level", hud, ls.NextLevel);

        Obj("Swipe", null, typeof(Swipe));
        MusicManager music = Obj("MusicManager", null, typeof(AudioSource), typeof(MusicManager)).GetComponent<MusicManager>();
        music.gameClips = new[] { Clip("music1", 3), Clip("music2", 4), Clip("music3", 5) };
        Obj("FPSDisplay", null, typeof(FPSDisplay));
        Obj("PlatformCompilationManager", null, typeof(PlatformCompilationManager)).GetComponent<PlatformCompilationManager>().ppp = new PostProcessingProfile();

        // Created last, and handed the inactive templates themselves rather than copies.
        Loader loader = Obj("Loader", null).AddComponent<Loader>();
        loader.gameManager = gameManagerPrefab;
        loader.resourcePool = resourcePoolPrefab;
    }
}
