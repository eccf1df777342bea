/*
 * Drives a level-complete panel. Each setter writes its value straight into its UI element: alpha
 * goes to the CanvasGroup, Steps and Best go to their count texts, and Title goes to the title
 * text. Setting mainColor recolours the panel, and the two Show methods swap the best-score line
 * for the new-best message.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelCanvasController : MonoBehaviour {

	private Color shadowColor;
	private Color textColor;

	public Text levelComplete, title, steps, stepCount, best, bestCount, newBest;
	public Shadow levelCompleteShadow, titleShadow, stepsShadow, stepCountShadow, bestShadow, bestCountShadow;

	public CanvasGroup cg;

	private float _alpha;
	public float alpha {
		get {
			return _alpha;
		}
		set {
			_alpha = value;
			cg.alpha = value;
		}
	}
	Color black = Color.black;
	private Color _mainColor;
	public Color mainColor {
		get {
			return _mainColor;
		}
		set {
			_mainColor = value;
			textColor = value;
			// Color is a struct, so this scales only the local copy; _mainColor and textColor keep
			// full alpha. For example, alpha 1 gives shadows 0.4.
			value.a *= 0.4f;
			shadowColor = value;
			RecolorCanvas();
		}
	}


	private int _Steps;
	public int Steps {
		get {
			return _Steps;
		}
		set {
			_Steps = value;
			stepCount.text = value.ToString();
		}
	}

	private int _Best;
	public int Best {
		get {
			return _Best;
		}
		set {
			_Best = value;
			bestCount.text = value.ToString();
		}
	}

	public string Title {
		get {
			return title.text;
		}
		set {
			title.text = value;
		}
	}

	/// <summary>
	/// Only the title and the level-complete text take the main colour. The four step and best
	/// labels are always black, while all six shadows share the 40%-alpha colour.
	/// </summary>
	void RecolorCanvas() {
		title.color = textColor;
		levelComplete.color = textColor;
		steps.color = black;
		stepCount.color = black;
		best.color = black;
		bestCount.color = black;
		titleShadow.effectColor = shadowColor;
		levelCompleteShadow.effectColor = shadowColor;
		stepsShadow.effectColor = shadowColor;
		stepCountShadow.effectColor = shadowColor;
		bestShadow.effectColor = shadowColor;
		bestCountShadow.effectColor = shadowColor;
	}

	/// <summary>
	/// Hides the best label and its count, and shows the new-best message in their place. ShowBest
	/// does the reverse.
	/// </summary>
	public void ShowNewBest() {
		best.gameObject.SetActive(false);
		bestCount.gameObject.SetActive(false);
		newBest.gameObject.SetActive(true);
	}

	public void ShowBest() {
		best.gameObject.SetActive(true);
		bestCount.gameObject.SetActive(true);
		newBest.gameObject.SetActive(false);
	}

}
