/*
 * Plays a logo intro in which letter pieces appear one at a time beside a cube, then starts the
 * game. Start snapshots each letter's rest transform and the root's rotation, then calls Animate.
 * Animate hides every piece and restarts LogoCoroutine; pressing Space also calls Animate. The
 * coroutine runs a chain of timed phases: each new letter swings in at the local origin while
 * earlier letters slide so their spacing from it matches the snapshots, and the cube turns and
 * snaps back. The text pieces then fade in as the whole logo tilts, after which
 * GameManager.instance.GameStart is called.
 */
using UnityEngine;

public class LogoAnimation : MonoBehaviour {
    /// <summary>
    /// Pieces moved by the coroutine: the cube that turns each phase, two text holders whose first
    /// child carries a TextMesh, and the six letters.
    /// </summary>
    public Transform cube,
        _escape, _inter, 
        _l, 
        _i, 
        _n, 
        _k, 
        _3, 
        _d;

    /// <summary>
    /// Rest transforms captured in Start before any piece is moved. The coroutine reads their
    /// localPosition and localRotation as layout targets, so they must be taken before the first
    /// Animate call, as Start does.
    /// </summary>
    private Transforms _l0, _i0, _n0, _k0, _30, _d0, _t0;

    /// <summary>
    /// Seconds per letter phase, since each loop adds Time.deltaTime / action_time to its ratio.
    /// With 0.25 at 60 fps a phase spans about 15 frames, and the closing fade lasts four times as
    /// long, 1 second.
    /// </summary>
    public float action_time = 0.25f;

    private void Start() {
        // Registers this instance as the game manager's Logo.
        GameManager.instance.Logo = this;

        _l0 = new Transforms(_l);
        _i0 = new Transforms(_i);
        _n0 = new Transforms(_n);
        _k0 = new Transforms(_k);
        _30 = new Transforms(_3);
        _d0 = new Transforms(_d);
        // The root's rotation is stored so each replay can undo the tilt applied by the closing
        // fade.
        _t0 = new Transforms(transform);

        Animate();
    }

    Coroutine animCoroutine;
    public void Animate() {
        // Stopping the running sequence first keeps two coroutines from writing the same
        // transforms when Space is pressed mid-animation.
        if (animCoroutine != null) {
            StopCoroutine(animCoroutine);
        }

        // Every piece is hidden here, and the coroutine reactivates each one at the start of its
        // own phase.
        _escape.gameObject.SetActive(false);
        _inter.gameObject.SetActive(false);
        _l.gameObject.SetActive(false);
        _i.gameObject.SetActive(false);
        _n.gameObject.SetActive(false);
        _k.gameObject.SetActive(false);
        _3.gameObject.SetActive(false);
        _d.gameObject.SetActive(false);

        animCoroutine = StartCoroutine(LogoCoroutine());
    }
    private void Update() {
        // Space replays the intro at any time, including after GameStart has been called.
        if (Input.GetKeyDown(KeyCode.Space)) {
            Animate();
            return;
        }
    }

    /// <summary>
    /// All letter phases use this easing, while the closing fade uses CharController.easeInOutCubic
    /// instead. The results are fed to LerpUnclamped, so eased values outside 0..1 are not clipped.
    /// </summary>
    float Ease(float t) {
        return CharController.EaseOutBack(t);
    }

    System.Collections.IEnumerator LogoCoroutine() {
        // rot_y and rot_z are the cube's quarter turns. rot_from_left is the orientation a new
        // letter starts from before turning to identity.
        Quaternion rot_y = Quaternion.Euler(0, -90, 0), rot_z = Quaternion.Euler(0, 0, -90), rot_from_left = Quaternion.Euler(0, 90, 0);
        // Resets the pieces this sequence moves, so a replay starts from the same state whatever
        // frame the previous run was stopped on.
        _d.localPosition = Vector3.zero;
        _d.localScale = Vector3.zero;
        cube.localScale = Vector3.zero;
        _d.gameObject.SetActive(true);
        cube.localRotation = Quaternion.identity;
        transform.localRotation = _t0.localRotation;
        // start animation of logo 
        float ratio = 0;
        float m, t;
        // Phase 1: the d and the cube grow from nothing to full size.
        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            _d.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
            cube.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
            yield return null;
        }

        // ratio ends slightly above 1 (for example 1.05), so values are snapped to their exact end
        // states after each loop.
        _d.localScale = Vector3.one;
        cube.localScale = Vector3.one;
        // Layout rule used by every slide: a placed letter's target is its rest position minus the
        // newest letter's rest position plus offset. This keeps the newest letter at the origin
        // while the others keep their snapshot spacing. For example, with _d0 at x 2 and _30 at x
        // 1.5, ep_d.x is 2 - 1.5 + 0.25 = 0.75.
        Vector3 offset = new Vector3(0.25f, 0, 0);
        Vector3 sp_d = _d.localPosition;
        Vector3 ep_d = _d0.localPosition - _30.localPosition + offset;

        _3.localPosition = Vector3.zero;
        _3.localRotation = rot_from_left;
        _3.gameObject.SetActive(true);
        ratio = 0;

        // Phase 2: the 3 turns in from the left while the d slides aside and the cube makes a
        // quarter turn about y.
        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_y, t);
            _d.localPosition = Vector3.LerpUnclamped(sp_d, ep_d, t);
            _3.localRotation = Quaternion.LerpUnclamped(rot_from_left, Quaternion.identity, t);
            yield return null;
        }

        // The cube is put back to identity rather than left at rot_y, so each phase turns it from
        // the same start.
        cube.localRotation = Quaternion.identity;
        _d.localPosition = ep_d;
        _3.localRotation = Quaternion.identity;

        sp_d = _d.localPosition;
        ep_d = _d0.localPosition - _k0.localPosition + offset;

        Vector3 sp_3 = _3.localPosition;
        Vector3 ep_3 = _30.localPosition - _k0.localPosition + offset;

        _k.localPosition = Vector3.zero;
        // The k starts with an extra 90 degree turn about z and reaches identity in two phases. It
        // first goes to Euler(0,0,90) while the others slide, then to identity while the cube
        // turns about z.
        _k.localRotation = rot_from_left * Quaternion.Euler(0, 0, 90);
        _k.gameObject.SetActive(true);

        Quaternion rs_k = _k.localRotation;
        Quaternion re_k = Quaternion.Euler(0, 0, 90f);
        ratio = 0;

        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_y, t);
            _d.localPosition = Vector3.LerpUnclamped(sp_d, ep_d, t);
            _3.localPosition = Vector3.LerpUnclamped(sp_3, ep_3, t);
            _k.localRotation = Quaternion.LerpUnclamped(rs_k, re_k, t);
            yield return null;
        }

        cube.localRotation = Quaternion.identity;
        _d.localPosition = ep_d;
        _3.localPosition = ep_3;
        _k.localRotation = re_k;

        rs_k = _k.localRotation;
        re_k = Quaternion.identity;
        ratio = 0;

        // Only the k and the cube move in this phase; the other letters hold their positions.
        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_z, t);
            _k.localRotation = Quaternion.LerpUnclamped(rs_k, re_k, t);
            yield return null;
        }
        cube.localRotation = Quaternion.identity;
        _k.localRotation = re_k;

        sp_d = _d.localPosition;
        ep_d = _d0.localPosition - _n0.localPosition + offset;

        sp_3 = _3.localPosition;
        ep_3 = _30.localPosition - _n0.localPosition + offset;

        Vector3 sp_k = _k.localPosition;
        Vector3 ep_k = _k0.localPosition - _n0.localPosition + offset;

        _n.localPosition = Vector3.zero;
        _n.localRotation = rot_from_left;
        _n.gameObject.SetActive(true);
        ratio = 0;

        // The n turns in at the origin while the d, 3 and k slide to their places relative to it.
        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_y, t);
            _d.localPosition = Vector3.LerpUnclamped(sp_d, ep_d, t);
            _3.localPosition = Vector3.LerpUnclamped(sp_3, ep_3, t);
            _k.localPosition = Vector3.LerpUnclamped(sp_k, ep_k, t);
            _n.localRotation = Quaternion.LerpUnclamped(rot_from_left, Quaternion.identity, t);
            yield return null;
        }

        cube.localRotation = Quaternion.identity;
        _d.localPosition = ep_d;
        _3.localPosition = ep_3;
        _k.localPosition = ep_k;
        _n.localRotation = Quaternion.identity;

        sp_d = _d.localPosition;
        ep_d = _d0.localPosition - _i0.localPosition + offset;

        sp_3 = _3.localPosition;
        ep_3 = _30.localPosition - _i0.localPosition + offset;

        sp_k = _k.localPosition;
        ep_k = _k0.localPosition - _i0.localPosition + offset;

        Vector3 sp_n = _n.localPosition;
        Vector3 ep_n = _n0.localPosition - _i0.localPosition + offset;

        _i.localPosition = Vector3.zero;
        _i.localRotation = rot_from_left;
        _i.gameObject.SetActive(true);
        ratio = 0;

        // Same pattern with the i as the newest letter, so four letters slide.
        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_y, t);
            _d.localPosition = Vector3.LerpUnclamped(sp_d, ep_d, t);
            _3.localPosition = Vector3.LerpUnclamped(sp_3, ep_3, t);
            _k.localPosition = Vector3.LerpUnclamped(sp_k, ep_k, t);
            _n.localPosition = Vector3.LerpUnclamped(sp_n, ep_n, t);
            _i.localRotation = Quaternion.LerpUnclamped(rot_from_left, Quaternion.identity, t);
            yield return null;
        }

        cube.localRotation = Quaternion.identity;
        _d.localPosition = ep_d;
        _3.localPosition = ep_3;
        _k.localPosition = ep_k;
        _n.localPosition = ep_n;
        _i.localRotation = Quaternion.identity;

        // The last layout uses a smaller x offset, 0.03, so the finished word ends 0.03 rather
        // than 0.25 to the right of its snapshot spacing from the l.
        offset = new Vector3(0.03f, 0.0f, 0);
        sp_d = _d.localPosition;
        ep_d = _d0.localPosition - _l0.localPosition + offset;

        sp_3 = _3.localPosition;
        ep_3 = _30.localPosition - _l0.localPosition + offset;

        sp_k = _k.localPosition;
        ep_k = _k0.localPosition - _l0.localPosition + offset;

        sp_n = _n.localPosition;
        ep_n = _n0.localPosition - _l0.localPosition + offset;

        Vector3 sp_i = _i.localPosition;
        Vector3 ep_i = _i0.localPosition - _l0.localPosition + offset;

        _l.localPosition = Vector3.zero;
        // The l starts turned 180 degrees about z on top of rot_from_left and reaches identity in
        // three phases. It goes to Euler(0,0,180) while the others slide, then to 90, then to
        // identity, and the cube turns about z in the last two.
        _l.localRotation = rot_from_left * Quaternion.Euler(0, 0, 180);
        _l.gameObject.SetActive(true);

        Quaternion rs_l = _l.localRotation;
        Quaternion re_l = Quaternion.Euler(0, 0, 180);
        ratio = 0;

        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_y, t);
            _d.localPosition = Vector3.LerpUnclamped(sp_d, ep_d, t);
            _3.localPosition = Vector3.LerpUnclamped(sp_3, ep_3, t);
            _k.localPosition = Vector3.LerpUnclamped(sp_k, ep_k, t);
            _n.localPosition = Vector3.LerpUnclamped(sp_n, ep_n, t);
            _i.localPosition = Vector3.LerpUnclamped(sp_i, ep_i, t);
            _l.localRotation = Quaternion.LerpUnclamped(rs_l, re_l, t);
            yield return null;
        }

        cube.localRotation = Quaternion.identity;
        _d.localPosition = ep_d;
        _3.localPosition = ep_3;
        _k.localPosition = ep_k;
        _n.localPosition = ep_n;
        _i.localPosition = ep_i;
        _l.localRotation = re_l;

        rs_l = _l.localRotation;
        re_l = Quaternion.Euler(0, 0, 90);
        ratio = 0;

        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_z, t);
            _l.localRotation = Quaternion.LerpUnclamped(rs_l, re_l, t);
            yield return null;
        }

        cube.localRotation = Quaternion.identity;
        _l.localRotation = re_l;

        rs_l = _l.localRotation;
        re_l = Quaternion.identity;
        ratio = 0;

        while (ratio < 1f) {
            m = 1f / action_time;
            ratio += Time.deltaTime * m;
            t = Ease(ratio);
            cube.localRotation = Quaternion.LerpUnclamped(Quaternion.identity, rot_z, t);
            _l.localRotation = Quaternion.LerpUnclamped(rs_l, re_l, t);
            yield return null;
        }
        cube.localRotation = Quaternion.identity;
        _l.localRotation = re_l;

        // animate escape and inter

        TextMesh tm0 = _escape.GetChild(0).GetComponent<TextMesh>();
        // Both text colors come from the inter TextMesh with alpha 0, so escape takes that same
        // color during the fade.
        TextMesh tm = _inter.GetChild(0).GetComponent<TextMesh>();
        Color c = tm.color;
        c.a = 0;
        tm.color = c;
        _escape.gameObject.SetActive(true);
        _inter.gameObject.SetActive(true);
        // The tilt starts from the snapshot rotation, which the coroutine also restored at its
        // start.
        Quaternion rs_t = _t0.localRotation;
        Quaternion re_t = Quaternion.Euler(20, -20, 0);

        ratio = 0;
        // The fade spans four phase lengths; with action_time 0.25, ratio grows by 1 per second.
        float fade_time = action_time * 4.0f;
        while (ratio < 1f) {
            m = 1f / fade_time;
            ratio += Time.deltaTime * m;
            t = CharController.easeInOutCubic(ratio);
            c.a = t;
            tm.color = c;
            tm0.color = c;
            transform.localRotation = Quaternion.LerpUnclamped(rs_t, re_t, t);
            yield return null;
        }
        // Sets exact final values, since ratio passes 1 on the last frame.
        c.a = 1;
        tm.color = c;
        tm0.color = c;
        transform.localRotation = re_t;

        // Each completed run calls GameStart; a run stopped by a replay never reaches this line.
        GameManager.instance.GameStart();

        StopCoroutine(animCoroutine);
        yield break;
    }
}
