/*
 * Builds a grid of level cubes for one category at a time, lays it out to fit the screen, and
 * animates it in and out around gameplay. Levels and per-category colors are registered through
 * AddLevelToCategory and AddCategoryMeta. ShowCategoryLevels then runs GenerateLevelMenu,
 * OnScreenResize and Enable in that order, and OnScreenResize also links each cube to its
 * KeyboardControl neighbours. Update moves the shared hoveredCube with the mouse or arrow axes and
 * sends clicks through CanPlayLevel to GameManager. Disable slides and fades the grid when a level
 * starts; TransitionToMenu rebuilds it and ripples it back, holding GameManager.blockInput until
 * that finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelection : MonoBehaviour
{
    public int levelsPerRowLandscape = 5;
    public int levelsPerRowPortrait = 3;
    /// <summary>
    /// cam is used for layout and mouse-over raycasts; maincam, taken from Camera.main in Start, is
    /// used for click raycasts.
    /// </summary>
    public Camera cam, maincam;
    public Text categoryName;
    public LevelCanvasController lcc;
    public Text stepsCount, bestCount;

    // active : Only then the keyboard Input works
    public bool active = true;
    /// <summary>
    /// In OnScreenResize, every child of this transform turns to face the camera position plus this
    /// offset.
    /// </summary>
    public Vector3 lookAtOffset = new Vector3(0, 10, 0);


    // Grouping 
    private Dictionary<string, List<Level>> levels = new Dictionary<string, List<Level>>();
    /// <summary>
    /// Every category that is shown must have an entry here, because several methods index it
    /// directly and the dictionary indexer throws on a missing key.
    /// </summary>
    private Dictionary<string, CategoryMeta> cmetas = new Dictionary<string, CategoryMeta>();
    private GameManager gm;

    private List<GameObject> levelCubes = new List<GameObject>();

    /// <summary>
    /// resolution is the full screen size; offsetResolution is the layout area with the header
    /// removed, e.g. 1920x1080 becomes 1920x810.
    /// </summary>
    private Vector2 resolution, offsetResolution;
    private Vector3 mousePos;

    // header height offset
    private float headerOffset = 0.25f;

    /// <summary>
    /// Current category. It stays null until a category is first shown, and CanPlayLevel and the
    /// color lookups depend on it.
    /// </summary>
    private string category;
    private GameObject levelCube;
    /// <summary>
    /// The highlighted cube, moved by both the mouse and the keyboard; Fire1 acts on it.
    /// </summary>
    private GameObject hoveredCube;

    /// <summary>
    /// The axis flags latch a held direction so it moves one step until the axis returns to zero.
    /// lookAtMouseLock suspends mouse hover and is cleared by Enable and TransitionToMenu.
    /// </summary>
    private bool axisDownV, axisDownH, lookAtMouseLock;
    /// <summary>
    /// Kept so that Enable and Disable can stop each other's running animation before starting
    /// their own.
    /// </summary>
    private Coroutine enableCrt, disableCrt;

    public DynamicBackground dbg;
    private Coroutine catColorCrt;

    /// <summary>
    /// Records the starting screen size so that ResolutionCheck has a baseline to compare against.
    /// </summary>
    private void Awake()
    {

        resolution = new Vector2(Screen.width, Screen.height);
        offsetResolution = new Vector2(Screen.width, Screen.height - Screen.height * headerOffset);
    }

    private void Start()
    {
        gm = GameManager.instance;
        gm.ls = this;

        // The prefab must carry MeshRenderer, LevelInfo and KeyboardControl components, since
        // their GetComponent results are used without null checks.
        levelCube = (GameObject)Resources.Load("Level Cube");
        // No cubes exist yet, so at this point this call only resets the camera aspect.
        OnScreenResize();

        // Seeded so that LookAtMouse does nothing until the mouse actually moves.
        mousePos = Input.mousePosition;

        maincam = Camera.main;
    }

    public void FromMainMenuToLevelSelection()
    {
        if (GameManager.blockInput)
            return;
        GameManager.instance.gameCanvasAnimator.SetTrigger("MainMenuToLevelSelection");
        GameManager.instance.HideLogo();
        // Returns to the last viewed category, or else to the first key; First throws if no
        // category has been registered.
        string cat = category == null ? levels.Keys.First() : category;

        ShowCategoryLevels(cat);
    }


    public void FromLevelSelectionToMainMenu()
    {
        if (GameManager.blockInput)
            return;
        GameManager.instance.gameCanvasAnimator.SetTrigger("LevelSelectionToMainMenu");
        GameManager.instance.ShowLogo();

        // Passing null destroys all cubes.
        ShowCategoryLevels(null);
    }



    public void ShowCategoryLevels(string cat)
    {
        if (cat == null)
        {
            // Clear 
            levelCubes.RemoveAll(o => { Destroy(o); return true; });
        }
        else
        {
            // The order matters: the cubes must exist before OnScreenResize sizes them, and Enable
            // reads the first cube's scale as the target scale of its pop-in.
            GenerateLevelMenu(cat);
            OnScreenResize();
            Enable();

            lcc.mainColor = cmetas[cat].text;
            dbg.BlendColor(cmetas[cat].background, 1f);
        }
    }
    /// <summary>
    /// Polls the screen size each frame; on a change it recomputes the header-reduced area and lays
    /// out the grid again.
    /// </summary>
    private void ResolutionCheck()
    {
        if (resolution.x != Screen.width
                || resolution.y != Screen.height)
        {
            resolution.x = Screen.width;
            resolution.y = Screen.height;
            offsetResolution = new Vector2(Screen.width, Screen.height - Screen.height * headerOffset);
            OnScreenResize();
        }
    }
    // Update is called once per frame
    private void Update()
    {
        // Runs before the active check, so mouse hover keeps updating while the menu is inactive
        // or a dialog is open.
        LookAtMouse();

        // Do not do anything when 
        // Dialog Manager is open 
        if (!active || DialogManager.Instance.isDlgOpen)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // Only colliders on the MenuRaycast layer within 100 units are hit.
            Ray r = maincam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(r, out hit, 100f, LayerMask.GetMask("MenuRaycast")))
            {
                OnClickCube(hit.collider.gameObject);
            }
        }


        ResolutionCheck();

        // Releases the latch once the axis is back at zero, so the next press counts as a new
        // step.
        if (axisDownH && Input.GetAxisRaw("Horizontal") == 0)
        {
            axisDownH = false;
        }

        if (axisDownV && Input.GetAxisRaw("Vertical") == 0)
        {
            axisDownV = false;
        }
        if (!axisDownH)
        {
            if (Input.GetAxisRaw("Horizontal") > 0)
            {
                axisDownH = true;
                // kc is null when nothing is hovered; the hoveredCube test before kc.right
                // short-circuits, so no null access happens.
                KeyboardControl kc = hoveredCube ? hoveredCube.GetComponent<KeyboardControl>() : null;
                if (hoveredCube && kc.right)
                {
                    // Steps to the neighbour that OnScreenResize stored. A null neighbour leaves
                    // the hover unchanged.
                    OnHoverCube(kc.right);
                }
            }
            else if (Input.GetAxisRaw("Horizontal") < 0)
            {
                axisDownH = true;
                KeyboardControl kc = hoveredCube ? hoveredCube.GetComponent<KeyboardControl>() : null;
                if (hoveredCube && kc.left)
                {
                    OnHoverCube(kc.left);
                }
            }
        }

        if (!axisDownV)
        {
            if (Input.GetAxisRaw("Vertical") > 0)
            {
                axisDownV = true;
                KeyboardControl kc = hoveredCube ? hoveredCube.GetComponent<KeyboardControl>() : null;
                if (hoveredCube && kc.up)
                {
                    OnHoverCube(kc.up);
                }
            }
            else if (Input.GetAxisRaw("Vertical") < 0)
            {
                axisDownV = true;
                KeyboardControl kc = hoveredCube ? hoveredCube.GetComponent<KeyboardControl>() : null;
                if (hoveredCube && kc.down)
                {
                    OnHoverCube(kc.down);
                }
            }
        }
        // Select the Cube
        if (Input.GetAxis("Fire1") > 0f && hoveredCube)
        {
            OnClickCube(hoveredCube);
        }


    }



    /// <summary>
    /// Raycasts only on frames where the mouse has moved. A still mouse therefore does not override
    /// a hover set with the keyboard, and a miss keeps the current hover.
    /// </summary>
    private void LookAtMouse()
    {
        if (lookAtMouseLock)
        {
            return;
        }
        if (!Input.mousePosition.Equals(mousePos))
        {
            mousePos = Input.mousePosition;
            Ray r = cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(r, out hit, 100f, LayerMask.GetMask("MenuRaycast")))
            {
                if (hit.collider.gameObject != hoveredCube)
                {
                    OnHoverCube(hit.collider.gameObject);
                }
            }
        }
    }







    /// <summary>
    /// An unknown category returns early and leaves the existing cubes in place. Otherwise the old
    /// cubes are destroyed and one cube is built per level, in list order.
    /// </summary>
    private void GenerateLevelMenu(string cat)
    {
        if (!levels.ContainsKey(cat))
        {
            return;
        }
        // Clear Up
        levelCubes.RemoveAll(o => { Destroy(o); return true; });


        // Set before the loop because cmetas[category] and CanPlayLevel read the field, not the
        // parameter.
        category = cat;

        // Instantiate Cubes
        for (int i = 0; i < levels[cat].Count; i++)
        {
            GameObject go = GameObject.Instantiate(levelCube, transform);
            Level lvl = levels[cat][i];
            // LevelRef is how OnClickCube maps a clicked collider back to its Level.
            go.AddComponent<LevelRef>().reference = lvl;
            levelCubes.Add(go);
            LevelInfo li = go.GetComponent<LevelInfo>();
            li.SetTextColor(cmetas[category].text);
            li.SetName(lvl.levelName);

            if (hoveredCube != go)
            {
                go.GetComponent<MeshRenderer>().material.color = cmetas[category].normal;
            }

            // Passing false tests the lock without opening dialogs. Locked levels show a lock, and
            // playable ones show the stored best score.
            if (!CanPlayLevel(lvl, false))
            {
                li.ShowLock();
            }
            else
            {
                int score = GameManager.instance.playerData.GetBestScore(lvl.levelName);
                li.SetBestScore(score);
            }
        }


        // The list is never empty here, because AddLevelToCategory creates a category key only
        // while adding its first level.
        OnHoverCube(levelCubes[0]);

    }


    /// <summary>
    /// Looks up the position of the level in its own category list and returns the next entry, or
    /// null for the last one.
    /// </summary>
    public Level GetNextLevel(Level current)
    {
        int idx = current.category.IndexOf(current);
        if (idx == current.category.Count - 1)
        {
            return null;
        }
        return current.category[idx + 1];
    }


    /// <summary>
    /// There are two gates. First, the current category must be unlocked; a locked one opens a
    /// purchase dialog for the four listed names and simply fails for any other name. Second, the
    /// total number of completed levels must reach lvl.req: with req 5 and 4 completed, it fails
    /// and shows "at least 5".
    /// </summary>
    private bool CanPlayLevel(Level lvl, bool showDlg)
    {
        // Firstly, if category if locked
        if (!GameManager.instance.playerData.IsCategoryUnlocked(category))
        {
            if (showDlg)
            {
                if (category == "Bajo Galaxy")
                    DialogManager.Instance.OpenIAPDialog("bajo");
                else if (category == "Capo Galaxy")
                    DialogManager.Instance.OpenIAPDialog("capo");
                else if (category == "Doit Galaxy")
                    DialogManager.Instance.OpenIAPDialog("doit");
                else if (category == "Echo Galaxy")
                    DialogManager.Instance.OpenIAPDialog("echo");
            }
            return false;
        }

        if (GameManager.instance.playerData.TotalCompletedLevels() >= lvl.req)
        {
            return true;
        }

        if (showDlg)
            DialogManager.Instance.OpenInfoDialog("at least " + lvl.req);
        return false;
    }

    /// <summary>
    /// The cube must carry a LevelRef, which only cubes built by GenerateLevelMenu have.
    /// </summary>
    private void OnClickCube(GameObject cube)
    {
        Level lvl = cube.GetComponent<LevelRef>().reference;


        if (CanPlayLevel(lvl, true))
        {
            gm.LoadLevel(lvl);
        }
    }


    private void Purchase_Capo()
    {
        IAPManager.Instance.BuyGalaxyCapo();
    }
    private void Purchase_Doit()
    {
        IAPManager.Instance.BuyGalaxyDoit();
    }
    private void Purchase_Echo()
    {
        IAPManager.Instance.BuyGalaxyEcho();
    }


    /// <summary>
    /// Restores the normal color of the previous cube and paints the new one with the hovered color
    /// of the current category; passing null clears the hover.
    /// </summary>
    private void OnHoverCube(GameObject newHoveredCube)
    {
        if (hoveredCube)
        {
            hoveredCube.GetComponent<MeshRenderer>().material.color = cmetas[category].normal;
        }
        hoveredCube = newHoveredCube;
        if (hoveredCube)
        {
            hoveredCube.GetComponent<MeshRenderer>().material.color = cmetas[category].hovered;
        }
    }


    /// <summary>
    /// Picks a column count that gives roughly square cells. For example, 12 cubes in 1920x810:
    /// sqrt(1920*810/12)=360, cols=round(1920/360)=5, rows=ceil(12/5)=3, cubeSize=min(384,270)=270.
    /// The grid is then 1350x810, centred with horizontalOffset 285.
    /// </summary>
    private void OnScreenResize()
    {

        cam.ResetAspect();

        // Empty
        if (levelCubes.Count == 0)
        {
            return;
        }

        // Integer arithmetic is avoided, since offsetResolution is float; with a single cube this
        // gives cols=round(sqrt(w/h)).
        int cols = Mathf.RoundToInt(offsetResolution.x / Mathf.Sqrt(offsetResolution.x * offsetResolution.y / levelCubes.Count));

        // Stored for TransitionFromLevelToMenu, which turns cube indices back into grid
        // coordinates.
        currentCols = cols;
        int rows = Mathf.CeilToInt((float)levelCubes.Count / cols);

        float cubeSize = Mathf.Min(offsetResolution.x / cols, offsetResolution.y / rows);

        float cameraDistance = 50;
        // This is the height of the view in world units at 50 units from the camera, so
        // worldHeight is world units per pixel and cubeSize*worldHeight gives the cell size in
        // world units.
        float frustumHeight = 2.0f * Mathf.Tan(0.5f * cam.fieldOfView * Mathf.Deg2Rad) * cameraDistance;
        float worldHeight = frustumHeight / resolution.y;
        Vector3 localScale = new Vector3(cubeSize * worldHeight * 0.65f, cubeSize * worldHeight * 0.65f, cubeSize * worldHeight * 0.1f);

        float totalHeight = cubeSize * rows;
        float totalWidth = cubeSize * cols;


        float verticalOffset = (offsetResolution.y - totalHeight) / 2;
        float horizontalOffset = (offsetResolution.x - totalWidth) / 2;

        for (int r = 0; r < rows; r++)
        {

            for (int col = 0; col < Mathf.Min(levelCubes.Count - (r * cols), cols); col++)
            {
                GameObject go = levelCubes[r * cols + col];

                // A short last row spreads its cubes across the full width. In the example, 2
                // cubes get cells 675 wide, centred at 337.5 and 1012.5.
                float cellWidth = totalWidth / Mathf.Min(levelCubes.Count - (r * cols), cols);
                float cellHeight = totalHeight / rows;

                float gridX = (cellWidth * (col + 1)) - cellWidth + cellWidth / 2;
                float gridY = (cellHeight * (r + 1)) - cellHeight + cellHeight / 2;

                float screenX = horizontalOffset + gridX;
                // Screen y grows upward, so rows are placed downward from the top of the layout
                // area, leaving the top quarter of the screen for the header.
                float screenY = offsetResolution.y - verticalOffset - gridY;

                Vector3 localPosition = cam.ScreenToWorldPoint(new Vector3(screenX, screenY, cameraDistance));
                go.transform.localPosition = localPosition;
                go.transform.localScale = localScale;

                KeyboardControl kc = go.GetComponent<KeyboardControl>();
                // up always exists for r > 0, because only the last row can be short. down is
                // clamped to the last cube: in the example, index 9 goes down to index
                // min(14,11)=11.
                kc.up = r > 0 ? levelCubes[((r - 1) * cols) + col] : null;
                kc.down = r < rows - 1 && rows > 1 ? levelCubes[Mathf.Min(((r + 1) * cols) + col, levelCubes.Count - 1)] : null;

                // left wraps to the end of the previous row, and from cube 0 it wraps to the last
                // cube.
                kc.left = col > 0 ? levelCubes[(r * cols) + col - 1]
                            : (r > 0 ? levelCubes[((r - 1) * cols) + cols - 1]
                            : levelCubes[levelCubes.Count - 1]);

                // right wraps to the start of the next row, and from the last cube it wraps to
                // cube 0.
                kc.right = col < Mathf.Min(levelCubes.Count - (r * cols), cols) - 1 && Mathf.Min(levelCubes.Count - (r * cols), cols) > 1 ? levelCubes[(r * cols) + col + 1]
                            : (r < rows - 1 ? levelCubes[((r + 1) * cols)]
                            : levelCubes[0]);
            }
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).LookAt(cam.transform.position + lookAtOffset);
        }
    }


    /// <summary>
    /// Steps through the category keys in dictionary order by dir. It stops at either end without
    /// wrapping.
    /// </summary>
    public void ChangeCategory(int dir)
    {
        List<string> keys = levels.Keys.ToList();
        int idx = keys.IndexOf(category);
        if (idx + dir == -1 || idx + dir >= keys.Count)
        {
            return;
        }
        string newCategory = keys[idx + dir];
        categoryName.text = newCategory;
        ShowCategoryLevels(newCategory);

        LerpCategoryColor(cmetas[newCategory].hovered, 1f);
    }

    /// <summary>
    /// Stops any running fade first, so that two coroutines do not write the title color at once.
    /// </summary>
    private void LerpCategoryColor(Color to, float duration)
    {
        if (catColorCrt != null)
        {
            StopCoroutine(catColorCrt);
        }

        catColorCrt = StartCoroutine(LerpCategoryColorCoroutine(to, duration));
    }


    public void SetCountTextColor(Color c)
    {
        this.stepsCount.color = bestCount.color = c;
    }

    /// <summary>
    /// The count texts switch at once, while the title eases from its current color. ratio grows by
    /// deltaTime/duration, which is about 60 frames for 1 second at 60 fps. The final assignment
    /// pins the exact color after the loop.
    /// </summary>
    IEnumerator LerpCategoryColorCoroutine(Color to, float duration)
    {
        float ratio = 0.0f;
        Color from = categoryName.color;
        SetCountTextColor(to);
        while (ratio < 1.0f)
        {
            float m = (1.0f / duration);
            ratio += Time.deltaTime * m;

            float t = CharController.easeOutCubic(ratio);
            categoryName.color = Color.Lerp(from, to, t);
            yield return null;
        }
        categoryName.color = to;
    }


    /// <summary>
    /// Sets blockInput at once; only the end of TransitionFromLevelToMenu clears it, so the other
    /// guarded menu actions stay ignored until the ripple finishes. The cubes are rebuilt and laid
    /// out first, because the ripple reads their scale and currentCols.
    /// </summary>
    public void TransitionToMenu()
    {
        if (GameManager.blockInput)
            return;

        GameManager.blockInput = true;
        GenerateLevelMenu(category);

        ResolutionCheck();
        OnScreenResize();
        Level lvl = gm.GetLoadedLevel();

        OnHoverCube(lvl.go);
        lookAtMouseLock = false;
        // The transition-out and the 1.5-second ripple run at the same time.
        StartCoroutine(gm.cc.TransitionOut(1f, lvl.go));
        StartCoroutine(TransitionFromLevelToMenu(lvl, 1.5f));
    }

    // Enables Menu


    public void Enable()
    {
        // Input turns on immediately, while the pop-in animation is still running.
        active = true;
        if (disableCrt != null)
        {
            StopCoroutine(disableCrt);
        }
        if (enableCrt != null)
        {
            StopCoroutine(enableCrt);
        }

        enableCrt = StartCoroutine(EnableLevelMenu(1f));
        lookAtMouseLock = false;
    }

    // Disables Menu
    public void Disable(Level level)
    {
        // Input stops at once, so clicks cannot reach the grid while it slides away.
        active = false;
        if (enableCrt != null)
        {
            StopCoroutine(enableCrt);
        }
        if (disableCrt != null)
        {
            StopCoroutine(disableCrt);
        }

        disableCrt = StartCoroutine(DisableLevelMenu(level, 1f));

    }


    public void SelectLevel(int i)
    {
    }


    public void RestartLevel()
    {
        if (GameManager.blockInput)
            return;
        gm.ReloadLevel();
    }


    public void NextLevel()
    {
        if (GameManager.blockInput)
            return;
        gm.NextLevel();
    }


    /// <summary>
    /// Scales every cube from zero to the layout scale, one after another. Cube i grows during
    /// [offset*i, offset*i+L]. For 6 cubes, offset is 0.08, so the last cube grows from 0.40 to
    /// 0.80, and every cube has finished before ratio reaches 1.
    /// </summary>
    private IEnumerator EnableLevelMenu(float duration)
    {
        bool[] finalizedCubes = new bool[levelCubes.Count];
        float ratio = 0.0f;
        float L = 0.4f;

        // Relies on OnScreenResize having already set this scale; every cube shares it.
        Vector3 endScale = levelCubes[0].transform.localScale;

        for (int i = 0; i < levelCubes.Count; i++)
        {

            levelCubes[i].transform.localScale = Vector3.zero;
        }

        // (1 - (1 - L)) equals L, so start times are staggered by L / (count - 1). A single cube
        // starts at once.
        float offset = (1 - (1 - L)) / Mathf.Max(1, levelCubes.Count - 1);
        while (ratio < 1.0f)
        {
            float m = (1.0f / duration);
            ratio += Time.deltaTime * m;

            float t = CharController.EaseOutBack(ratio);

            if (ratio < levelCubes.Count * offset + 2 * L)
            {
                for (int i = 0; i < levelCubes.Count; i++)
                {
                    float idleStart = offset * i;
                    float idleEnd = offset * i + L;
                    if (ratio > idleStart && ratio <= idleEnd)
                    {
                        // Transition here
                        float x = (ratio - idleStart) / (idleEnd - idleStart);
                        x = CharController.EaseOutBack(x);
                        // LerpUnclamped keeps the EaseOutBack overshoot, so cubes briefly grow
                        // past their final size.
                        levelCubes[i].transform.localScale = Vector3.LerpUnclamped(Vector3.zero, endScale, x);

                    }
                    else if (!finalizedCubes[i] && ratio > idleEnd)
                    {
                        // Snaps each cube to its exact size once, even when a long frame skipped
                        // past the end of its window.
                        finalizedCubes[i] = true;
                        levelCubes[i].transform.localScale = endScale;
                    }

                }
            }


            yield return null;
        }


    }


    /// <summary>
    /// Hides the chosen level's object and, over the duration, moves every other cube by the
    /// negative of that object's local position while fading its material and label alpha from 1 to
    /// 0. Afterwards, all cubes are deactivated and returned to their start positions at full
    /// alpha.
    /// </summary>
    private IEnumerator DisableLevelMenu(Level level, float duration)
    {
        float ratio = 0.0f;

        level.go.SetActive(false);
        gm.gameCanvasAnimator.SetTrigger("ToLevel");
        Vector3[] endPos = new Vector3[this.levelCubes.Count];
        Vector3[] startPos = new Vector3[this.levelCubes.Count];
        LevelInfo[] lvlInfos = new LevelInfo[this.levelCubes.Count];
        for (int i = 0; i < this.levelCubes.Count; i++)
        {
            GameObject go = this.levelCubes[i];
            startPos[i] = go.transform.localPosition;
            endPos[i] = go.transform.localPosition - level.go.transform.localPosition;
            lvlInfos[i] = go.GetComponent<LevelInfo>();
        }
        while (ratio < 1.0f)
        {
            float m = (1.0f / duration);
            ratio += Time.deltaTime * m;

            float t = CharController.easeOutCubic(ratio);
            for (int i = 0; i < this.levelCubes.Count; i++)
            {
                GameObject go = this.levelCubes[i];
                if (go == level.go) continue;
                go.transform.localPosition = Vector3.Lerp(
                    startPos[i],
                    endPos[i],
                    t
                );
                Color c = go.GetComponent<MeshRenderer>().material.color;
                c.a = 1.0f - t;
                go.GetComponent<MeshRenderer>().material.color = c;
                // modifiy text alpha
                lvlInfos[i].alpha = 1.0f - t;
            }
            yield return null;
        }

        for (int i = 0; i < this.levelCubes.Count; i++)
        {
            GameObject go = this.levelCubes[i];
            go.SetActive(false);
            go.transform.localPosition = startPos[i];
            Color c = go.GetComponent<MeshRenderer>().material.color;
            c.a = 1.0f;
            go.GetComponent<MeshRenderer>().material.color = c;
            // modifiy text alpha
            lvlInfos[i].alpha = 1.0f;
        }
    }

    /// <summary>
    /// Hides the cube of the level just left and regrows the others outward from it. For 5 columns,
    /// offset is 0.4/4=0.1. With the level at index 7 (column 2, row 1), cube 0 lies at distance
    /// sqrt(5)≈2.24, so it grows from 0.224 to 0.624. If the level's object is not among the cubes,
    /// the ripple starts from grid cell (0,0).
    /// </summary>
    private IEnumerator TransitionFromLevelToMenu(Level level, float duration)
    {
        bool[] finalizedCubes = new bool[levelCubes.Count];

        float ratio = 0.0f;
        float lx = 0;
        float ly = 0;

        float L = 0.4f;

        gm.gameCanvasAnimator.SetTrigger("FromLevel");
        Vector3 endScale = levelCubes[0].transform.localScale;

        for (int i = 0; i < levelCubes.Count; i++)
        {
            if (levelCubes[i].gameObject == level.go)
            {
                // Integer division gives the row; both values use currentCols from the last
                // layout.
                lx = i % currentCols;
                ly = i / currentCols;
                levelCubes[i].SetActive(false);
            }
            else
            {

                levelCubes[i].transform.localScale = Vector3.zero;
            }
        }

        // Waits briefly after the canvas trigger before the growing starts.
        yield return new WaitForSeconds(0.15f);
        // Stagger is based on the longer side of the grid (columns or rows), and the delay grows
        // with grid distance from the level just left, so cubes ripple outward and all have grown
        // before ratio reaches 1, also in a single column.
        float offset = (1 - (1 - L)) / Mathf.Max(1, Mathf.Max(currentCols, Mathf.CeilToInt((float)levelCubes.Count / currentCols)) - 1);

        while (ratio < 1.0f)
        {
            float m = (1.0f / duration);
            ratio += Time.deltaTime * m;

            float t = CharController.EaseOutBack(ratio);

            for (int i = 0; i < levelCubes.Count; i++)
            {
                if (levelCubes[i].gameObject == level.go)
                {
                    continue;
                }

                // Evaluate distance
                float dx = (i % currentCols) - lx;
                float dy = (i / currentCols) - ly;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);

                float idleStart = offset * dist;
                float idleEnd = offset * dist + L;
                if (ratio > idleStart && ratio <= idleEnd)
                {
                    // Transition here
                    float x = (ratio - idleStart) / (idleEnd - idleStart);
                    x = CharController.EaseOutBack(x);
                    levelCubes[i].transform.localScale = Vector3.LerpUnclamped(Vector3.zero, endScale, x);

                }
                else if (!finalizedCubes[i] && ratio > idleEnd)
                {
                    finalizedCubes[i] = true;
                    levelCubes[i].transform.localScale = endScale;
                }
            }


            yield return null;
        }

        // Input comes back only after every cube has had its growth window.
        active = true;
        GameManager.blockInput = false;
    }


    /// <summary>
    /// Adds new Level to menu, multiple calls will result 
    /// multiple levels
    /// </summary>
    public void AddLevelToCategory(string cat, Level lvl)
    {
        if (!levels.ContainsKey(cat))
        {
            levels.Add(cat, new List<Level>());
        }
        levels[cat].Add(lvl);
        lvl.category = levels[cat];
    }

    /// <summary>
    /// Adds category colors to menu, once per category
    /// </summary>
    public void AddCategoryMeta(string cat, Color planet, Color normal, Color hovered, Color text, Color background)
    {
        // Dictionary.Add throws ArgumentException if colors for this category were already added.
        CategoryMeta m = new CategoryMeta(planet, normal, hovered, text, background);
        cmetas.Add(cat, m);
    }




    /// <summary>
    /// Throws if category is still null or has no colors registered.
    /// </summary>
    public CategoryMeta GetCMetas()
    {
        return cmetas[category];
    }

    /// <summary>
    /// normal and hovered color the cubes, text colors their labels and the canvas controller, and
    /// background is blended into the dynamic background.
    /// </summary>
    public struct CategoryMeta
    {
        public Color planet;
        public Color normal;
        public Color hovered;
        public Color text;
        public Color background;

        public CategoryMeta(Color planet, Color normal, Color hovered, Color text, Color background)
        {
            this.planet = planet;
            this.normal = normal;
            this.hovered = hovered;
            this.text = text;
            this.background = background;
        }
    }

    /// <summary>
    /// Starts at 1 so that the grid-coordinate division in TransitionFromLevelToMenu cannot divide
    /// by zero before any layout has run.
    /// </summary>
    private int currentCols = 1;


}
