using UnityEngine;

/// <summary>
/// The walls of a tile, indexed 0 up, 1 right, 2 down, 3 left. CCW(n) moves each wall from index d
/// to (d + n) mod 4 and CW(n) from d to (d - n) mod 4, so a wall stays on the side where the
/// tile's turned model draws it.
/// </summary>
public class BlockMeta : MonoBehaviour {
    public bool[] walls = new bool[4];

    public void CW(int n) {
        Turn(-n);
    }

    public void CCW(int n) {
        Turn(n);
    }

    void Turn(int n) {
        bool[] turned = new bool[4];
        for (int d = 0; d < 4; d++) {
            turned[((d + n) % 4 + 4) % 4] = walls[d];
        }
        walls = turned;
    }
}
