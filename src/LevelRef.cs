/*
 * Setting reference also stores this GameObject in the Level's go field.
 */
using UnityEngine;

public class LevelRef : MonoBehaviour {

	private Level _reference;
	public Level reference {
		get {
			return _reference;
		}
		set {
			_reference = value;
			_reference.go = this.gameObject;
		}
	}
}
