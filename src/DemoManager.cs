/*
 * Spawns a ball prefab at a random point within ±bounds at z 0, then has the BallManager on this
 * same GameObject count the balls again.
 */
using UnityEngine;

public class demoManager : MonoBehaviour {

    public GameObject ballPrefab;
    public Vector2 bounds;
    BallManager bm;

    public void SpawnBall()
    {
        Vector3 pos = new Vector3(Random.Range(-bounds.x, bounds.x), Random.Range(-bounds.y, bounds.y));
        Instantiate(ballPrefab, pos, Quaternion.identity);
        bm.GetBalls();
    }

	// Use this for initialization
	void Start () {
        bm = GetComponent<BallManager>();
	}
}
