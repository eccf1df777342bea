/*
 * Persistent singleton that reads the level catalogue at startup and drives loading, reloading and
 * advancing levels. Start parses Levels/LevelMeta line by line: D sets the current category, the
 * color lines set its palette, BG registers the category with the level selection, and each L line
 * lightweight-loads one level file into that category. LoadLevel blocks input, clears the
 * character controller's level state, then loads the tiles in a coroutine whose onLoad callback
 * hands them to the controller and starts the landing. blockInput is static and is also set and
 * cleared by other components.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameManager : MonoBehaviour {

    // Singleton
    public static GameManager instance = null;
    
    public CharController cc;
    public LevelSelection ls;

    public GameObject Hidden;
    public LogoAnimation Logo;

    private int lvl_id = 0;

    Level loadedLevel;

    public PlayerData playerData;

    public Canvas gameCanvas;
    public Animator gameCanvasAnimator;

    /// <summary>
    /// The first instance becomes the shared instance, and any later copy destroys its own
    /// GameObject; player data is rooted at the platform's persistent data path.
    /// </summary>
    void Awake() {
        // Singleton
        if (instance == null) {
            instance = this;
        } else {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
        
        playerData = new PlayerData(Application.persistentDataPath);
    }

    void Start() {
        // Get Meta data
        Hidden = GameObject.Find("Hidden");
        Hidden.SetActive(false);

        List<string> lines = TextAssetToList(Resources.Load("Levels/LevelMeta") as TextAsset);
        string categoryName = string.Empty;
        Color cP = Color.white;
        Color cN = Color.white;
        Color cH = Color.white;
        Color cT = Color.white;
        Color bg = Color.white;
        // Order matters: BG registers whichever colors are current, so a category's color lines
        // must come before its BG line, and any color a category does not set carries over from
        // the previous one.
        for (int li = 0; li < lines.Count; li++) {
            string line = lines[li];
            if (line.StartsWith("D ")) {
                categoryName = line.Substring(2, line.Length - 2);
                continue;
            }
            if (line.StartsWith("CP ")) {
                ColorUtility.TryParseHtmlString(line.Substring(3, line.Length - 3), out cP);
                continue;
            }
            if (line.StartsWith("CN ")) {
                ColorUtility.TryParseHtmlString(line.Substring(3, line.Length - 3), out cN);
                continue;
            }
            if (line.StartsWith("CH ")) {
                ColorUtility.TryParseHtmlString(line.Substring(3, line.Length - 3), out cH);
                continue;
            }
            if (line.StartsWith("CT ")) {
                ColorUtility.TryParseHtmlString(line.Substring(3, line.Length - 3), out cT);
                continue;
            }
            if (line.StartsWith("BG ")) {
                ColorUtility.TryParseHtmlString(line.Substring(3, line.Length - 3), out bg);
                ls.AddCategoryMeta(categoryName, cP, cN, cH, cT, bg);
                continue;
            }
            if (line.StartsWith("L ")) {
                // For example, category "Bajo Galaxy" with line "L 3" loads Resources path
                // "Levels/Bajo Galaxy/3"; ids count up from 1 across all categories in file order.
                string path = "Levels/"+categoryName+"/" + line.Substring(2, line.Length - 2);
                Level level = new Level();
                level.id = ++lvl_id;
                level.LoadLightweight(TextAssetToList(Resources.Load(path) as TextAsset));
                ls.AddLevelToCategory(categoryName, level);
            }
        }
        
            
        gameCanvas = GameObject.Find("Game Canvas").GetComponent<Canvas>();
        gameCanvasAnimator = gameCanvas.GetComponent<Animator>();

    }

    public void HideLogo() {
        Logo.gameObject.SetActive(false);
    }

    public void ShowLogo() {
        Logo.gameObject.SetActive(true);
    }

    public void GameStart() {
        gameCanvasAnimator.SetTrigger("LandingToMainMenu");
    }

    public void UnloadLevel() {
        cc.UnloadLevelValues();
    }
    
    public void LoadLevel(Level level) {
        // Ignored while the controller is in a transition; otherwise input stays blocked here and
        // is not released within this method.
        if (cc._inTransition) {
            return;
        }
        blockInput = true;
        UnloadLevel();
        // Runs only after LoadValuesCoroutine has instantiated every pending tile, so the
        // controller receives complete faces.
        level.onLoad = () => {
            ls.Disable(level);
            cc.LoadLevelValues(level.pos, level.loadedFF, level.loadedXF, level.loadedYF);

            loadedLevel = level;

            cc.initCube(false);

            Color fromColor = level.go.GetComponent<MeshRenderer>().material.color;
            Color toColor = ls.GetCMetas().planet;

            cc.ze_cube.SetActive(true);
            StartCoroutine(cc.CharacterLanding(2, level.go.transform, fromColor, toColor));
        };

        StartCoroutine(level.LoadValuesCoroutine());
    }

    /// <summary>
    /// Does nothing until a level has been loaded.
    /// </summary>
    public void ReloadLevel() {
        if (loadedLevel == null) {
            return;
        }
        StartCoroutine(cc.RestartCoroutine(loadedLevel, 2));
    }

    public void NextLevel() {
        if (loadedLevel == null) {
            return;
        }
        // At the last level GetNextLevel gives null and nothing changes; loadedLevel is only
        // updated when a next level exists.
        Level l = ls.GetNextLevel(loadedLevel);
        if (l != null) {
            StartCoroutine(cc.RestartCoroutine(l, 2));
            loadedLevel = l;
        }
    }

    public Level GetLoadedLevel() {
        return loadedLevel;
    }

    public List<string> TextAssetToList(TextAsset ta) {
        // Splits on '\n' and strips '\r', so CRLF files parse the same as LF files; tabs are
        // removed anywhere in a line, and blank lines stay as empty strings.
        List<string> list = new List<string>(ta.text.Split('\n'));
        for (int i = 0; i < list.Count; i++) {
            list[i] = list[i].Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty);
        }
        return list;
    }

    /// <summary>
    /// Shared flag read by other components, such as DynamicBackground, to skip actions during
    /// transitions.
    /// </summary>
    public static bool blockInput;

    public void BlockInput() {
        blockInput = true;
    }

    public void UnlockInput() {
        blockInput = false;
    }

}
