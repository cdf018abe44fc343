using UnityEngine;

public class DeletePlayerPrefs : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Debug.Log ("全てのキーを削除します。");
		// Removes every PlayerPrefs key as soon as this object starts.
		PlayerPrefs.DeleteAll ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
