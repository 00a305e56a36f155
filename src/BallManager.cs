/*
 * Runs a two-side flicking game on touch input. Each frame CanPlay calls GetBalls to re-find every
 * Player1 and Player2 ball, end the game when a side has none and refresh the GUI counts; it then
 * allows a move only while every ball is at or below maxVelocity. The turn flag picks the side: a
 * touch selects that side's nearest ball, holding swings the power shown on the aim line, and
 * release fires. In single-player games a delayed AIShoot plays Player2's turn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class BallManager : MonoBehaviour
{
    Player1[] player1;
    Player2[] player2;

    Touch touch;
    Vector3 touchPosition;
    GameObject activeBall;

    public float maxVelocity;
    public float maxDistance;

    public LineRenderer lr;
    public float forceMultiplier;
    [Range(0, 100)]
    public float minPower;
    [Range(0, 100)]
    public float maxPower;
    public float powerRate;
    float power;
    Color aimColor1;
    Color aimColor2;

    /// <summary>
    /// True on Player1's turn and false on Player2's; only Shoot flips it.
    /// </summary>
    bool turn = true;

    public bool ai;
    public float aiInaccuracy;
    GameObject targetBall;
    DeadZone[] deadZones;

    bool powerGrowing=true;

    public float distanceTemp;

    GUI gui;

    /// <summary>
    /// Set once a side runs out of balls so that WinGame is called only once.
    /// </summary>
    bool end;

    // Use this for initialization
    void Start()
    {

        TappxManagerUnity.instance.loadInterstitial();

        gui = FindObjectOfType<GUI>();

        GetBalls();
        deadZones = FindObjectsOfType<DeadZone>();

        power = minPower;
        powerGrowing = true;

        ai = gui.ai;
        if (ai)
        {

            // Higher difficulty means less random aim scatter and stronger shots; for example,
            // difficulty 2 scatters each axis by up to ±0.2 and scales force by 0.8. Any other
            // value keeps the inspector settings.
            if (gui.difficulty == 1)
            {
                aiInaccuracy = 0.5f;
                distanceTemp = 0.7f;
            }

            if (gui.difficulty == 2)
            {
                aiInaccuracy = 0.2f;
                distanceTemp = 0.8f;
            }

            if (gui.difficulty == 3)
            {
                aiInaccuracy = 0.1f;
                distanceTemp = 0.9f;
            }


            Analytics.CustomEvent("LevelType", new Dictionary<string, object>
            {
                { "type", "Single" }
            });

            Analytics.CustomEvent("Difficulty", new Dictionary<string, object>
            {
                { "type", gui.difficulty }
            });
        }
        else
        {

            Analytics.CustomEvent("LevelType", new Dictionary<string, object>
            {
                { "type", "Multi" }
            });
        }

    }

    public void GetBalls()
    {

        player1 = FindObjectsOfType<Player1>();
        player2 = FindObjectsOfType<Player2>();

        // No Player2 balls are left: the second WinGame argument is true here and false below.
        // With AI, the score is Player1's remaining balls times difficulty, so 3 balls at
        // difficulty 3 give 9.
        if (player2.Length == 0 && !end)
        {
            end = true;

            if (ai)
            {
                gui.WinGame(true, true, player1.Length*gui.difficulty);
                gameObject.SetActive(false);
            }
            else
            {
                gui.WinGame(false, true, 0);
                gameObject.SetActive(false);
            }
        }

        // If both sides are empty in the same call, the end flag lets only the branch above
        // report.
        if (player1.Length == 0 && !end)
        {
            end = true;

            if (ai)
            {
                gui.WinGame(true, false, 0);
                gameObject.SetActive(false);
            }
            else
            {
                gui.WinGame(false, false, 0);
                gameObject.SetActive(false);
            }
        }
        SetBallsGUI();

    }

    bool CanPlay()
    {
        GetBalls();

        for (int i = 0; i < player1.Length; i++)
        {
            // Any ball still moving faster than maxVelocity blocks the move and hides both turn
            // markers.
            if (player1[i].GetComponent<Rigidbody2D>().velocity.magnitude > maxVelocity)
            {
                gui.SetTurnLeft(false);
                gui.SetTurnRight(false);
                return false;
            }
        }
        for (int i = 0; i < player2.Length; i++)
        {
            if (player2[i].GetComponent<Rigidbody2D>().velocity.magnitude > maxVelocity)
            {
                gui.SetTurnLeft(false);
                gui.SetTurnRight(false);
                return false;
            }
        }

        if (turn)
        {
            gui.SetTurnLeft(true);
            gui.SetTurnRight(false);
        }
        else
        {
            gui.SetTurnLeft(false);
            gui.SetTurnRight(true);
        }

        return true;
    }

    void AIShoot()
    {
        // Each axis gets up to ±aiInaccuracy of scatter before normalizing, so the angular error
        // shrinks as the target gets farther away.
        Vector3 rand = new Vector3(
            Random.Range(-aiInaccuracy, aiInaccuracy),
            Random.Range(-aiInaccuracy, aiInaccuracy),
            0);
        Vector3 dir = targetBall.transform.position - activeBall.transform.position +rand;
        dir.z = 0;
        dir.Normalize();
        float dist = Vector3.Distance(targetBall.transform.position, activeBall.transform.position);
        // Force grows with distance: a target 4 units away at difficulty 1 gives (4+1)*0.7 = 3.5
        // before forceMultiplier is applied.
        Shoot(dir * (dist+1) * distanceTemp);
    }

    // Update is called once per frame
    void Update()
    {
        // activeBall is set at once so this branch doesn't queue another AIShoot during the 1–4
        // second wait.
        if (CanPlay() && !turn && ai && activeBall == null)
        {
         
            activeBall = player2[Random.Range(0, player2.Length)].gameObject;
            targetBall = GetClosestBallToDeadZone();
    
            Invoke("AIShoot", Random.Range(1f, 4f));
            
        }

        // On the AI's turn GetClosestBall returns null, so touches select nothing then.
        if (CanPlay() && Input.touches.Length > 0 && activeBall == null)
        {
            touch = Input.GetTouch(0);
            touchPosition = Camera.main.ScreenToWorldPoint(touch.position);
            activeBall = GetClosestBall(touchPosition);
        }

        if (activeBall != null)
        {
            if (turn || !ai)
            {
                Vector3 ballPos = activeBall.transform.position;
                ballPos.z = 0;
                // The shot points from the finger to the ball, so dragging behind a ball launches
                // it the opposite way.
                Vector3 shotDir = ballPos - touchPosition;
                shotDir.z = 0;
                shotDir.Normalize();

                // Lifting the finger fires with the current power and restarts the power cycle for
                // the next shot.
                if (Input.touches.Length <= 0)
                {
                    Shoot(shotDir * power);

                    power = minPower;
                    powerGrowing = true;
                }
                else
                {
                    touchPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                    aimColor1 = aimColor2 = activeBall.GetComponent<SpriteRenderer>().color;
                    // From the ball outward, the line goes from transparent to the ball's full
                    // colour and tapers from the ball's width to zero.
                    aimColor1.a = 0;

                    lr.SetColors(aimColor1, aimColor2);
                    lr.SetWidth(activeBall.transform.localScale.x, 0);

                    lr.enabled = true;

                    lr.SetPosition(0, ballPos - Vector3.forward * 2);

                    GetPower();
                    // The line's length equals the current power, so a power of 6 draws it 6 units
                    // long.
                    Vector3 pos = ballPos + shotDir * power;

                    lr.SetPosition(1, pos - Vector3.forward * 2);
                }
            }
        }
    }

    /// <summary>
    /// Moves power back and forth between minPower and maxPower at powerRate per second,
    /// overshooting a limit by at most one frame's step; with min 2, max 10 and rate 8, a full rise
    /// takes about a second.
    /// </summary>
    void GetPower()
    {
        if (powerGrowing)
        {
            power += powerRate * Time.deltaTime;

            if (power > maxPower)
            {
                powerGrowing = false;
            }
        }
        else
        {
            power -= powerRate * Time.deltaTime;
            if (power < minPower)
            {
                powerGrowing = true;
            }
        }
    }

    /// <summary>
    /// Clears activeBall so a new ball can be chosen, hides the aim line and passes the turn; the
    /// Vector3 arguments convert implicitly and drop z.
    /// </summary>
    void Shoot(Vector2 force)
    {
        activeBall.GetComponent<Rigidbody2D>().AddForce(force * forceMultiplier, ForceMode2D.Impulse);
        activeBall = null;
        lr.enabled = false;
        turn = !turn;
    }

    /// <summary>
    /// Returns the current side's ball nearest the point, or null when that ball is at least
    /// maxDistance away or the side has no balls; on Player2's turn with AI it always returns null.
    /// </summary>
    GameObject GetClosestBall(Vector2 position)
    {
        if (turn)
        {
            if (player1.Length == 0)
            {
                return null;
            }

            GameObject closest = player1[0].gameObject;
            float distance = Vector2.Distance(position, closest.transform.position);

            for (int i = 0; i < player1.Length; i++)
            {
                if (Vector2.Distance(position, player1[i].transform.position) < distance)
                {
                    closest = player1[i].gameObject;
                    distance = Vector2.Distance(position, closest.transform.position);
                }
            }

            if (distance < maxDistance)
            {
                return closest;
            }
            else
            {
                return null;
            }
        }
        else
        {
            if (player2.Length == 0 || ai)
            {
                return null;
            }

            GameObject closest = player2[0].gameObject;
            float distance = Vector2.Distance(position, closest.transform.position);

            for (int i = 0; i < player2.Length; i++)
            {
                if (Vector2.Distance(position, player2[i].transform.position) < distance)
                {
                    closest = player2[i].gameObject;
                    distance = Vector2.Distance(position, closest.transform.position);
                }
            }

            if (distance < maxDistance)
            {
                return closest;
            }
            else
            {
                return null;
            }

        }
    }

    /// <summary>
    /// Picks the Player1 ball whose nearest dead zone is closest; with no dead zones every distance
    /// stays infinite and player1[0] is returned.
    /// </summary>
    GameObject GetClosestBallToDeadZone()
    {
        if (player1.Length == 0)
        {
            return null;
        }

        GameObject closest = player1[0].gameObject;

        float closestDistance = Mathf.Infinity;
        for (int i = 0; i < player1.Length; i++)
        {
            float distance = Mathf.Infinity;
            for (int b = 0; b < deadZones.Length; b++)
            {
                if (Vector2.Distance(deadZones[b].transform.position, player1[i].transform.position) < distance)
                {
                    distance = Vector2.Distance(deadZones[b].transform.position, player1[i].transform.position);
                }
            }
            if (distance < closestDistance)
            {
                closest = player1[i].gameObject;
                closestDistance = distance;
            }
        }
        return closest;

    }

    void SetBallsGUI()
    {
        gui.SetBalls(player1.Length, player2.Length);
    }
}
