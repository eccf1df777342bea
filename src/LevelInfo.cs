/*
 * Shows a level's name, its best score and a lock. The alpha setter keeps tm's colour, applying
 * full alpha to the name and lock and half to the score, as SetTextColor does. A best score of -1
 * shows blank.
 */
using UnityEngine;

public class LevelInfo : MonoBehaviour {

	private float _alpha = 1;
	public TextMesh tm, tm2;
	public SpriteRenderer lockSprite;

	public float alpha {
		get { 
			return _alpha; 
		}
		set {
			Color temp = tm.color;
			temp.a = _alpha = value;
			tm.color = temp;
			lockSprite.color = temp;
			temp.a *= 0.5f;
			tm2.color = temp;
		}
	}

	public void ShowLock(){
		tm.gameObject.SetActive (false);
		tm2.gameObject.SetActive (false);
		lockSprite.gameObject.SetActive (true);
	}

	public void SetTextColor(Color c){
		tm.color = c;
		lockSprite.color = c;
		c.a *= 0.5f;
		tm2.color = c;
	}

	public void SetName(string name){
		tm.text = name;
	}

	public void SetBestScore(int steps){
		tm2.text = steps==-1?string.Empty:steps.ToString();
	}
}
