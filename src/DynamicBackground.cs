/*
 * Builds a randomly jittered, flat-shaded triangle mesh once at Start, then tweens the renderer's
 * material color and displacement scale on request. GenerateVerticesAndTriangles fills the
 * vertices, uvs and triangles arrays, and Start copies them into a new Mesh before fetching the
 * material instance that BlendColor animates. Only one blend coroutine runs at a time, because
 * BlendColor stops the previous one before starting another. Each displacement target is drawn
 * around initialDispScale, which Start captures, so repeated blends wander around the original
 * value instead of drifting away from it.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(MeshFilter))]
public class DynamicBackground : MonoBehaviour {

    /// <summary>
    /// After generation these arrays hold unshared vertices: every triangle owns its own three
    /// copies.
    /// </summary>
    Vector3[] vertices;
    Vector3[] startingVertices;
    Vector2[] uvs;
    int[] triangles;

    Vector3[] verticeEnds;
    Vector3[] verticeStarts;
    float[] verticeTimes;

    /// <summary>
    /// Jitter amplitude, set to half of the row spacing d during generation, so vertices move at
    /// most a quarter of a column spacing sideways.
    /// </summary>
    float delta;

    Material mat;

    Coroutine colorCoroutine;

    /// <summary>
    /// Landing color; also written to _MainColor in Start, so the first blend starts from it.
    /// </summary>
    Color mainColor = new Color((37f / 255f), (42f / 255f), (109f / 255f));

    /// <summary>
    /// Baseline for the random displacement targets in BlendColorCoroutine.
    /// </summary>
    Vector4 initialDispScale;

    void Start() {
        GenerateVerticesAndTriangles();

        Mesh mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
        
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;

        mesh.RecalculateNormals();

        // Renderer.material returns a per-renderer instance, so the SetColor and SetVector calls
        // below do not touch the shared asset; BlendColor relies on mat being set, so it must not
        // run before Start.
        mat = GetComponent<MeshRenderer>().material;
        mat.SetColor("_MainColor", mainColor);
        initialDispScale = mat.GetVector("_DispScale");
    }

    public void BlendToLandingColor() {
        // Does nothing while GameManager.blockInput is set.
        if (!GameManager.blockInput) {
            BlendColor(mainColor, 1);
        }
    }

    public void BlendColor(Color to, float duration) {
        // Stopping the running blend keeps two coroutines from writing the material at once; the
        // new blend starts from whatever color the old one had reached.
        if (colorCoroutine != null) {
            StopCoroutine(colorCoroutine);
        }
        colorCoroutine = StartCoroutine(BlendColorCoroutine(to, duration));
    }

    IEnumerator BlendColorCoroutine(Color to, float duration) {
        float ratio = 0;
        Color from = mat.GetColor("_MainColor");

        Vector2 offsetStart = mat.GetTextureOffset("_DispTex");
        Vector2 offsetEnd = offsetStart + new Vector2(UnityEngine.Random.Range(-0.005f, 0.005f), UnityEngine.Random.Range(-0.005f, 0.005f));

        Vector4 dss = mat.GetVector("_DispScale");
        Vector4 ids = initialDispScale;
        // Only x and y move, each by up to ±10% of the initial value; for example, an initial x of
        // 2 gives a target x between 1.8 and 2.2, while z and w keep their initial values.
        Vector4 dse = ids + new Vector4(UnityEngine.Random.Range(-ids.x * 0.1f, ids.x * 0.1f), UnityEngine.Random.Range(-ids.y * 0.1f, ids.y * 0.1f), 0, 0);

        while (ratio < 1) {
            // ratio grows by deltaTime / duration each frame, so a duration of 1 at 60 fps
            // finishes in about 60 frames; duration must be positive.
            float m = 1.0f / duration;
            ratio += Time.deltaTime * m;
            float t = CharController.easeOutCubic(ratio);
            mat.SetColor("_MainColor", Color.Lerp(from, to, t));
            mat.SetVector("_DispScale", Vector4.Lerp(dss, dse, t));
            yield return null;
        }

        // ratio usually overshoots 1 on the last frame, so the color is set to the exact target
        // here.
        mat.SetColor("_MainColor", to);
    }

    Vector3 GetRandomNewPos(int idx) {
        // Offsets the stored position by up to ±delta in x and z and ±delta/2 in y.
        return startingVertices[idx] + new Vector3(UnityEngine.Random.Range(-delta, delta), UnityEngine.Random.Range(-delta / 2, delta / 2), UnityEngine.Random.Range(-delta, delta));
    }

    void GenerateVerticesAndTriangles() {
        float w = 20f;
        float h = 20f;
        // c vertices go in each full row and c2 = c - 1 in each offset row; d is half the column
        // spacing and is also the z distance between rows.
        int c = 15;
        int c2 = c - 1;
        float d = (w / c) / 2;
        // Each pair of rows (one full, one offset) spans 2d in z, so the count is pairs × (c +
        // c2), plus a leftover full row and possibly an offset row; for example, h = 4 and d = 1
        // gives 2 × 29 = 58 vertices with no remainder.
        int numOfVertices = Mathf.FloorToInt(h / (d * 2)) * (c + c2);
        if (h % (d * 2) > 0) {
            numOfVertices += c;
        }
        if (h % (d * 2) > d) {
            numOfVertices += c2;
        }
        // Each row pair gets four strips of at most c - 1 triangles; c × 4 is an upper bound, and
        // unused slots keep index 0.
        int numOfTriangles = Mathf.FloorToInt(h / (d * 2)) * (c * 4);

        delta = d / 2;
        Debug.Log(numOfVertices + "," + numOfTriangles);
        
        vertices = new Vector3[numOfVertices];
        uvs = new Vector2[numOfVertices];

        Vector3 pos;
        float z = 0;
        int cVert = 0;

        // Put down vertices
        while (z < h) {
            for (int i = 0; i < c; i++) {
                // Full-row vertex i sits near x = i·w/c; the UV is the position normalised by w
                // and h.
                pos = new Vector3((i * w / c) + UnityEngine.Random.Range(-delta, delta), UnityEngine.Random.Range(-delta / 2, delta / 2), z + UnityEngine.Random.Range(-delta, delta));
                vertices[cVert] = pos;
                uvs[cVert] = new Vector2(pos.x / w, pos.z / h);
                cVert++;
            }
            z += d;
            if (z < h) {
                for (int i = 0; i < c2; i++) {
                    // Offset rows are shifted by d, halfway between neighbouring full-row columns,
                    // which gives the staggered layout the triangles below rely on.
                    pos = new Vector3(d + (i * w / c) + UnityEngine.Random.Range(-delta, delta), UnityEngine.Random.Range(-delta / 2, delta / 2), z + UnityEngine.Random.Range(-delta, delta));
                    vertices[cVert] = pos;
                    uvs[cVert] = new Vector2(pos.x / w, pos.z / h);
                    cVert++;
                }
                z += d;
            }
        }
        
        triangles = new int[numOfTriangles * 3];
        int cTri = 0;
        // Calc triangles
        for (int r = 0; r < h / (d * 2); r++) {
            for (int i = 0; i < c - 1; i++) {
                // Simple ascending
                int index = r * (c + c2) + i;
                int index2 = r * (c + c2) + i + 1;
                int index3 = r * (c + c2) + i + c;
                // Stops a strip where the next row does not exist; the triangle slots left
                // unfilled stay (0,0,0) and have zero area.
                if (index >= vertices.Length || index2 >= vertices.Length || index3 >= vertices.Length) {
                    break;
                }
                triangles[cTri] = index;
                triangles[cTri + 1] = index2;
                triangles[cTri + 2] = index3;
                cTri += 3;
            }
            for (int i = 0; i < c - 1; i++) {
                // Interject
                int index = c + c2 + r * (c + c2) + i;
                int index2 = r * (c + c2) + i + c;
                int index3 = c + c2 + r * (c + c2) + i + 1;
                if (index >= vertices.Length || index2 >= vertices.Length || index3 >= vertices.Length) {
                    break;
                }
                triangles[cTri] = index;
                triangles[cTri + 1] = index2;
                triangles[cTri + 2] = index3;
                cTri += 3;
            }
            for (int i = 0; i < c - 1; i++) {
                // Simple descending
                int index = r * (c + c2) + i;
                int index2 = r * (c + c2) + i + c;
                int index3 = c + c2 + r * (c + c2) + i;
                if (index >= vertices.Length || index2 >= vertices.Length || index3 >= vertices.Length) {
                    break;
                }
                triangles[cTri] = index;
                triangles[cTri + 1] = index2;
                triangles[cTri + 2] = index3;
                cTri += 3;
            }
            for (int i = 0; i < c - 1; i++) {
                // Interject 2
                int index = r * (c + c2) + i + 1;
                int index2 = c + c2 + r * (c + c2) + i + 1;
                int index3 = r * (c + c2) + i + c;
                if (index >= vertices.Length || index2 >= vertices.Length || index3 >= vertices.Length) {
                    break;
                }
                triangles[cTri] = index;
                triangles[cTri + 1] = index2;
                triangles[cTri + 2] = index3;
                cTri += 3;
            }
        }

        // Separate surfaces
        Vector3[] oldVertices = vertices;
        Vector2[] oldUvs = uvs;

        vertices = new Vector3[triangles.Length];
        uvs = new Vector2[triangles.Length];
        for (int i = 0; i < triangles.Length; i++) {
            vertices[i] = oldVertices[triangles[i]];
            uvs[i] = oldUvs[triangles[i]];
            triangles[i] = i;
        }
    }
}
