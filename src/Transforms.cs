using UnityEngine;

/// <summary>
/// The local position and rotation of a transform at the time it is made, kept while the
/// transform itself moves.
/// </summary>
public class Transforms {
    public Vector3 localPosition;
    public Quaternion localRotation;

    public Transforms(Transform t) {
        localPosition = t.localPosition;
        localRotation = t.localRotation;
    }
}
