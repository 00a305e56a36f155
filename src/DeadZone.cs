using UnityEngine;

/// <summary>
/// A marker: Ball detects a dead zone by finding this component on a trigger collider.
/// </summary>
public class DeadZone : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
