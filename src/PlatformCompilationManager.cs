/*
 * Sets the application's target frame rate to 60 when this object wakes.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class PlatformCompilationManager : MonoBehaviour {
    public PostProcessingProfile ppp;
    void Awake() {
        Application.targetFrameRate = 60;
    }
	void Start () {}
	void Update () {}
}
