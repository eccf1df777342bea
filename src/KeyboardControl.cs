/*
 * Holds four directional GameObject references, with no logic; being properties, they are not
 * serialized by Unity and must be set from code.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyboardControl : MonoBehaviour {
    public GameObject up { get; set; }
    public GameObject down { get; set; }
    public GameObject left { get; set; }
    public GameObject right { get; set; }
}
