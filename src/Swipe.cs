/*
 * Turns a mouse or touch drag into at most one swipe direction per press, exposed for one frame
 * through the static Instance.
 */
using UnityEngine;

public enum SwipeDirection {
    None = 0,
    /// <summary>
    /// Each value is a single bit, so directions can be combined with |.
    /// </summary>
    Left = 1 << 0,
    Right = 1 << 1,
    Up = 1 << 2,
    Down = 1 << 3
}

public class Swipe : MonoBehaviour {
    private static Swipe instance;
    Vector3 touchPosition;
    float swipeResistanceX = 50f;
    float swipeResistanceY = 50f;
    bool touchDown = false;

    public static Swipe Instance {
        get {
            return instance;
        }
    }

    public SwipeDirection Direction { get; set; }

    // Use this for initialization
    void Start() {
        instance = this;
    }

    // Update is called once per frame
    void Update() {
        // Direction is reset each frame, so a detected swipe is visible only in the frame the drag
        // crossed the 50-pixel threshold.
        Direction = SwipeDirection.None;
        if (Input.GetMouseButtonDown(0)) {
            touchPosition = Input.mousePosition;
            touchDown = true;
        }

        if (touchDown && Input.GetMouseButton(0)) {
            // p is start minus current, so a drag 60 pixels to the right gives p.x = -60, which
            // reads as Right. Horizontal is tested first, and clearing touchDown means one press
            // yields at most one swipe.
            var p = touchPosition - Input.mousePosition;
            if (Mathf.Abs(p.x) > swipeResistanceX) {
                Direction |= (p.x < 0) ? SwipeDirection.Right : SwipeDirection.Left;
                touchDown = false;
            } else if (Mathf.Abs(p.y) > swipeResistanceY) {
                Direction |= (p.y < 0) ? SwipeDirection.Up : SwipeDirection.Down;
                touchDown = false;
            }
        }
    }

    public bool IsSwiping(SwipeDirection dir) {
        // Tests for exact equality with Direction, not for a set bit.
        if (dir == Direction)
            return true;
        return false;
    }
}
