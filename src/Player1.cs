using UnityEngine;

/// <summary>
/// A marker that BallManager uses to find and count the left player's balls.
/// </summary>
public class Player1 : MonoBehaviour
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
