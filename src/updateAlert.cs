/*
 * Shows msg on each enable, then deactivates its object three seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

public class updateAlert : MonoBehaviour {
	public string msg;
	public Text MSG;


	void OnEnable(){
		// Later changes to msg appear only after the next enable.
		MSG.text = msg;
		Invoke ("hide", 3f);
	}

	void hide(){
		gameObject.SetActive (false);
	}
}
