using UnityEngine;

/// <summary>
/// A component with no behavior; its lifecycle methods do nothing.
/// </summary>
public class LevelLoad : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
