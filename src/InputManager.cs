/*
 * Routes the Escape key to whichever back button is active, checking backToLanding first, and
 * exposes methods that set or clear the shared GameManager.blockInput flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputManager : MonoBehaviour {
    public RectTransform backToLanding;
    public RectTransform backToLevels;
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (backToLanding.gameObject.activeSelf) {
                // Invoking onClick calls the button's listeners directly, whether or not the
                // button is interactable.
                backToLanding.GetComponent<Button>().onClick.Invoke();
            } else if (backToLevels.gameObject.activeSelf) {
                backToLevels.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    public void BlockInput() {
        GameManager.blockInput = true;
    }

    public void UnblockInput() {
        GameManager.blockInput = false;
    }
}
