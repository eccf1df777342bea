/*
 * Generates random puzzle levels in a loop and saves those whose shortest solution fits the chosen
 * bounds. Begin reads the settings from the UI. Each round then builds a planet of 3x3 faces (a
 * front face plus two queues of further faces), places a finish cell and a start cell, and runs a
 * depth-first search from the Solve coroutine. The search shares the visitedFaces memo and the
 * shortestPath best-so-far, both reset every round. Accepted levels go to text files through
 * Print, and OnGUI draws the current planet and a histogram of solution lengths over all tries.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LevelCreator : MonoBehaviour {

    /// <summary>
    /// A 3x3 grid where 0 is blocked, any positive value is walkable and 2 marks the finish. The
    /// constructor copies the array, so two faces never share storage.
    /// </summary>
    class Face
    {
        public int[,] grid;
        public Face(int[,] f) {
            grid = (int[,])f.Clone();
        }

        /// <summary>
        /// Builds a quarter turn clockwise in a new array with new[r,c] = old[2-c,r], so the
        /// bottom-left cell becomes the top-left.
        /// </summary>
        public void CW()
        {
            int[,] g = new int[3, 3];
            g[0, 0] = grid[2, 0]; g[0, 1] = grid[1, 0]; g[0, 2] = grid[0, 0];
            g[1, 0] = grid[2, 1]; g[1, 1] = grid[1, 1]; g[1, 2] = grid[0, 1];
            g[2, 0] = grid[2, 2]; g[2, 1] = grid[1, 2]; g[2, 2] = grid[0, 2];
            grid = g;
        }

        /// <summary>
        /// Inverse of CW, with new[r,c] = old[c,2-r], so the top-right cell becomes the top-left.
        /// One CW followed by one CCW restores the grid.
        /// </summary>
        public void CCW()
        {
            int[,] g = new int[3, 3];
            g[0, 0] = grid[0, 2]; g[0, 1] = grid[1, 2]; g[0, 2] = grid[2, 2];
            g[1, 0] = grid[0, 1]; g[1, 1] = grid[1, 1]; g[1, 2] = grid[2, 1];
            g[2, 0] = grid[0, 0]; g[2, 1] = grid[1, 0]; g[2, 2] = grid[2, 0];
            grid = g;
        }

        public bool CanMove(int i, int j)
        {
            return grid[i, j] > 0;
        }

        public bool IsFinish(int i, int j)
        {
            return grid[i,j]==2;
        }

        /// <summary>
        /// foreach walks a 2D array in row-major order, so grid[0,0..2] fill slots 0..2, grid[1,*]
        /// fill 3..5 and grid[2,*] fill 6..8.
        /// </summary>
        public int[] GetArray()
        {
            int[] g = new int[9];
            int index = -1;
            foreach (int x in grid)
            {
                g[++index] = x;
            }
            return g; 
        }

        /// <summary>
        /// Writes c into a random cell, overwriting whatever is there, blocked cells included. The
        /// centre is used only if at least one of its four edge neighbours is non-zero; otherwise
        /// it draws again by recursion. Corner and edge cells are taken with no neighbour check.
        /// </summary>
        public void RandomlyPlace(int c)
        {
            int a = Random.Range(0, 3);
            int b = Random.Range(0, 3);
            if (a == 1 && b == 1)
            {
                if (grid[0, 1] == 0 && grid[1, 0] == 0 && grid[1, 2] == 0 && grid[2, 1] == 0)
                {
                    RandomlyPlace(c);
                }
                else
                {
                    grid[a,b] = c;
                }
            }
            else
            {
                grid[a, b] = c;
            }
        }

        public Face Clone()
        {
            return new Face(grid);
        }
    }

    /// <summary>
    /// Holds the front face FF and two queues. Moving up off row 0 cycles through YF, and moving
    /// right off column 2 cycles through XF; the front of each queue is the face entered next.
    /// </summary>
    class Planet
    {
        public Face FF;
        public Queue<Face> XF = new Queue<Face>();
        public Queue<Face> YF = new Queue<Face>();

        public void Clear()
        {
            FF = null;
            XF.Clear();
            YF.Clear();
        }

        /// <summary>
        /// Concatenates the digits of FF, then XF and YF in queue order, one character per cell
        /// since values are 0 to 2. For example, 1 XF face and 2 YF faces give 36 characters.
        /// Rotations and queue order both change the string, so turned or reordered states get
        /// distinct keys.
        /// </summary>
        public string GetHash()
        {
            int[] g = new int[9 + 9 * XF.Count + 9 * YF.Count];
            System.Array.Copy(FF.GetArray(), 0, g, 0, 9);
            Face[] array = XF.ToArray();
            for (int i = 0; i < array.Length; i++)
            {
                System.Array.Copy(array[i].GetArray(), 0, g, 9 + i * 9, 9);
            }
            array = YF.ToArray();
            for (int i = 0; i < array.Length; i++)
            {
                System.Array.Copy(array[i].GetArray(), 0, g, 9 + XF.Count * 9 + i * 9, 9);
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            System.Array.ForEach<int>(g, x => builder.Append(x));
            return builder.ToString();
        }

        /// <summary>
        /// Deep copy: every face is cloned, so moves on the copy can rotate and re-queue faces
        /// without touching the source.
        /// </summary>
        public Planet Clone()
        {
            Planet newPlanet = new Planet();
            newPlanet.FF = FF.Clone();
            foreach (Face f in XF)
            {
                newPlanet.XF.Enqueue(f.Clone());
            }

            foreach (Face f in YF)
            {
                newPlanet.YF.Enqueue(f.Clone());
            }

            return newPlanet;
        }
    }

    struct Position
    {
        public int i, j;
        public Position(int i,int j)
        {
            this.i = i;
            this.j = j;
        }
    }

    /// <summary>
    /// Fewest moves seen so far to reach each cell within one planet state. int.MaxValue means the
    /// cell has not been reached yet.
    /// </summary>
    class VisitedFace
    {
        public int[,] visited = {
            { int.MaxValue, int.MaxValue, int.MaxValue },
            { int.MaxValue, int.MaxValue, int.MaxValue },
            { int.MaxValue, int.MaxValue, int.MaxValue }
        };
    }

    /// <summary>
    /// One search node: a planet copy, the character position, and the path so far as digits (0 up,
    /// 1 right, 2 down, 3 left).
    /// </summary>
    class DecisionPoint
    {
        public Planet planet;
        public Position pos;
        public string moves;
        public int[] directions;

        public DecisionPoint(Planet p, Position pos, string moves)
        {
            directions = new int[4];
            // Cloning here gives every node its own planet, so sibling branches built from the
            // same dp.planet cannot disturb each other.
            planet = p.Clone();
            this.pos = pos;
            this.moves = moves;
        }
    }

    public InputField ui_xfmin, ui_xfmax, ui_yfmin, ui_yfmax, ui_stepsmin, ui_stepsmax, ui_percDown, ui_percLeft, ui_visitAll, ui_folder, ui_pretext;
    public Toggle ui_shipVisible;

    /// <summary>
    /// Rounds since Begin. OnGUI divides by this to scale the chart.
    /// </summary>
    int tries;

    List<int[,]> layouts = new List<int[,]>();

    Planet planet = new Planet();

    Position pos = new Position(1, 1);

    /// <summary>
    /// Keyed by Planet.GetHash, so the same cell counts separately under different face
    /// arrangements.
    /// </summary>
    Dictionary<string, VisitedFace> visitedFaces = new Dictionary<string, VisitedFace>();

    /// <summary>
    /// Best path found this round. It starts as a sentinel of lengthLimit '*' characters meaning
    /// none found.
    /// </summary>
    string shortestPath;
    Coroutine solve;

    int xfmin, xfmax, yfmin, yfmax, stepsmin, stepsmax,percDown,percLeft, visitAll;
    string folder, pretext;
    bool shipVisible;

    /// <summary>
    /// Stops any running search and starts a fresh round. The memo is cleared because its keys and
    /// counts describe the previous planet. Random.Range excludes its integer upper bound, hence
    /// the +1 so that xfmax and yfmax can be drawn. The ship is placed before the character because
    /// PlaceCharacter avoids the cell holding 2.
    /// </summary>
    private void RepeatWithSameSettings()
    {
        if (solve != null) StopCoroutine(solve);
        visitedFaces.Clear();
        int xf = Random.Range(xfmin, xfmax + 1);
        int yf = Random.Range(yfmin, yfmax + 1);
        CreatePlanet(xf, yf);
        PlaceSpaceship();
        PlaceCharacter();
        // A real path must be shorter than this to replace it, so nothing longer than stepsmax is
        // recorded. For example, stepsmax 10 gives 11 stars, and the longest path kept has 10
        // moves.
        shortestPath = new string('*', lengthLimit);
        solve = StartCoroutine(Solve());
    }

    /// <summary>
    /// Reads every setting from the UI; a field that fails to parse leaves its value at 0. lengths
    /// gets lengthLimit+1 slots so that index lengthLimit, the sentinel length, is valid.
    /// </summary>
    public void Begin()
    {
        tries = 0;
        fileCount = 0;
        int.TryParse(ui_xfmin.text, out xfmin);
        int.TryParse(ui_xfmax.text, out xfmax);
        int.TryParse(ui_yfmin.text, out yfmin);
        int.TryParse(ui_yfmax.text, out yfmax);
        int.TryParse(ui_stepsmin.text, out stepsmin);
        int.TryParse(ui_stepsmax.text, out stepsmax);
        shipVisible = ui_shipVisible.isOn;
        folder = ui_folder.text;
        pretext = ui_pretext.text;
        int.TryParse(ui_percDown.text, out percDown);
        int.TryParse(ui_percLeft.text, out percLeft);
        int.TryParse(ui_visitAll.text, out visitAll);
        lengthLimit = stepsmax + 1;
        lengths = new int[lengthLimit + 1];
        RepeatWithSameSettings();
    }

    public void Terminate() {
        if (solve != null) StopCoroutine(solve);
    }

    private DecisionPoint CreateDecisionPoint(Planet p)
    {
        return new DecisionPoint(p, pos, string.Empty);
    }

    /// <summary>
    /// One round: give up a frame, run the whole search synchronously, count the result in the
    /// histogram, then start the next round whether or not the level was accepted.
    /// </summary>
    IEnumerator Solve()
    {
        tries++;
        DecisionPoint dp = new DecisionPoint(planet, pos, string.Empty);
        yield return null;
        TryMoves(dp);
        // Rounds without a short-enough path land at index lengthLimit, because shortestPath kept
        // its sentinel length.
        lengths[shortestPath.Length]++;

        // Accepts only a real path (its first character is not '*') at least stepsmin long, in
        // which downs and lefts make up at least percDown and percLeft percent. For example, path
        // 1122 has 2 downs out of 4 (50%) and no lefts (0%), so it passes only when percLeft is 0.
        if 
            (
            shortestPath.Length>=stepsmin &&
            shortestPath[0]!='*' && 
            percDown <= (float)CharCount(shortestPath,'2') / shortestPath.Length * 100 &&
            percLeft <= (float)CharCount(shortestPath, '3') / shortestPath.Length * 100
            )
        {
            Debug.Log("[" + tries + "][" + visitedFaces.Count + "] Shortest path (" + shortestPath.Length + ") found: START > " + shortestPath.Replace("0", "UP > ").Replace("1", "RIGHT > ").Replace("2", "DOWN > ").Replace("3", "LEFT > ") + "FINISH");
            Print();
            RepeatWithSameSettings();
        }
        else
        {
            RepeatWithSameSettings();
        }
    }

    int CharCount(string s, char c)
    {
        int count = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == c) {
                count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// Depth-first search over planet states. A branch stops once it is longer than the best path,
    /// and reaching the finish may shorten the best. Otherwise the node expands only if this planet
    /// state reaches the cell in fewer moves than any earlier visit. This bounds the search while
    /// still letting a later, shorter route reopen a cell.
    /// </summary>
    void TryMoves(DecisionPoint dp)
    {
        //Dealing with recursion bottom out
        if (dp.moves.Length > shortestPath.Length)
        {
            return;
        }
        if (dp.planet.FF.IsFinish(dp.pos.i, dp.pos.j))
        {
            if (dp.moves.Length < shortestPath.Length)
            {
                shortestPath = dp.moves;
            }
            return;
        }

        //Create hash
        string hash = dp.planet.GetHash();
        if (!visitedFaces.ContainsKey(hash))
        {
            visitedFaces.Add(hash, new VisitedFace());
        }
        if (visitedFaces[hash].visited[dp.pos.i, dp.pos.j] > dp.moves.Length)
        {
            visitedFaces[hash].visited[dp.pos.i, dp.pos.j] = dp.moves.Length;

            //Attempt to move up
            if (dp.pos.i == 0)
            {
                // Leaving the top row wraps onto the front YF face. The current front goes to the
                // back of YF, the old YF front becomes FF, the front XF face turns
                // counter-clockwise, and the character enters the bottom row in the same column.
                if (dp.planet.YF.Peek().CanMove(2, dp.pos.j))
                {
                    // Cloned before re-queueing, so dp.planet stays unchanged for the move
                    // attempts that follow.
                    Planet newPlanet = dp.planet.Clone();
                    newPlanet.YF.Enqueue(newPlanet.FF);
                    newPlanet.FF = newPlanet.YF.Dequeue();
                    newPlanet.XF.Peek().CCW();
                    Position newPos = new Position(2, dp.pos.j);
                    string newMoves = dp.moves + "0";
                    TryMoves(new DecisionPoint(newPlanet, newPos, newMoves));
                }
            }
            else
            {
                if (dp.planet.FF.CanMove(dp.pos.i - 1, dp.pos.j))
                {
                    Position newPos = new Position(dp.pos.i - 1, dp.pos.j);
                    string newMoves = dp.moves + "0";
                    TryMoves(new DecisionPoint(dp.planet, newPos, newMoves));
                }
            }

            //Attempt to move right
            if (dp.pos.j == 2)
            {
                // Leaving column 2 works like the up move. FF goes to the back of XF, the old XF
                // front becomes FF, the front YF face turns clockwise, and the character enters
                // column 0 in the same row.
                if (dp.planet.XF.Peek().CanMove(dp.pos.i, 0))
                {
                    Planet newPlanet = dp.planet.Clone();
                    newPlanet.XF.Enqueue(newPlanet.FF);
                    newPlanet.FF = newPlanet.XF.Dequeue();
                    newPlanet.YF.Peek().CW();
                    Position newPos = new Position(dp.pos.i, 0);
                    string newMoves = dp.moves + "1";
                    TryMoves(new DecisionPoint(newPlanet, newPos, newMoves));
                }
            }
            else
            {
                if (dp.planet.FF.CanMove(dp.pos.i, dp.pos.j + 1))
                {
                    Position newPos = new Position(dp.pos.i, dp.pos.j + 1);
                    string newMoves = dp.moves + "1";
                    TryMoves(new DecisionPoint(dp.planet, newPos, newMoves));
                }
            }

            //Attempt to move down
            if (dp.pos.i == 2)
            {

            }
            else
            {
                // Down and left moves stay on the current face. From the bottom row or from column
                // 0 none is generated, so faces are left only upward or rightward.
                if (dp.planet.FF.CanMove(dp.pos.i + 1, dp.pos.j))
                {
                    Position newPos = new Position(dp.pos.i + 1, dp.pos.j);
                    string newMoves = dp.moves + "2";
                    TryMoves(new DecisionPoint(dp.planet, newPos, newMoves));
                }
            }

            //Attempt to move left
            if (dp.pos.j == 0)
            {
            }
            else
            {
                if (dp.planet.FF.CanMove(dp.pos.i, dp.pos.j - 1))
                {
                    Position newPos = new Position(dp.pos.i, dp.pos.j - 1);
                    string newMoves = dp.moves + "3";
                    TryMoves(new DecisionPoint(dp.planet, newPos, newMoves));
                }
            }
        }
    }

    /// <summary>
    /// Fills the cleared planet with fresh random faces, xf in XF and yf in YF. The front face's
    /// centre is set to walkable.
    /// </summary>
    void CreatePlanet(int xf, int yf)
    {
        planet.Clear();

        Face f;

        //Front Face
        f = new Face(GetRandomFaceLayout());
        f.grid[1, 1] = 1;
        planet.FF = f;

        //Vertical Faces
        for (int i = 0; i < xf; i++)
        {
            f = new Face(GetRandomFaceLayout());
            planet.XF.Enqueue(f);
        }

        //Horizontal Faces
        for (int i = 0; i < yf; i++)
        {
            f = new Face(GetRandomFaceLayout());
            planet.YF.Enqueue(f);
        }
    }

    /// <summary>
    /// Puts the finish (2) on the front face, an XF face or a YF face, one third each. With
    /// shipVisible it goes on the face at the front of that queue; otherwise on any face in it.
    /// </summary>
    void PlaceSpaceship()
    {
        int rn = Random.Range(0, 3);
        switch (rn)
        {
            case 0: planet.FF.RandomlyPlace(2);
                break;
            case 1:
                if (shipVisible)
                {
                    planet.XF.Peek().RandomlyPlace(2);
                }
                else
                {
                    Face[] fs;
                    fs = planet.XF.ToArray();
                    fs[Random.Range(0,fs.Length)].RandomlyPlace(2);
                }
                break;
            case 2:
                if (shipVisible)
                {
                    planet.YF.Peek().RandomlyPlace(2);
                }
                else
                {
                    Face[] fs;
                    fs = planet.YF.ToArray();
                    fs[Random.Range(0, fs.Length)].RandomlyPlace(2);
                }
                break;
        }
    }

    /// <summary>
    /// Draws cells until one does not hold the finish, sets it walkable even if it was blocked, and
    /// stores it as the start. At most one front-face cell holds 2, so the loop ends.
    /// </summary>
    void PlaceCharacter()
    {
        bool done = false;
        while (!done)
        {
            int rni = Random.Range(0, 3);
            int rnj = Random.Range(0, 3);
            if (planet.FF.grid[rni,rnj]!=2)
            {
                planet.FF.grid[rni, rnj] = 1;
                pos = new Position(rni, rnj);
                done = true;
            }
        }
    }


    /// <summary>
    /// Chooses how many of the 9 cells to block, then blocks that many distinct cells. rn in 0..99
    /// selects the count: under 50 gives 3 or 4, 50-84 gives 2 or 5, 85-95 gives 1 or 6, 96-98
    /// gives 7, and 99 gives 0 or 8, each pair split evenly.
    /// </summary>
    int[,] GetRandomFaceLayout()
    {
        int[] layout = { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        List<int> index = new List<int>(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 });
        int[] blockedCounts;
        int rn = Random.Range(0, 100);
        if (rn < 50)
        {
            blockedCounts = new int[] { 3, 4 };
        }
        else if (rn < 85)
        {
            blockedCounts = new int[] { 2, 5 };
        }
        else if (rn < 96)
        {
            blockedCounts = new int[] { 1, 6 };
        }
        else if (rn < 99)
        {
            blockedCounts = new int[] { 7 };
        }
        else
        {
            blockedCounts = new int[] { 0, 8 };
        }

        int c = blockedCounts[Random.Range(0, blockedCounts.Length)];
        int rvi;
        for (int i=0;i<c;i++)
        {
            // Removing the chosen index keeps any cell from being blocked twice, so exactly c
            // cells end up 0.
            rvi = Random.Range(0, index.Count);
            layout[index[rvi]] = 0;
            index.RemoveAt(rvi);
        }

        return new int[,] {{layout[0],layout[1],layout[2]},
                            {layout[3],layout[4],layout[5]},
                            {layout[6],layout[7],layout[8]} };
    }

    


    int fileCount;
    int lengthLimit;
    /// <summary>
    /// Histogram where lengths[n] counts rounds whose shortest path had n moves, with index
    /// lengthLimit counting rounds with no path of stepsmax or fewer.
    /// </summary>
    int[] lengths;
    string uniqueId;

    /// <summary>
    /// Writes the level as text: a header with the file number, the start cell as "i,j", two fixed
    /// lines, each face as three rows of ';'-separated legend names, and the solution. The search
    /// works on clones, so planet and pos still hold the starting layout here.
    /// </summary>
    public void Print()
    {
        fileCount ++;

        // Indexed by cell value: 0 gives rocks1, 1 gives an empty name and 2 gives ship1.
        string[] legend = new string[] {
            "rocks1",
            "",
            "ship1"
        };

        string output = "L-" + fileCount.ToString() + "\n";

        output += pos.i + "," + pos.j + "\n";
        output += "Level text...\n";
        output += "RQ 0\n";

        output += "FF\n";
        output += legend[planet.FF.grid[0, 0]] + ";" + legend[planet.FF.grid[0, 1]] + ";" + legend[planet.FF.grid[0, 2]] + "\n";
        output += legend[planet.FF.grid[1, 0]] + ";" + legend[planet.FF.grid[1, 1]] + ";" + legend[planet.FF.grid[1, 2]] + "\n";
        output += legend[planet.FF.grid[2, 0]] + ";" + legend[planet.FF.grid[2, 1]] + ";" + legend[planet.FF.grid[2, 2]] + "\n\n";

        foreach (Face xf in planet.XF)
        {
            output += "XF\n";
            output += legend[xf.grid[0, 0]] + ";" + legend[xf.grid[0, 1]] + ";" + legend[xf.grid[0, 2]] + "\n";
            output += legend[xf.grid[1, 0]] + ";" + legend[xf.grid[1, 1]] + ";" + legend[xf.grid[1, 2]] + "\n";
            output += legend[xf.grid[2, 0]] + ";" + legend[xf.grid[2, 1]] + ";" + legend[xf.grid[2, 2]] + "\n";
        }

        output += "\n";
        foreach (Face yf in planet.YF)
        {
            output += "YF\n";
            output += legend[yf.grid[0, 0]] + ";" + legend[yf.grid[0, 1]] + ";" + legend[yf.grid[0, 2]] + "\n";
            output += legend[yf.grid[1, 0]] + ";" + legend[yf.grid[1, 1]] + ";" + legend[yf.grid[1, 2]] + "\n";
            output += legend[yf.grid[2, 0]] + ";" + legend[yf.grid[2, 1]] + ";" + legend[yf.grid[2, 2]] + "\n";
        }

        output += "\n";

        output += "SOLUTION " + shortestPath.Length + "\n";
        output += "Start > " + shortestPath.Replace("0", "UP > ").Replace("1", "RIGHT > ").Replace("2", "DOWN > ").Replace("3", "LEFT > ") + "FINISH";
        // A random suffix keeps files from separate runs from taking the same name when fileCount
        // starts over at 1.
        uniqueId = "_" + Random.Range(100000000, 999999999).ToString();
        // The folder is joined with no separator, so it needs a trailing one for the file to land
        // inside it. Splitting on '\n' turns the built string into the file's lines.
        File.WriteAllLines(folder + pretext + "_" + fileCount.ToString() + uniqueId + ".txt",output.Split('\n'));
    }

    //Editor
    static private Texture2D _staticRectTexture;
    /// <summary>
    /// Shared by every call and created lazily.
    /// </summary>
    static private GUIStyle _staticRectStyle;

    // Note that this function is only meant to be called from OnGUI() functions.
    static public void GUIDrawRect(Rect position, Color color)
    {
        if (_staticRectTexture == null)
        {
            _staticRectTexture = new Texture2D(1, 1);
        }

        if (_staticRectStyle == null)
        {
            _staticRectStyle = new GUIStyle();
        }

        // Each call overwrites the single pixel and uploads it with Apply, so the box drawn next
        // uses this call's colour.
        _staticRectTexture.SetPixel(0, 0, color);
        _staticRectTexture.Apply();

        _staticRectStyle.normal.background = _staticRectTexture;

        GUI.Box(position, GUIContent.none, _staticRectStyle);
    }

    float faceSize = 60;
    float margin = 10;

    /// <summary>
    /// Draws a black frame gap/2 wider than pos on each side, then one square per cell: green for
    /// 1, yellow for 2, red otherwise. On the front face, the character's cell is then drawn over
    /// in white.
    /// </summary>
    void DrawFace(Face f, Rect pos)
    {
        // Each cell takes 80% of its slot, e.g. faceSize 60 gives slot 20, cell 16, gap 4.
        float width = pos.width/3f; float cell = width / 1.25f; float gap = width - cell;
        GUIDrawRect(new Rect(pos.x - gap / 2f, pos.y - gap / 2f, pos.width + gap, pos.height + gap), Color.black);
        for (int i = 0; i < f.grid.GetLength(0); i++)
        {
            for (int j = 0; j < f.grid.GetLength(1); j++)
            {
                float x = pos.x + gap / 2f + width * j;
                float y = pos.y + gap / 2f + width * i;
                Rect tempPos = new Rect(x, y, cell, cell);
                if (f.grid[i, j] == 1)
                {
                    GUIDrawRect(tempPos, Color.green);
                }
                else if (f.grid[i, j] == 2)
                {
                    GUIDrawRect(tempPos, Color.yellow);
                }
                else
                {
                    GUIDrawRect(tempPos, Color.red);
                }
            }
        }

        // Reference comparison, so only the face object currently in FF gets the marker. this.pos
        // is the start-position field, not the Rect parameter.
        if (f == planet.FF)
        {
            float x = pos.x + gap / 2f + width * this.pos.j;
            float y = pos.y + gap / 2f + width * this.pos.i;
            Rect tempPos = new Rect(x, y, cell, cell);
            GUIDrawRect(tempPos, Color.white);
        }
    }

    /// <summary>
    /// FF sits at the bottom left, XF faces run rightward along the bottom in queue order, and YF
    /// faces stack upward above FF. planet.FF is null until the first CreatePlanet, which runs only
    /// after Begin allocates lengths, so this guard also protects the chart.
    /// </summary>
    void OnGUI()
    {
        if (planet.FF == null)
        {
            return;
        }
        Vector2 res = new Vector2(Screen.width, Screen.height);
        DrawFace(planet.FF, new Rect(margin, res.y - margin - faceSize, faceSize, faceSize));

        Face[] arr = planet.XF.ToArray();
        for (int i = 0; i < arr.Length; i++)
        {
            Face f = arr[i];
            DrawFace(f, new Rect(margin * 2 + faceSize + i * (margin + faceSize), res.y - margin - faceSize, faceSize, faceSize));
        }

        arr = planet.YF.ToArray();
        for (int i = 0; i < arr.Length; i++)
        {
            Face f = arr[i];
            DrawFace(f, new Rect(margin, res.y - (margin * 2 + faceSize + i * (margin + faceSize)) - faceSize, faceSize, faceSize));
        }

        //Draw chart
        float height = 600;
        float bottomEdge = res.y - 80;
        float right = res.x - 80 - 10;
        // Bars cover indices 1..lengthLimit. For example, a 1000 px wide screen with stepsmax 10
        // has 12 slots, right is 910 and each bar is about 82.7 px.
        float baseWidth = right / (lengths.Length-1);
        for (int i = 1; i < lengths.Length; i++)
        {
            // Bar height is the share of tries scaled to 600 px; for example, 30 of 200 tries
            // gives 90 px.
            float h = Mathf.Ceil((float)lengths[i] / tries * height);
            Rect tempPos = new Rect(80 + (i-1) * baseWidth, bottomEdge - h, baseWidth, h);
            // White bars lie below stepsmin and magenta bars within the accepted range. The red
            // bar past stepsmax is the sentinel slot for unsolved rounds and is labelled with its
            // percentage.
            if (i < stepsmin)
            {
                GUIDrawRect(tempPos, Color.white);
            }
            else if (i <= stepsmax)
            {
                GUIDrawRect(tempPos, Color.magenta);
            }
            else
            {
                GUIDrawRect(tempPos, Color.red);
                GUI.Box(new Rect(80 + (i-1) * baseWidth - 10, bottomEdge - h - 22, 20, 20), Mathf.Round((float)lengths[i] / tries*100).ToString());
            }
        }

        GUI.Box(new Rect(10, 10, 100, 20), "Tries: " + tries);
        GUI.Box(new Rect(10, 32, 100, 20), "Saved: " + fileCount);
    }
}
