/*
 * Runs a puzzle played on the front face of a cube of 3×3 tile grids. Update turns arrow keys or
 * swipes into moves while isMoving is false. moveTo checks walls through Face.CanMoveOn, then
 * either slides the character within the front grid or, past the right or top edge, turns the cube
 * so that the neighbouring face comes to the front. Face holds one square grid of tile GameObjects
 * and its quarter-turn count; FF is the front face, and the heads of the XF and YF queues are the
 * faces drawn on RightFace and TopFace. A level is stored by LoadLevelValues and laid out by
 * initCube (RestartCoroutine calls them in that order); stepping on a Finish tile runs levelEnd,
 * then SpaceshipTakeoff, then LevelEndCoroutine. Most animations are coroutines that advance a
 * 0-to-1 ratio by Time.deltaTime / duration each frame, ease it, and set exact end values after
 * the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CharController : MonoBehaviour
{
    /// <summary>
    /// A grid coordinate with i as the row, growing downward, and j as the column, growing
    /// rightward. Up() lowers i and Right() raises j. The step methods return new values and can
    /// yield -1 or 3; moveTo checks those bounds itself.
    /// </summary>
    public struct Position
    {
        public int i;
        public int j;

        public Position(int i, int j)
        {
            this.i = i;
            this.j = j;
        }

        public Position Up()
        {
            return new Position(i - 1, j);
        }
        public Position Down()
        {
            return new Position(i + 1, j);
        }
        public Position Left()
        {
            return new Position(i, j - 1);
        }
        public Position Right()
        {
            return new Position(i, j + 1);
        }

        /// <summary>
        /// Maps the grid to local space with x = j - 1 and z = -i + 1, so the centre cell (1,1)
        /// lands at (0, y, 0) and the top-right cell (0,2) at (1, y, 1). The caller passes y so the
        /// current height is kept.
        /// </summary>
        public Vector3 GetDisplayPosition(float y = 0f)
        {
            return new Vector3(j - 1, y, -i + 1);
        }
    }

    /// <summary>
    /// One square face of the cube: a size×size tile grid plus a quarter-turn count. Its rotate
    /// methods rearrange the grid and turn each tile's BlockMeta to match.
    /// </summary>
    public class Face
    {
        /// <summary>
        /// Side length of the grid; Clear sets it to 0.
        /// </summary>
        private int size;
        public GameObject[,] tiles;
        /// <summary>
        /// redrawCube and redrawBackFace multiply this by -90 to get the y angle given to every
        /// tile.
        /// </summary>
        public int rotation;     // {0,3}
        public string name;
        public Face(int size)
        {
            this.size = size;
            tiles = new GameObject[size, size];
            rotation = 0;
        }

        /// <summary>
        /// Lays a flat array out row by row with size = round(sqrt(length)). For 9 tiles, index 5
        /// goes to row 5 / 3 = 1, column 5 % 3 = 2.
        /// </summary>
        public Face(GameObject[] tiles)
        {
            this.size = Mathf.RoundToInt(Mathf.Sqrt(tiles.Length));
            this.tiles = new GameObject[size, size];
            this.rotation = 0;
            for (int k = 0; k < tiles.Length; k++)
            {
                this.tiles[k / size, k % size] = tiles[k];
            }
        }

        /// <summary>
        /// Keeps the passed array itself rather than a copy, so Clone hands over a freshly built
        /// array.
        /// </summary>
        public Face(GameObject[,] tiles, int rotation)
        {
            size = tiles.GetLength(0);
            this.tiles = tiles;
            this.rotation = rotation;
        }

        /// <summary>
        /// Converts the flat index the same way as the array constructor. The face name changes
        /// only when a non-null name is passed.
        /// </summary>
        public void UpdateTile(int index, GameObject go, string name)
        {
            tiles[index / size, index % size] = go; 
            if (name != null)
            {
                this.name = name;
            }
        }

        /// <summary>
        /// Raises the turn count with a wrap from 3 back to 0 and moves the tile at old [j,
        /// size-1-i] to new [i, j]. For size 3, new (0,0) takes old (0,2), so the top-right corner
        /// becomes the top-left. Every tile must be non-null, because GetComponent is called on
        /// each one.
        /// </summary>
        public void RotateCCW()
        {
            rotation += 1;
            if (rotation == 4)
            {
                rotation = 0;
            }

            GameObject[,] newTiles = new GameObject[size, size];
            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                int oldColumn = tiles.GetLength(0) - i - 1;
                for (int j = 0; j < tiles.GetLength(1); j++)
                {
                    newTiles[i, j] = tiles[j, oldColumn];
                    BlockMeta blockMeta = newTiles[i, j].GetComponent<BlockMeta>();
                    if (blockMeta)
                    {
                        // A grid turned counterclockwise calls CW on each tile's BlockMeta, and
                        // RotateCW calls CCW.
                        blockMeta.CW(1);
                    }
                }
            }
            this.tiles = newTiles;
        }

        /// <summary>
        /// Lowers the turn count with a wrap from 0 to 3 and moves old [size-1-j, i] to new [i, j].
        /// For size 3, new (0,0) takes old (2,0), so the bottom-left corner becomes the top-left.
        /// </summary>
        public void RotateCW()
        {
            rotation -= 1;
            if (rotation == -1)
            {
                rotation = 3;
            }

            GameObject[,] newTiles = new GameObject[size, size];
            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                for (int j = 0; j < tiles.GetLength(1); j++)
                {
                    // Reads the length of dimension 1 where RotateCCW reads dimension 0; the two
                    // are equal because the grid is square.
                    int oldRow = tiles.GetLength(1) - j - 1;
                    newTiles[i, j] = tiles[oldRow, i];
                    BlockMeta blockMeta = newTiles[i, j].GetComponent<BlockMeta>();
                    if (blockMeta)
                    {
                        blockMeta.CCW(1);
                    }
                }
            }
            this.tiles = newTiles;
        }

        /// <summary>
        /// Spreads indices evenly over -1..1 at a fixed height of 1.5, with rows flipped onto -z.
        /// For size 3, j = 0, 1, 2 give x = -1, 0, 1, and i = 0 gives z = 1.
        /// </summary>
        public Vector3 GetPos(int i, int j)
        {
            float min = -1;
            float max = 1;
            float x = j / (size - 1f) * (max - min) + min;
            float y = 1.5f;
            float z = (i / (size - 1f) * (max - min) + min) * -1;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Decides whether a step may leave the tile owning bm0 and enter target. Directions are 0
        /// up, 1 right, 2 down, 3 left, matching the exitDir that moveTo computes.
        /// </summary>
        public bool CanMoveOn(BlockMeta bm0, GameObject target, int exitDir)
        {
            // Holding LeftShift skips every wall check.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return true;
            }

            BlockMeta bm1 = target.GetComponent<BlockMeta>();

            // The entry side of the target is opposite the exit side, (exitDir + 2) mod 4. Leaving
            // right (1) enters the target's left side (3).
            int entryDir = exitDir + 2;
            if (entryDir > 3)
            {
                entryDir -= 4;
            }

            // bm0 may be null when the current tile has no BlockMeta; it then has no wall to block
            // the exit.
            if (bm0 && bm0.walls[exitDir]) {
                return false;  // Can't go out
            }

            // Entry is allowed onto an Empty or Finish tag, onto a tile without BlockMeta, or when
            // the target has no wall on its entry side.
            if (target.tag == "Empty" || target.tag == "Finish" || !bm1 || !bm1.walls[entryDir])
            {
                return true; // can go in
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a new Face from an Instantiate copy of every tile, with the same turn count.
        /// </summary>
        public Face Clone()
        {
            GameObject[,] newTiles = new GameObject[size, size];
            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                for (int j = 0; j < tiles.GetLength(1); j++)
                {
                    newTiles[i, j] = Instantiate(tiles[i, j]);
                }
            }

            Face face = new Face(newTiles, rotation);

            return face;
        }

        /// <summary>
        /// Destroys every tile GameObject and drops the grid. The Face cannot be used afterwards
        /// because tiles is null.
        /// </summary>
        public void Clear()
        {
            size = 0;
            rotation = 0;
            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                for (int j = 0; j < tiles.GetLength(1); j++)
                {
                    Destroy(tiles[i, j]);
                }
            }
            tiles = null;
        }
    }

    /// <summary>
    /// moveTo's bounds checks and the row and column indices 0 and 2 it uses for neighbouring faces
    /// assume this side length of 3.
    /// </summary>
    public const int size = 3;

    [Header("References")]
    public GameObject ze_cube;
    public GameObject ze_face;
    public GameObject FrontFace;
    public GameObject BackFace;
    public GameObject TopFace;
    public GameObject RightFace;
    public GameObject Hidden;
    public GameObject BacksideContent;

    [Header("Animations")] 
    public Animator animator;
    public Animator outerAnimator;
    public Transform cameraStart;
    public Transform cameraEnd;
    public Transform levelEndTransform;
    public LevelCanvasController lcc;
    public TextMesh levelText;

    private Camera maincam;
    private GameObject spaceship;

    /// <summary>
    /// The face the character walks on, shown on FrontFace.
    /// </summary>
    private Face FF;
    /// <summary>
    /// Faces reached by stepping off the right edge. The head is drawn on RightFace, and RotateCube
    /// rotates FF through this queue.
    /// </summary>
    private Queue<Face> XF = new Queue<Face>();
    /// <summary>
    /// Faces reached by stepping off the top edge. The head is drawn on TopFace; RotateCube handles
    /// this queue the same way as XF.
    /// </summary>
    private Queue<Face> YF = new Queue<Face>();

    /// <summary>
    /// The character's cell on FF; moveTo keeps it within 0..2 on both axes.
    /// </summary>
    private Position cpos;
    /// <summary>
    /// Start records this and the three cube values below; RestartCoroutine and TransitionOut
    /// restore them.
    /// </summary>
    private Vector3 _initialScale;
    private Vector3 _initialCubeScale;
    private Vector3 _initialCubePos;
    private Vector3 _initialCubeEuler;
    
    /// <summary>
    /// Starts true, so input stays ignored until CharacterLanding or RestartCoroutine clears it.
    /// Each move coroutine sets it while it runs.
    /// </summary>
    private bool isMoving = true;
    /// <summary>
    /// Set by RotateCube when the face queues change and cleared by redrawCube once tiles sit on
    /// their new parents; SpaceshipTakeoff waits for it to clear.
    /// </summary>
    private bool _cubeNeedsRedraw;

    private List<int> stepList = new List<int>();
    /// <summary>
    /// Every tile of the three visible faces, in the order CharacterLanding and RestartCoroutine
    /// pop them in.
    /// </summary>
    private List<GameObject> initialBlocks = new List<GameObject>();

    private AudioSource audioSource;
    public AudioClip planetRotateClip;
    public AudioClip[] moveClips;
    public AudioClip failMoveClip;
    public AudioClip takeoffClip;

    /// <summary>
    /// The best-score value that levelEnd treats as "no record yet".
    /// </summary>
    private const int BEST_COUNT_NONE = -1;
    private const int STEP_COUNT_NONE = 0;
    
    /// <summary>
    /// True only while CharacterLanding runs.
    /// </summary>
    public bool _inTransition;

    public Text uiStepCount;
    public Text uiBestCount;
    public CanvasGroup uiStepCountContainer;

    private int _stepCount = 0;
    /// <summary>
    /// Each write, including stepCount++, also refreshes the on-screen step label.
    /// </summary>
    private int stepCount
    {
        get
        {
            return _stepCount;
        }
        set
        {
            _stepCount = value;
            uiStepCount.text = value.ToString();
        }
    }

    /// <summary>
    /// Held so TransitionOut and RestartCoroutine can stop the letter-by-letter text before reusing
    /// levelText.
    /// </summary>
    private Coroutine textCoroutine;

    // Start is called before the first frame update
    void Start()
    {
        // Registers this controller with the GameManager and captures the transforms that later
        // transitions reset to. The cube stays inactive and the level text stays fully transparent
        // until something else shows them.
        GameManager.instance.cc = this;

        _initialScale = transform.localScale;

        ze_cube.SetActive(false);
        _initialCubeScale = ze_cube.transform.localScale;
        _initialCubePos = ze_cube.transform.localPosition;
        _initialCubeEuler = ze_cube.transform.localEulerAngles;

        levelText.color = new Color(1, 1, 1, 0);

        maincam = Camera.main;

        audioSource = GetComponent<AudioSource>();
    }

    private static System.Comparison<GameObject> at;

    // Update is called once per frame
    void Update()
    {
        // Reads input only when no animation is running. Each coroutine resets isMoving at its
        // end, so a held key triggers the next move as soon as the previous one finishes.
        if (isMoving)
        {
            return;
        }

        // Only one move is taken per frame, checked in the order left, up, right, down.
        if (Input.GetAxisRaw("Horizontal") < 0 || Swipe.Instance.IsSwiping(SwipeDirection.Left))
        {
            moveTo(cpos.Left());
        }
        else if (Input.GetAxisRaw("Vertical") > 0 || Swipe.Instance.IsSwiping(SwipeDirection.Up))
        {
            moveTo(cpos.Up());
        }
        else if (Input.GetAxisRaw("Horizontal") > 0 || Swipe.Instance.IsSwiping(SwipeDirection.Right))
        {
            moveTo(cpos.Right());
        }
        else if (Input.GetAxisRaw("Vertical") < 0 || Swipe.Instance.IsSwiping(SwipeDirection.Down))
        {
            moveTo(cpos.Down());
        }
    }

    /// <summary>
    /// Destroys the tiles of the front face and of every queued face, leaving XF and YF empty.
    /// initialBlocks is only emptied, because its GameObjects are the same tiles.
    /// </summary>
    public void UnloadLevelValues()
    {
        initialBlocks.Clear();

        if (FF != null)
        {
            FF.Clear();
        }

        while (XF.Count > 0)
        {
            XF.Dequeue().Clear();
        }

        while (YF.Count > 0)
        {
            YF.Dequeue().Clear();
        }
    }

    /// <summary>
    /// Stores the given queues by reference, so later rotations change the caller's queues too.
    /// </summary>
    public void LoadLevelValues(Position pos, Face ff, Queue<Face> xf, Queue<Face> yf)
    {
        cpos = pos;
        FF = ff;
        XF = xf;
        YF = yf;
    }

    /// <summary>
    /// Resets the step counter, shows the stored best, and parents the tiles of FF and of the XF
    /// and YF heads to their face transforms at scale zero. A pop-in animation scales them up
    /// later. For 3×3 faces, initialBlocks ends up holding 27 tiles in the order front, right, top.
    /// </summary>
    public void initCube(bool restarting = false)
    {
        stepList.Clear();
        stepCount = STEP_COUNT_NONE;

        // A best of zero or below, including -1, is shown as "?".
        int bestCount = GameManager.instance.playerData.GetBestScore(GameManager.instance.GetLoadedLevel().levelName);
        uiBestCount.text = bestCount > 0 ? bestCount.ToString() : "?";

        initialBlocks.Clear();
        for (int i = 0; i < FF.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < FF.tiles.GetLength(1); j++)
            {
                GameObject go = FF.tiles[i, j];
                go.transform.SetParent(FrontFace.transform);
                go.transform.localPosition = FF.GetPos(i, j);
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.zero;
                initialBlocks.Add(go);
            }
        }

        // Peek throws on an empty queue, so XF and YF each need at least one face here; the same
        // holds in redrawCube.
        Face xf = XF.Peek();
        for (int i = 0; i < xf.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < xf.tiles.GetLength(1); j++)
            {
                GameObject go = xf.tiles[i, j];
                go.transform.SetParent(RightFace.transform);
                go.transform.localPosition = xf.GetPos(i, j);
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.zero;
                initialBlocks.Add(go);
            }
        }

        Face yf = YF.Peek();
        for (int i = 0; i < yf.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < yf.tiles.GetLength(1); j++)
            {
                GameObject go = yf.tiles[i, j];
                go.transform.SetParent(TopFace.transform);
                go.transform.localPosition = yf.GetPos(i, j);
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.zero;
                initialBlocks.Add(go);
            }
        }

        if (!restarting)
        {
            // Each block draws one random key, so the comparer stays consistent and only the pop-in
            // order is shuffled; the result may vary between runs. On a restart the order is kept,
            // so blocks reappear in a fixed sequence.
            var keys = new Dictionary<GameObject, float>();
            foreach (GameObject block in initialBlocks) keys[block] = Random.Range(0f, 1f);
            initialBlocks.Sort(delegate (GameObject a, GameObject b)
            {
                return keys[a].CompareTo(keys[b]);
            });
        }

        // Places the character over cpos at its current height.
        transform.localPosition = cpos.GetDisplayPosition(transform.localPosition.y);
    }

    /// <summary>
    /// Moves every tile off all four face transforms to Hidden, keeping local values. Each pass
    /// takes child 0, because reparenting removes that child and shifts the rest down; walking by
    /// index would skip every other tile.
    /// </summary>
    private void hideBlocksFromFaces()
    {
        while (FrontFace.transform.childCount > 0)
        {
            Transform tile = FrontFace.transform.GetChild(0);
            tile.SetParent(Hidden.transform, false);
        }

        while (RightFace.transform.childCount > 0)
        {
            Transform tile = RightFace.transform.GetChild(0);
            tile.SetParent(Hidden.transform, false);
        }

        while (TopFace.transform.childCount > 0)
        {
            Transform tile = TopFace.transform.GetChild(0);
            tile.SetParent(Hidden.transform, false);
        }

        while (BackFace.transform.childCount > 0)
        {
            Transform tile = BackFace.transform.GetChild(0);
            tile.SetParent(Hidden.transform, false);
        }
    }

    /// <summary>
    /// Re-parents the tiles of FF and of the XF and YF heads to the front, right and top transforms
    /// after RotateCube changes the queues. The flag makes a second call a no-op until the next
    /// rotation sets it again.
    /// </summary>
    private void redrawCube()
    {
        if (!_cubeNeedsRedraw)
        {
            return;
        }
        hideBlocksFromFaces();

        // Each tile gets its face's turn count as a y angle: rotation 1 gives -90°, rotation 3
        // gives -270°.
        Vector3 rot = new Vector3(0, FF.rotation * -90, 0);
        for (int i = 0; i < FF.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < FF.tiles.GetLength(1); j++)
            {
                GameObject go = FF.tiles[i, j];
                go.transform.SetParent(FrontFace.transform);
                go.transform.localPosition = FF.GetPos(i, j);
                go.transform.localEulerAngles = rot;
            }
        }

        Face xf = XF.Peek();
        rot = new Vector3(0, xf.rotation * -90, 0);
        for (int i = 0; i < xf.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < xf.tiles.GetLength(1); j++)
            {
                GameObject go = xf.tiles[i, j];
                go.transform.SetParent(RightFace.transform);
                go.transform.localPosition = xf.GetPos(i, j);
                go.transform.localEulerAngles = rot;
            }
        }

        Face yf = YF.Peek();
        rot = new Vector3(0, yf.rotation * -90, 0);
        for (int i = 0; i < yf.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < yf.tiles.GetLength(1); j++)
            {
                GameObject go = yf.tiles[i, j];
                go.transform.SetParent(TopFace.transform);
                go.transform.localPosition = yf.GetPos(i, j);
                go.transform.localEulerAngles = rot;
            }
        }

        _cubeNeedsRedraw = false;
    }

    /// <summary>
    /// Draws the face that turns into view during RotateCube. It adds tiles without removing old
    /// ones; BackFace is emptied only by the hideBlocksFromFaces call in redrawCube.
    /// </summary>
    private void redrawBackFace(Face bf)
    {
        Vector3 rot = new Vector3(0, bf.rotation * -90, 0);
        for (int i = 0; i < bf.tiles.GetLength(0); i++)
        {
            for (int j = 0; j < bf.tiles.GetLength(1); j++)
            {
                GameObject go = bf.tiles[i, j];
                go.transform.SetParent(BackFace.transform);
                go.transform.localPosition = bf.GetPos(i, j);
                go.transform.localEulerAngles = rot;
            }
        }
    }

    private void SaveVisitedTile(GameObject tile, int direction)
    {
    }

    // Handles all the events for moving.
    private void moveTo(Position newPos)
    {
        // Ignores a move while an animation is still running.
        if (isMoving)
        {
            return;
        }

        // Check Inter Level Movement
        if (newPos.j < 0)
        {
            // No face lies beyond the left edge, so this only plays the failed-move animation and
            // sound.
            animator.SetTrigger("FailMove_Left");
            audioSource.PlayOneShot(failMoveClip, 0.15f);
        }
        else if (newPos.i > 2)
        {
            // The bottom edge likewise has no neighbouring face.
            animator.SetTrigger("FailMove_Down");
            audioSource.PlayOneShot(failMoveClip, 0.15f);
        }
        else if (newPos.j > 2)
        {
            // Stepping off the right edge moves onto the left column of the next X face. Walls are
            // checked there as a rightward exit (1).
            Face xXF = XF.Peek();
            BlockMeta xExitMeta = FF.tiles[cpos.i, cpos.j].GetComponent<BlockMeta>();
            // The target keeps the current row and takes column 0 of the neighbouring face.
            GameObject xTargetObject = xXF.tiles[newPos.i, 0];
            if (xXF.CanMoveOn(xExitMeta, xTargetObject, 1))
            {
                stepCount++;

                SaveVisitedTile(xTargetObject, 1);

                if (xTargetObject.tag == "Finish")
                {
                    // levelEnd starts before RotateCube, so SpaceshipTakeoff's pop overlaps the
                    // turn, and it then waits for the redraw before taking off.
                    levelEnd(xTargetObject, 1.5f);
                }

                Vector3 rot = new Vector3(0, 90, 0);
                StartCoroutine(RotateCube(rot, 0.4f, xTargetObject.tag == "Finish"));
                // After the turn the neighbour is the front face, and the character stands in its
                // left column.
                this.cpos = new Position(newPos.i, 0);
            }
            else
            {
                animator.SetTrigger("FailMove_Right");
                audioSource.PlayOneShot(failMoveClip, 0.15f);
            }
        }
        else if (newPos.i < 0)
        {
            // Stepping off the top edge moves onto the bottom row (2) of the next Y face, checked
            // as an upward exit (0).
            Face yYF = YF.Peek();
            BlockMeta yExitMeta = FF.tiles[cpos.i, cpos.j].GetComponent<BlockMeta>();
            GameObject yTargetObject = yYF.tiles[2, newPos.j];
            if (yYF.CanMoveOn(yExitMeta, yTargetObject, 0))
            {
                stepCount++;
                
                SaveVisitedTile(yTargetObject, 0);  
                
                if (yTargetObject.tag == "Finish")
                {
                    levelEnd(yTargetObject, 1.5f);
                }

                Vector3 rot = new Vector3(-90, 0, 0);
                StartCoroutine(RotateCube(rot, 0.4f, yTargetObject.tag == "Finish"));
                // The character lands in the bottom row of what is now the front face.
                this.cpos = new Position(2, newPos.j);
            }
            else
            {
                animator.SetTrigger("FailMove_Up");
                audioSource.PlayOneShot(failMoveClip, 0.15f);
            }
        }
        else // In Level Movement
        {
            // Derives the exit side from the step. From (1,1): moving to (0,1) gives 0, to (1,2)
            // gives 1, to (2,1) gives 2, and to (1,0) gives 3.
            int exitDir;
            if (this.cpos.i > newPos.i)
            {
                exitDir = 0;
            }
            else if (this.cpos.i == newPos.i)
            {
                if (this.cpos.j > newPos.j)
                {
                    exitDir = 3;
                }
                else
                {
                    exitDir = 1;
                }
            }
            else
            {
                exitDir = 2;
            }
            BlockMeta exitMeta = FF.tiles[this.cpos.i, this.cpos.j].GetComponent<BlockMeta>();
            GameObject targetObject = FF.tiles[newPos.i, newPos.j];
            if (FF.CanMoveOn(exitMeta, targetObject, exitDir))
            {
                stepCount++;
                SaveVisitedTile(targetObject, exitDir);
                if (targetObject.tag == "Finish")
                {
                    // A finish inside the grid pops the spaceship by 1.1 instead of the 1.5 used
                    // when crossing faces.
                    levelEnd(targetObject, 1.1f);
                }

                // The coroutine receives the old and new cells as values, so updating cpos on the
                // next line does not change its path.
                StartCoroutine(MoveCoroutine(this.cpos, newPos, 0.25f, targetObject.tag == "Finish"));
                this.cpos = newPos;
            }
            else
            {
                // Old minus new position gives the refused direction. Moving left from (1,1) to
                // (1,0) gives j = 1, which plays FailMove_Left.
                Position exitPos = new Position(this.cpos.i - newPos.i, this.cpos.j - newPos.j);
                if (exitPos.j == 1)
                {
                    animator.SetTrigger("FailMove_Left");
                }
                else if (exitPos.j == -1)
                {
                    animator.SetTrigger("FailMove_Right");
                }
                else if (exitPos.i == -1)
                {
                    animator.SetTrigger("FailMove_Down");
                }
                else if (exitPos.i == 1)
                {
                    animator.SetTrigger("FailMove_Up");
                }
                audioSource.PlayOneShot(failMoveClip, 0.15f);
            }
        }
    }

    /// <summary>
    /// Sets the static GameManager.blockInput flag, starts the spaceship's takeoff, and fills the
    /// level-complete panel. The stored best itself is written at the end of LevelEndCoroutine.
    /// </summary>
    private void levelEnd(GameObject spaceship, float popFactor)
    {
        GameManager.blockInput = true;
        this.spaceship = spaceship;
        StartCoroutine(SpaceshipTakeoff(popFactor));
        lcc.Steps = stepCount;

        string levelName = GameManager.instance.GetLoadedLevel().levelName;
        int bestCount = GameManager.instance.playerData.GetBestScore(levelName);
        
        // A new best shows when there is no record (-1) or the record is higher. With a best of
        // 12, finishing in 10 shows new best, and finishing in 12 shows the old 12.
        if (bestCount == BEST_COUNT_NONE || bestCount > stepCount)
        {
            lcc.ShowNewBest();
        }
        else
        {
            lcc.Best = bestCount;
            lcc.ShowBest();
        }
    }

    /// <summary>
    /// The TextMesh must sit on the first child of BacksideContent's first child; it receives the
    /// level name.
    /// </summary>
    private void UpdateBacksideContent()
    {
        TextMesh tm = BacksideContent.transform
            .GetChild(0) // The Holder
            .GetChild(0) // BacksideContent
            .GetComponent<TextMesh>();
        tm.text = GameManager.instance.GetLoadedLevel().levelName;
    }

    /// <summary>
    /// Moves the cube to levelEndTransform with easeInOutCubic while the level panel fades in, the
    /// level text and step counter fade out, and every visible tile except the spaceship shrinks to
    /// zero. isMoving stays true afterwards, so movement remains locked.
    /// </summary>
    public IEnumerator LevelEndCoroutine(float duration)
    {
        isMoving = true;
        float ratio = 0;
        Color clr = levelText.color;
        Color endClr = clr;
        endClr.a = 0;

        Vector3 startScale = ze_cube.transform.localScale;

        Quaternion startRot = ze_cube.transform.localRotation;
        Vector3 startPos = ze_cube.transform.localPosition;

        // get all planets
        List<GameObject> all = new List<GameObject>();

        // The spaceship is left out here; SpaceshipTakeoff animates it and the end of this
        // coroutine hides it.
        for (int i = 0; i < FrontFace.transform.childCount; i++)
        {
            if (FrontFace.transform.GetChild(i).gameObject != spaceship)
            all.Add(FrontFace.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < TopFace.transform.childCount; i++)
        {
            all.Add(TopFace.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < RightFace.transform.childCount; i++)
        {
            all.Add(RightFace.transform.GetChild(i).gameObject);
        }

        // ratio can pass 1 on the last frame, and the unclamped lerps then overshoot slightly; the
        // assignments after the loop set the exact end values.
        while (ratio < 1)
        {
            float a = 1 / duration;
            ratio += Time.deltaTime * a;
            float t = easeInOutCubic(ratio);

            ze_cube.transform.localRotation = Quaternion.SlerpUnclamped(startRot, levelEndTransform.localRotation, t);
            ze_cube.transform.localPosition = Vector3.LerpUnclamped(startPos, levelEndTransform.localPosition, t);
            ze_cube.transform.localScale = Vector3.LerpUnclamped(startScale, levelEndTransform.localScale, t);
            lcc.alpha = t;
            levelText.color = Color.Lerp(clr, endClr, t);
            uiStepCountContainer.alpha = 1 - t;

            for (int i = 0 ; i < all.Count; i++)
            {
                all[i].transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
            }

            yield return null;
        }

        ze_cube.transform.localRotation = levelEndTransform.localRotation;
        ze_cube.transform.localScale = levelEndTransform.localScale;
        ze_cube.transform.localPosition = levelEndTransform.localPosition;

        for (int i = 0; i < all.Count; i++)
        {
            all[i].transform.localScale = Vector3.zero;
        }

        lcc.alpha = 1f;

        string levelName = GameManager.instance.GetLoadedLevel().levelName;
        // Passes this run's step count under the level name to the player data.
        GameManager.instance.playerData.SetBestScore(levelName, stepCount);

        spaceship.SetActive(false);
        GameManager.blockInput = false;
    }

    /// <summary>
    /// Turns the play cube back into levelCube: it moves, rotates and scales onto levelCube's
    /// transform, tints to the hovered colour, and the camera returns from cameraEnd to
    /// cameraStart. Afterwards ze_cube is hidden and reset to its initial transform, and levelCube
    /// is shown.
    /// </summary>
    public IEnumerator TransitionOut(float duration, GameObject levelCube)
    {
        float ratio = 0;
        // A local y angle under 10° is taken to mean the cube faces front. Otherwise the backside
        // content and the end rotation get an extra 180° about y, and the content is turned back
        // after the loop.
        bool fromCube = ze_cube.transform.localEulerAngles.y < 10;

        Color clr = levelText.color;
        Color endClr = clr;
        endClr.a = 0;

        Vector3 startScale = ze_cube.transform.localScale;

        Quaternion startQuat = ze_cube.transform.localRotation;
        Vector3 startPos = ze_cube.transform.localPosition;

        MeshRenderer mr = ze_cube.GetComponent<MeshRenderer>();
        Color cfrom = mr.material.color;
        Color cto = GameManager.instance.ls.GetCMetas().hovered;

        BacksideContent.SetActive(true);

        outerAnimator.SetBool("Idle", false);

        // Stopping the typing midway leaves colour tags in levelText; FixLevelText strips the
        // first pair before the text fades.
        if (textCoroutine != null)
        {
            StopCoroutine(textCoroutine);
            FixLevelText();
        }
        if (!fromCube)
        {
            BacksideContent.transform.Rotate(0, 180, 0);
        }

        Color tmColor = BacksideContent.GetComponentInChildren<TextMesh>().color;

        List<GameObject> all = new List<GameObject>();
        if (fromCube)
        {
            for (int i = 0; i < FrontFace.transform.childCount; i++)
            {
                all.Add(FrontFace.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < TopFace.transform.childCount; i++)
            {
                all.Add(TopFace.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < RightFace.transform.childCount; i++)
            {
                all.Add(RightFace.transform.GetChild(i).gameObject);
            }
        }

        while (ratio < 1)
        {
            float a = 1 / duration;
            ratio += Time.deltaTime * a;
            float t = easeOutCubic(ratio);

            Quaternion endQuat = levelCube.transform.localRotation;
            if (!fromCube)
            {
                endQuat *= Quaternion.Euler(0, 180, 0);
            }

            ze_cube.transform.localScale = Vector3.LerpUnclamped(startScale, levelCube.transform.localScale, t);

            ze_cube.transform.localRotation = Quaternion.SlerpUnclamped(startQuat, endQuat, t);
            ze_cube.transform.localPosition = Vector3.LerpUnclamped(startPos, levelCube.transform.localPosition, t);
            mr.material.color = Color.Lerp(cfrom, cto, t);

            maincam.transform.localPosition = Vector3.LerpUnclamped(cameraEnd.localPosition, cameraStart.localPosition, t);
            // t * 2 makes the level text fully transparent by half of the transition.
            levelText.color = Color.Lerp(clr, endClr, t * 2);

            // Tiles shrink only when the cube faced front. The null check skips tiles destroyed
            // during the transition.
            if (fromCube)
            {
                foreach (GameObject go in all)
                {
                    if (go)
                        go.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
                }
            }

            // The backside text fades in across the whole transition from the front, or only over
            // the second half, from t = 0.5 to 1, when turning from the back.
            tmColor.a = fromCube ? t : Mathf.Max(0, t * 2 - 1);

            TextMesh[] textMeshes = BacksideContent.GetComponentsInChildren<TextMesh>();
            for (int i = 0; i < textMeshes.Length; i++)
            {
                textMeshes[i].color = tmColor;
                // Each further TextMesh gets half the alpha of the one before; at full alpha the
                // first three get 1, 0.5 and 0.25.
                tmColor.a *= 0.5f;
            }

            yield return null;
        }

        ze_cube.SetActive(false);
        levelCube.SetActive(true);
        lcc.alpha = 0f;

        if (!fromCube)
        {
            BacksideContent.transform.Rotate(0, 180, 0);
        }

        ze_cube.transform.localEulerAngles = _initialCubeEuler;
        ze_cube.transform.localScale = _initialCubeScale;
        ze_cube.transform.localPosition = _initialCubePos;

        maincam.transform.localPosition = cameraStart.localPosition;

    }

    /// <summary>
    /// Grows the cube from the level-cube transform tr to the origin at scale 3, moves the camera
    /// from cameraStart to cameraEnd, pops the tiles in one after another, and then scales the
    /// character in. Movement unlocks once the character has grown and every tile has finished.
    /// initialBlocks must already hold the tiles, as after initCube.
    /// </summary>
    public IEnumerator CharacterLanding(float duration, Transform tr, Color cfrom, Color cto)
    {
        // Block animation vars
        float l = 0.4f; // block anim length
        // Simplifies to l / (n - 1): the gap between one block starting and the next. With l = 0.4
        // and 27 blocks, offset is about 0.0154. A single block would divide by zero.
        float offset = (1 - (1 - l)) / (initialBlocks.Count - 1);
        bool[] finalizedBlocks = new bool[initialBlocks.Count];
        int finalizedBlockCount = 0;

        // Character animation vars
        float cStart = 0.75f; // delay the character (as ratio of 1 (duration))
        // The character grows from 0.75 to 0.825 of the duration.
        float cDur = 0.075f; // animation duration of the character (as ratio of 1 (duration))
        bool movementUnlocked = false;

        // Initial Blocks
        for (int i = 0; i < initialBlocks.Count; i++)
        {
            initialBlocks[i].transform.localScale = Vector3.zero;
        }

        _inTransition = true;
        isMoving = true;

        // Transform back into cube
        Vector3 cScale = _initialScale;
        bool cScaleFinalized = false;
        transform.localScale = Vector3.zero;
        // Replaces the backside content with the first child of tr, re-parented without keeping
        // its world position.
        foreach (Transform child in BacksideContent.transform)
        {
            Destroy(child.gameObject);
        }
        tr.GetChild(0).SetParent(BacksideContent.transform, false);

        MeshRenderer mr = ze_cube.GetComponent<MeshRenderer>();
        LevelInfo levelInfo = tr.gameObject.GetComponent<LevelInfo>();
        float infoAlpha = levelInfo.alpha;

        ze_cube.transform.localPosition = tr.localPosition;
        ze_cube.transform.localScale = tr.localScale;
        ze_cube.transform.localRotation = tr.localRotation;

        outerAnimator.SetBool("Idle", true);

        float ratio = 0;
        while (ratio < 1)
        {
            float a = 1f / duration;
            ratio += Time.deltaTime * a;
            float t0, t2;
            float t = easeOutCubic(ratio);

            // Blocks anim
            if (ratio < initialBlocks.Count * offset + 2 * l)
            {
                // For 27 tiles this bound is about 0.415 + 0.8 = 1.215, so it holds for the whole
                // loop.
                for (int i = 0; i < initialBlocks.Count; i++)
                {
                    // Tile i grows over [offset·i, offset·i + 0.4]. With offset ≈ 0.0154, tile 0
                    // spans 0 to 0.4 and tile 26 spans 0.4 to 0.8. A tile is set to exactly scale
                    // one on the first frame past its window.
                    float start = offset * i;
                    float end = offset * i + l;
                    if (ratio > start && ratio <= end)
                    {
                        t2 = (ratio - start) / (end - start);
                        t2 = EaseOutBack(t2);
                        initialBlocks[i].transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t2);
                    }
                    else if (!finalizedBlocks[i] && ratio > end)
                    {
                        finalizedBlocks[i] = true;
                        finalizedBlockCount++;
                        initialBlocks[i].transform.localScale = Vector3.one;
                    }
                }
            }

            // Character anim
            if (ratio > cStart && ratio < cStart + cDur)
            {
                t0 = (ratio - cStart) / cDur;
                t0 = EaseOutBack(t0);
                transform.localScale = Vector3.LerpUnclamped(Vector3.zero, cScale, t0);
            }
            if (!cScaleFinalized && ratio > cStart + cDur)
            {
                cScaleFinalized = true;
                transform.localScale = cScale;
            }
            // Both conditions hold on the last frame at the latest, because ratio is then at least
            // 1, beyond every tile's end and the character's end of 0.825.
            if (!movementUnlocked && ratio > cStart + cDur && finalizedBlockCount == initialBlocks.Count)
            {
                movementUnlocked = true;
                isMoving = false;
            }

            maincam.transform.localPosition = Vector3.LerpUnclamped(cameraStart.localPosition, cameraEnd.localPosition, t);
            // The level info fades out by t = 0.5 and keeps going negative afterwards.
            levelInfo.alpha = 1 - t * 2;
            uiStepCountContainer.alpha = t;

            // The cube lands at the origin with no rotation and scale 3, the values that are then
            // set again after the loop.
            ze_cube.transform.localRotation = Quaternion.Slerp(tr.localRotation, Quaternion.identity, t);
            ze_cube.transform.localPosition = Vector3.Lerp(tr.localPosition, Vector3.zero, t);
            ze_cube.transform.localScale = Vector3.Lerp(tr.localScale, Vector3.one * 3, t);
            mr.material.color = Color.Lerp(cfrom, cto, t);

            yield return null;
        }

        maincam.transform.localPosition = cameraEnd.localPosition;
        BacksideContent.SetActive(false);
        lcc.Title = GameManager.instance.GetLoadedLevel().levelName;

        ze_cube.transform.localRotation = Quaternion.identity;
        ze_cube.transform.localPosition = Vector3.zero;
        ze_cube.transform.localScale = Vector3.one * 3;
        mr.material.color = cto;

        _inTransition = false;
        textCoroutine = StartCoroutine(LevelTextCoroutine());
        GameManager.blockInput = false;
    }

    /// <summary>
    /// Replays the current level: for the first 30% of the duration the cube, tiles, character and
    /// step counter shrink or fade. At 30% the level is unloaded and reloaded through level.onLoad,
    /// and the new tiles and character then grow back in with EaseOutBack.
    /// </summary>
    public IEnumerator RestartCoroutine(Level level, float duration)
    {
        GameManager.blockInput = true;

        float ratio = 0;
        isMoving = true;
        bool reloaded = false;

        Color clr = levelText.color;
        Color endClr = clr;
        endClr.a = 0;

        Vector3 startScale = _initialScale;
        float stepAlpha = uiStepCountContainer.alpha;

        // The target is the initial angles plus 360° on y and z, which names the same orientation,
        // so the extra turn shows only in the in-between values.
        Vector3 rot = _initialCubeEuler + new Vector3(0, 360, 360);
        Vector3 startCubeRot = ze_cube.transform.localEulerAngles;
        Vector3 startCubeScale = ze_cube.transform.localScale;
        Vector3 startCubePos = ze_cube.transform.localPosition;
        float startAlpha = lcc.alpha;

        if (textCoroutine != null)
        {
            StopCoroutine(textCoroutine);
            FixLevelText();
        }

        List<GameObject> all = new List<GameObject>();
        for (int i = 0; i < FrontFace.transform.childCount; i++)
        {
            all.Add(FrontFace.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < TopFace.transform.childCount; i++)
        {
            all.Add(TopFace.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < RightFace.transform.childCount; i++)
        {
            all.Add(RightFace.transform.GetChild(i).gameObject);
        }

        // Needs at least one tile under the face transforms; their shared starting scale is read
        // from the first.
        Vector3 startBlockScale = all[0].transform.localScale;

        while (ratio < 1)
        {
            float k = 1f / duration;
            ratio += Time.deltaTime * k;
            float t0 = ratio, t1 = ratio;
            // t is 0 at ratio 0.3, because EaseOutBack(0) = 0. At ratio 1, EaseOutBack(0.7) ≈
            // 1.143, and dividing by 1.14 ends it near 1.003.
            float t = EaseOutBack(ratio - 0.3f) / 1.14f;
            t1 = easeOutCubic(t1);
            t0 = easeOutCubic(t0);

            ze_cube.transform.localEulerAngles = Vector3.Slerp(startCubeRot, rot, t1);
            ze_cube.transform.localScale = Vector3.Lerp(startCubeScale, _initialCubeScale, t1);
            ze_cube.transform.localPosition = Vector3.Lerp(startCubePos, _initialCubePos, t1);
            lcc.alpha = Mathf.Lerp(startAlpha, 0, t1);
            levelText.color = Color.Lerp(clr, endClr, t1);

            if (ratio < 0.3f)
            {
                foreach (GameObject go in all)
                {
                    // Vector3.Lerp clamps, so the factor 2.5·t0 finishes the shrink once
                    // easeOutCubic(ratio) reaches 0.4, at a ratio of about 0.157.
                    go.transform.localScale = Vector3.Lerp(startBlockScale, Vector3.zero, Mathf.Lerp(0f, 2.5f, t0));
                }
                transform.localScale = Vector3.Lerp(startScale, Vector3.zero, Mathf.Lerp(0f, 2.5f, t0));
                // The step counter's alpha drops by 10/3 per unit of t0; from 1 it reaches zero at
                // t0 = 0.3.
                uiStepCountContainer.alpha = stepAlpha - t0 * 10 / 3f;
            }

            if (!reloaded && ratio >= 0.3f)
            {
                UnloadLevelValues();

                // The callback stores the reloaded faces and lays them out with restarting = true,
                // so the tile pop-in order is not reshuffled.
                level.onLoad = () =>
                {
                    LoadLevelValues(level.pos, level.loadedFF, level.loadedXF, level.loadedYF);
                    initCube(true);
                };

                StartCoroutine(level.LoadValuesCoroutine(false));
                reloaded = true;
            }

            if (ratio >= 0.3f)
            {
                // UnloadLevelValues empties initialBlocks until initCube refills it from the
                // callback, so frames before the reload finishes grow no tiles.
                foreach (GameObject go in initialBlocks)
                {
                    go.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
                }
                transform.localScale = Vector3.Lerp(Vector3.zero, startScale, t);
                uiStepCountContainer.alpha = t;
            }

            yield return null;
        }

        foreach (GameObject go in initialBlocks)
        {
            go.transform.localScale = Vector3.one;
        }
        transform.localScale = startScale;
        ze_cube.transform.localEulerAngles = _initialCubeEuler;
        ze_cube.transform.localScale = _initialCubeScale;
        ze_cube.transform.localPosition = _initialCubePos;
        lcc.alpha = 0f;
        uiStepCountContainer.alpha = 1f;
        lcc.Title = GameManager.instance.GetLoadedLevel().levelName;
        UpdateBacksideContent();

        isMoving = false;

        textCoroutine =	StartCoroutine(LevelTextCoroutine());
        
        GameManager.blockInput = false;
    }

    /// <summary>
    /// Removes the first two &lt;...&gt; tags, leaving the text around them. For the
    /// between-letters form pre&lt;color='#FFFFFF00'&gt;post&lt;/color&gt;, this leaves pre
    /// followed by post, the whole text.
    /// </summary>
    private void FixLevelText()
    {
        string s = levelText.text;
        int prestart = s.IndexOf("<");
        if (prestart >= 0)
        {
            s = s.Remove(prestart, s.IndexOf(">") - prestart + 1);
            s = s.Remove(s.IndexOf("<"), s.IndexOf(">") - s.IndexOf("<") + 1);
        }
        levelText.text = s;
    }

    /// <summary>
    /// Types out the loaded level's text one letter at a time, fading each letter in over 0.1 s.
    /// The untyped remainder is already in the string but transparent, so the layout does not shift
    /// while letters appear.
    /// </summary>
    private IEnumerator LevelTextCoroutine()
    {
        string text = GameManager.instance.GetLoadedLevel().text;

        char[] letters = text.ToCharArray();
        levelText.text = string.Empty;
        levelText.color = Color.white;
        float ratio = 0;
        float duration = 0.1f;
        int alpha = 0;
        string pre = string.Empty;
        string post = string.Empty;

        for (int i = 0; i < letters.Length;)
        {
            // Each underscore is a half-second pause and is never shown: pre skips it, and post
            // removes underscores.
            if (letters[i] == '_')
            {
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                if (i + 1 < letters.Length)
                {
                    post = text.Substring(i + 1)
                                .Replace("_", string.Empty);
                }
                else
                {
                    post = string.Empty;
                }
                while (ratio < 1)
                {
                    ratio += Time.deltaTime / duration;
                    // Alpha goes from 0 to 255, held there when the last step pushes ratio past 1,
                    // and is written as two hex digits (10 becomes "0A"), so the colour code always
                    // has 8 digits.
                    alpha = (int)(Mathf.Clamp01(ratio) * 255);

                    // Typed letters stay plain, the current letter carries its fading alpha, and
                    // the rest sits inside a colour with alpha 00.
                    levelText.text = pre + "<color='#FFFFFF" + string.Format("{0:X2}", alpha) + "'>" + letters[i] + "</color><color='#FFFFFF00'>" + post + "</color>";
                    yield return null;
                }
                ratio = 0;
                pre += letters[i];
                levelText.text = pre + "<color='#FFFFFF00'>" + post + "</color>";
            }

            i++;
        }

        levelText.text = pre;
    }

    /// <summary>
    /// Slides the character between two cells with easeOutCubic. Its scale swells to 1.2× and back
    /// through sin(t·π), which is 0 at both ends and 1 at the peak, or shrinks to zero when taking
    /// off. It plays a random move clip when it starts.
    /// </summary>
    private IEnumerator MoveCoroutine(Position from, Position to, float duration, bool takingOff = false)
    {
        isMoving = true;
        float ratio = 0;
        audioSource.PlayOneShot(moveClips[Random.Range(0, moveClips.Length)], 0.15f);

        Vector3 startScale = transform.localScale;
        Vector3 endScale = takingOff ? Vector3.zero : startScale * 1.2f;

        Vector3 startPos = from.GetDisplayPosition(transform.localPosition.y);
        Vector3 endPos = to.GetDisplayPosition(transform.localPosition.y);

        while (ratio < 1)
        {
            float a = 1 / duration;
            ratio += Time.deltaTime * a;
            float t = easeOutCubic(ratio);

            transform.localPosition = Vector3.LerpUnclamped(startPos, endPos, t);
            transform.localScale = Vector3.LerpUnclamped(startScale, endScale, takingOff ? t : Mathf.Sin(t * Mathf.PI));

            yield return null;
        }

        transform.localPosition = endPos;
        transform.localScale = takingOff ? endScale : startScale;
        // A finishing move leaves isMoving true, so no more moves are read.
        isMoving = takingOff;
    }

    /// <summary>
    /// Pops the spaceship's first child by popFactor over 0.2 s and sets it back. After the cube
    /// redraw finishes, it triggers its TakeOff animation, waits 1 s, and starts the level-end
    /// animation.
    /// </summary>
    private IEnumerator SpaceshipTakeoff(float popFactor)
    {
        float ratio = 0;
        Transform ss = spaceship.transform.GetChild(0).transform;
        float duration;

        audioSource.PlayOneShot(takeoffClip, 0.25f);
        isMoving = true;

        Vector3 startScale = ss.localScale;

        duration = 0.2f;
        ratio = 0;
        while (ratio < 1)
        {
            float a = 1 / duration;
            ratio += Time.deltaTime * a;

            ss.localScale = Vector3.LerpUnclamped(startScale, startScale * popFactor, Mathf.Sin(ratio * Mathf.PI));

            yield return null;
        }

        ss.localScale = startScale;

        // On a finish reached by crossing faces, RotateCube has already set the flag when this is
        // reached, so the takeoff waits for its redraw.
        while (_cubeNeedsRedraw)
        {
            yield return null;
        }
        ss.GetComponent<Animator>().SetTrigger("TakeOff");
        yield return new WaitForSeconds(1f);

        StartCoroutine(LevelEndCoroutine(1.5f));
    }
    /// <summary>
    /// Turns the cube toward the right (+90 y) or top (-90 x) neighbour. ze_face counter-rotates,
    /// the character hops back across the grid, the front tiles sink and shrink, and the next face
    /// grows on BackFace. After the loop the visual turn is undone and redrawCube re-parents the
    /// tiles, so the new faces appear in place.
    /// </summary>
    private IEnumerator RotateCube(Vector3 eulerChange, float duration, bool takingOff = false)
    {
        isMoving = true;
        audioSource.PlayOneShot(planetRotateClip, 0.15f);

        // A negative x change is a turn toward a Y face (type 0); anything else is a turn toward
        // an X face (type 1).
        int rotationType = eulerChange.x < 0 ? 0 : 1; // 0 - to other Y, 1 - to other X  

        // Start Values
        Vector3 startCubeRot = ze_cube.transform.localEulerAngles;
        Vector3 startFaceRot = ze_face.transform.localEulerAngles;
        Vector3 startPos = transform.localPosition;
        Vector3 startScale = transform.localScale;

        // Destination Values
        Vector3 endCubeRot = startCubeRot + eulerChange;
        Vector3 endFaceRot = startFaceRot - eulerChange;
        // The character moves 2 units back along the crossed axis. Reaching the top takes row 0 (z
        // = 1) to row 2 (z = -1); reaching the right takes column 2 (x = 1) to column 0 (x = -1).
        Vector3 endPos = startPos - (rotationType == 0 ? new Vector3(0, 0, 2) : new Vector3(2, 0, 0));
        Vector3 endScale = takingOff ? Vector3.zero : startScale * 1.2f;

        _cubeNeedsRedraw = true;
        if (rotationType == 1)
        {
            BackFace.transform.localRotation = Quaternion.Euler(-90, -90, -90);
            // The old front joins the back of XF, and the head, the face shown on the right,
            // becomes the front. The new head is drawn on BackFace and becomes the right face
            // after redrawCube. The top face is turned to follow the cube.
            XF.Enqueue(FF);
            FF = XF.Dequeue();
            redrawBackFace(XF.Peek());
            YF.Peek().RotateCW();
        }
        else
        {
            BackFace.transform.localRotation = Quaternion.Euler(90, -90, -90);
            YF.Enqueue(FF);
            FF = YF.Dequeue();
            redrawBackFace(YF.Peek());
            // The top-edge turn cycles YF the same way and turns the right face the other way.
            XF.Peek().RotateCCW();
        }

        float ratio = 0;
        float t = 0;
        float a = 0;
        while (ratio < 1)
        {
            a = 1 / duration;
            ratio += Time.deltaTime * a;
            t = easeOutCubic(ratio);

            ze_cube.transform.localEulerAngles = Vector3.LerpUnclamped(startCubeRot, endCubeRot, t);
            ze_face.transform.localEulerAngles = Vector3.LerpUnclamped(startFaceRot, endFaceRot, t);
            Vector3 framePos = Vector3.LerpUnclamped(startPos, endPos, t);
            transform.localPosition = new Vector3(framePos.x, framePos.y + Mathf.LerpUnclamped(0f, 0.75f, Mathf.Sin(t * Mathf.PI)), framePos.z);
            transform.localScale = Vector3.LerpUnclamped(startScale, endScale, takingOff ? t : Mathf.Sin(t * Mathf.PI));

            // The old front tiles shrink and sink from height 1.5 to 1. They end at scale zero and
            // stay that way in the queue until they reappear on BackFace.
            foreach (Transform child in FrontFace.transform)
            {
                child.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
                Vector3 childPos = child.transform.localPosition;
                Vector3 start = new Vector3(
                    childPos.x,
                    1.5f,
                    childPos.z);
                Vector3 end = new Vector3(
                    childPos.x,
                    1f,
                    childPos.z);
                child.transform.localPosition = Vector3.Lerp(start, end, t);
            }
            // Tiles on BackFace grow from zero and rise to 1.5; after redrawCube they are the new
            // right or top face at full scale.
            foreach (Transform child in BackFace.transform)
            {
                child.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
                Vector3 childPos = child.transform.localPosition;
                Vector3 start = new Vector3(
                    childPos.x,
                    1f,
                    childPos.z);
                Vector3 end = new Vector3(
                    childPos.x,
                    1.5f,
                    childPos.z);
                child.transform.localPosition = Vector3.Lerp(start, end, t);
            }


            yield return null;
        }

        // Both cube transforms return to their starting angles; from here on the turn is shown by
        // which tiles sit on which face.
        ze_cube.transform.localEulerAngles = startCubeRot;
        ze_face.transform.localEulerAngles = startFaceRot;
        transform.localPosition = endPos;
        transform.localScale = takingOff ? endScale : startScale;
        redrawCube();
        isMoving = takingOff;
    }

    /// <summary>
    /// Lets other code lock or unlock reading of moves.
    /// </summary>
    public void setIsMoving(bool value)
    {
        isMoving = value;
    }

    /// <summary>
    /// Back-easing with overshoot constant s. It is 0 at p = 0 and 1 at p = 1, and overshoots in
    /// between: p = 0.5 gives about 1.213.
    /// </summary>
    public static float EaseOutBack(float p)
    {
        float s = 2.70158f;
        p -= 1;
        return (p * p * ((s + 1) * p + s) + 1);

    }

    /// <summary>
    /// Fast start, slow finish: 0.5 maps to 0.875.
    /// </summary>
    public static float easeOutCubic(float t)
    {
        float f = t - 1;
        return f * f * f + 1;
    }
    /// <summary>
    /// The cubic halves meet at t = 0.5, where both give 0.5.
    /// </summary>
    public static float easeInOutCubic(float t)
    {
        return t < .5f ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1;
    }

    /// <summary>
    /// Destroys the GameManager's object and loads the scene at build index 0.
    /// </summary>
    public void Restart()
    {
        Destroy(GameManager.instance.gameObject);
        SceneManager.LoadScene(0);
    }
}
