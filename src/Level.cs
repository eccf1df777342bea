/*
 * Describes one level: LoadLightweight parses its text into block names for a front face and lists
 * of X and Y faces without creating objects, and LoadValues later builds CharController.Face grids
 * from them. Empty or "none" blocks get a placeholder GameObject at once, while named blocks are
 * queued as PreloadedGO entries and instantiated from ResourcePool by LoadValuesCoroutine,
 * optionally one per frame with loadProgress updated. onLoad is invoked without a null check at
 * the end of that coroutine, so it must be set first. Constructing any Block registers its name
 * with ResourcePool.instance, so parsing requires the pool to exist.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class Level {
    public Action onLoad = null;
    public int id;
    public GameObject go;
    public List<Level> category;
    /// <summary>
    /// Set from an "RQ n" line and 0 otherwise.
    /// </summary>
    public int req;
    public string levelName;
    public CharController.Position pos;
    public CharController.Face loadedFF;

    /// <summary>
    /// Optional third line of the file, with each '/' turned into a line break.
    /// </summary>
    public string text = string.Empty;

    Face ff = new Face();
    List<Face> xf = new List<Face>();
    List<Face> yf = new List<Face>();

    /// <summary>
    /// Rebuilt on every LoadValues, with faces kept in file order.
    /// </summary>
    public Queue<CharController.Face> loadedXF = new Queue<CharController.Face>();
    public Queue<CharController.Face> loadedYF = new Queue<CharController.Face>();
    
    List<PreloadedGO> preloadedBlocks = new List<PreloadedGO>();

    /// <summary>
    /// Remembers which face and tile index a deferred block belongs to, so it can be instantiated
    /// later.
    /// </summary>
    class PreloadedGO {
        public Block block;
        public CharController.Face face;
        public int index;
        public PreloadedGO(Block b, CharController.Face f, int i) {
            block = b;
            face = f;
            index = i;
        }
        public void Load() {
            face.UpdateTile(index, block.Load(), null);
        }
    }

    public class Block {
        public string name;
        public int rot;
        
        public string resourceName;
        /// <summary>
        /// Accepts "name" or "name,rot": "a,2" gives name "a" and rot 2, while "a" gives rot 0; a
        /// rotation that fails to parse also leaves 0, because TryParse writes 0 on failure.
        /// </summary>
        public Block(string namerot) {
            if (namerot.Split(',')[0] == namerot) {
                name = namerot;
                rot = 0;
            } else {
                name = namerot.Split(',')[0];
                rot = 0;
                int.TryParse(namerot.Split(',')[1], out rot);
            }
            AddToPool();
        }
        public Block(string name, int rot) {
            this.name = name;
            this.rot = rot;
            AddToPool();
        }
        void AddToPool() {
            // Empty names are kept out of the pool; "none" is still added.
            if (name != string.Empty) {
                ResourcePool.instance.Add(name);
            }
        }
        /// <summary>
        /// Returns null for real blocks, which marks them for deferred Load; resourceName is set
        /// only here, so Load must come after PreLoad.
        /// </summary>
        public GameObject PreLoad() {
            GameObject instance = null;
            if (name == "none" || name == string.Empty) {
                instance = new GameObject("EmptyTile");
                instance.tag = "Empty";
                instance.transform.parent = GameManager.instance.Hidden.transform;
            } else {
                resourceName = name;
            }
            return instance;

        }

        public GameObject Load() {
            GameObject instance = ResourcePool.instance.Instantiate(resourceName, GameManager.instance.Hidden.transform);
            if (instance.tag != "Empty") {
                // Turns the first child 90° about Y per rotation step, so rot 3 gives 270°, and
                // passes the same step count to BlockMeta.
                instance.transform.GetChild(0).transform.Rotate(Vector3.up * 90 * rot);
                BlockMeta m = instance.GetComponent<BlockMeta>();
                if (m) {
                    m.CCW(rot);
                }
            }
            return instance;
        }
    }

    public class Face {
        public List<Block> blocks = new List<Block>();
    }

    public void LoadLightweight(List<string> lines) {
        for (int i = 0; i < lines.Count; i++) {
            string line = lines[i];
            if (i == 0) {
                levelName = line;
                continue;
            }
            if (i == 1) {
                int x = 1, z = 1;
                int.TryParse(line.Split(',')[0], out x);
                int.TryParse(line.Split(',')[1], out z);
                pos = new CharController.Position(x, z);
                continue;
            }
            if (i == 2 && line != "FF" && !line.StartsWith("RQ")) {
                text = line.Replace("/", "\n");
                continue;
            }
            if (line.StartsWith("RQ")) {
                int r = 0;
                // Substring(3) skips "RQ" plus one separator, so "RQ 5" sets req to 5.
                int.TryParse(line.Substring(3, line.Length - 3), out r);
                req = r;
                continue;
            }
            if (line == "FF") {
                List<string> l = new List<string>();
                // The three rows are joined in order, so block k becomes tile index k of the face.
                l.AddRange(lines[++i].Split(';'));
                l.AddRange(lines[++i].Split(';'));
                l.AddRange(lines[++i].Split(';'));
                for (int k = 0; k < l.Count; k++) {
                    ff.blocks.Add(new Block(l[k]));
                }
            }
            if (line == "XF"
                || line == "YF") {
                Face f = new Face();
                List<string> l = new List<string>();
                l.AddRange(lines[++i].Split(';'));
                l.AddRange(lines[++i].Split(';'));
                l.AddRange(lines[++i].Split(';'));
                for (int k = 0; k < l.Count; k++) {
                    f.blocks.Add(new Block(l[k]));
                }
                if (line == "XF") {
                    xf.Add(f);
                } else {
                    yf.Add(f);
                }
            }

        }
    }

    /// <summary>
    /// Clearing first keeps repeated loads, such as restarts, from piling up faces; each call
    /// creates fresh CharController.Face objects.
    /// </summary>
    public void LoadValues() {
        preloadedBlocks.Clear();
        loadedXF.Clear();
        loadedYF.Clear();
        CharController.Face fface = new CharController.Face(CharController.size);
        GameObject go;
        for (int i = 0; i < ff.blocks.Count; i++) {
            go = ff.blocks[i].PreLoad();
            fface.UpdateTile(i, go, "FF");
            if (go == null) {
                preloadedBlocks.Add(new PreloadedGO(ff.blocks[i], fface, i));
            }
        }
        loadedFF = fface;


        foreach (Face face in xf) {
            CharController.Face cf = new CharController.Face(CharController.size);
            for (int i = 0; i < face.blocks.Count; i++) {
                go = face.blocks[i].PreLoad();
                // Labels count from 1, so the first X face is tagged "XF 1".
                cf.UpdateTile(i, go, "XF " + (loadedXF.Count + 1));
                if (go == null) {
                    preloadedBlocks.Add(new PreloadedGO(face.blocks[i], cf, i));
                }
            }
            loadedXF.Enqueue(cf);
        }

        foreach (Face face in yf) {
            CharController.Face cf = new CharController.Face(CharController.size);
            for (int i = 0; i < face.blocks.Count; i++) {
                go = face.blocks[i].PreLoad();
                cf.UpdateTile(i, go, "YF " + (loadedYF.Count + 1));
                if (go == null) {
                    preloadedBlocks.Add(new PreloadedGO(face.blocks[i], cf, i));
                }
            }
            loadedYF.Enqueue(cf);
        }
    }

    public float loadProgress = 0f;

    /// <summary>
    /// With the animation, one block is loaded per frame and loadProgress goes 0.25, 0.5, 0.75, 1
    /// for four pending blocks; otherwise all load in one frame and loadProgress is not touched.
    /// With no pending blocks, loadProgress keeps its previous value.
    /// </summary>
    public IEnumerator LoadValuesCoroutine(bool useLoadingAnimation = false) {
        int i = 0;
        LoadValues();
        if (useLoadingAnimation) {
            while (i < preloadedBlocks.Count) {
                preloadedBlocks[i].Load();
                ++i;
                loadProgress = (float)i / preloadedBlocks.Count;
                yield return null;
            }
        } else {
            foreach (PreloadedGO pgo in preloadedBlocks) {
                pgo.Load();
            }
        }
        onLoad();
    }
}
