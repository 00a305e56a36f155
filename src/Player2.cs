using UnityEngine;

/// <summary>
/// A marker for the right or computer player's balls, found by BallManager.
/// </summary>
public class Player2 : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
