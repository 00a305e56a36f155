/*
 * Builds the game scene by hand and drives it from standard input. LoadScene wires up the audio,
 * GUI, clouds, ball templates, dead zones and six starting balls. Main turns each input line into
 * touch state, a wait or a button call, steps the engine for the matching number of frames and
 * prints the screen through Show. An object joins the scene only when it is set active, so the
 * ball and explosion templates stay outside it and are only copied.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part for the game scene: loads it, feeds the user's touches and buttons from
/// standard input, runs the frames and prints what the screen shows after each line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Seconds per frame; a "wait 1.5" line becomes 1.5 / 0.02 = 75 frames.
    /// </summary>
    public const float FrameTime = 0.02f;

    /// <summary>
    /// Builds the game scene as Unity would load it: the field is 12 by 8 units around the origin,
    /// with a dead zone beyond each edge.
    /// </summary>
    public static void LoadScene(bool ai, int difficulty)
    {
        // Empties the scene, coroutines, contacts, time and touches, so a second load (as the
        // tests do) starts from nothing.
        Engine.Clear();
        new GameObject("Main Camera").AddComponent<Camera>().gameObject.SetActive(true);

        // Every field is set before SetActive, because activation is what adds the object to the
        // scene and sends OnEnable.
        GameObject sound = new GameObject("AudioManager");
        AudioManager audio = sound.AddComponent<AudioManager>();
        audio.soundSource = sound.AddComponent<AudioSource>();
        audio.musicSource = sound.AddComponent<AudioSource>();
        // A clip's length is how long the AudioSource reports isPlaying after Play, so these two
        // tracks count as playing for 30 and 40 seconds.
        audio.soundClips = new[] { Clip("music-1", 30), Clip("music-2", 40) };
        audio.ballClips = new[] { Clip("crash-1", 0.3f), Clip("crash-2", 0.4f) };
        audio.buttonPress = Clip("button", 0.2f);
        audio.explosion = Clip("explosion", 1);
        sound.SetActive(true);

        GameObject canvas = new GameObject("GUI");
        GUI gui = canvas.AddComponent<GUI>();
        gui.ai = ai;
        gui.difficulty = difficulty;
        gui.turnLeft = new GameObject("Turn Left");
        gui.turnRight = new GameObject("Turn Right");
        gui.ballsLeft = new GameObject("Balls Left").AddComponent<Text>();
        gui.ballsRight = new GameObject("Balls Right").AddComponent<Text>();
        gui.endPanel = new GameObject("End Panel");
        gui.endText = gui.endPanel.AddComponent<Text>();
        canvas.SetActive(true);

        GameObject clouds = new GameObject("Clouds");
        clouds.AddComponent<MeshRenderer>();
        clouds.AddComponent<Clouds>().speed = 0.05f;
        clouds.SetActive(true);

        // Never set active, so this object stays a template outside the scene and is handed to
        // both ball templates.
        GameObject explosion = new GameObject("Explosion");
        explosion.AddComponent<ParticleSystem>();
        explosion.AddComponent<AutoDestory>();
        // Both ball templates also stay inactive; the starting balls below and any spawned ball
        // are active clones of them.
        GameObject ball1 = Ball<Player1>(new Color(1, 0.3f, 0.2f), explosion);
        GameObject ball2 = Ball<Player2>(new Color(0.2f, 0.5f, 1), explosion);

        GameObject manager = new GameObject("BallManager");
        BallManager balls = manager.AddComponent<BallManager>();
        balls.lr = manager.AddComponent<LineRenderer>();
        // Disabled here, so Show prints no aim line until the manager turns it on.
        balls.lr.enabled = false;
        balls.maxVelocity = 0.3f;
        balls.maxDistance = 1;
        balls.forceMultiplier = 2;
        balls.minPower = 1;
        balls.maxPower = 8;
        balls.powerRate = 7;
        demoManager demo = manager.AddComponent<demoManager>();
        // Spawned balls are copies of the right side's template, which is why a spawn raises the
        // right count.
        demo.ballPrefab = ball2;
        demo.bounds = new Vector2(5, 3);

        // Each dead zone is a trigger circle of radius 100; centres 106 units out on x and 104 on
        // y put the inner edges at x = ±6 and y = ±4, the rim of the 12 by 8 field.
        foreach (Vector3 at in new[] { new Vector3(-106, 0), new Vector3(106, 0), new Vector3(0, -104), new Vector3(0, 104) })
        {
            GameObject zone = new GameObject("DeadZone");
            zone.transform.position = at;
            zone.AddComponent<DeadZone>();
            CircleCollider2D edge = zone.AddComponent<CircleCollider2D>();
            edge.isTrigger = true;
            edge.radius = 100;
            zone.SetActive(true);
        }

        // Three balls a side at x = -4 and x = 4, with y = 2.5, 0 and -2.
        foreach (float y in new[] { 2.5f, 0, -2 })
        {
            Object.Instantiate(ball1, new Vector3(-4, y), Quaternion.identity);
            Object.Instantiate(ball2, new Vector3(4, y), Quaternion.identity);
        }
        // Activated only after every ball is in the scene.
        manager.SetActive(true);
    }

    static AudioClip Clip(string name, float length) => new() { name = name, length = length };

    /// <summary>
    /// T is the side's script; the ball gets the Ball component first, then T, a body, a coloured
    /// sprite and a collider of the default radius.
    /// </summary>
    static GameObject Ball<T>(Color color, GameObject explosion) where T : Component, new()
    {
        GameObject ball = new GameObject(typeof(T).Name);
        ball.AddComponent<Ball>().explosion = explosion;
        ball.AddComponent<T>();
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<SpriteRenderer>().color = color;
        ball.AddComponent<CircleCollider2D>();
        return ball;
    }

    /// <summary>
    /// Runs "multi" or "single N", one line of input at a time: touch X Y, release, wait S, mute, spawn.
    /// </summary>
    public static void Main(string[] args)
    {
        // Accepts "single N" with exactly two arguments and any other single word; "single" alone
        // or "multi 2" prints the usage line.
        if (args.Length == 0 || (args[0] == "single") != (args.Length == 2))
        {
            Console.WriteLine("usage: multi | single N (difficulty 1 to 3)");
            return;
        }
        LoadScene(args[0] == "single", args.Length == 2 ? int.Parse(args[1]) : 0);
        // The buttons hold their targets, as in Unity, so they still answer once the game has ended.
        AudioManager audio = Object.FindObjectOfType<AudioManager>();
        demoManager demo = Object.FindObjectOfType<demoManager>();
        // One frame before any input, so every Start has run before the first Show.
        Engine.Step(FrameTime);
        Show();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so extra spaces between words are harmless.
            string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Every command except wait advances exactly one frame.
            int frames = 1;
            try
            {
                // A blank line maps to "" and falls to the default case, so it is reported as
                // unknown.
                switch (word.Length > 0 ? word[0] : "")
                {
                    case "touch":
                        // The touch stays held across later lines until a release; its position is
                        // used as a world point, since ScreenToWorldPoint returns it unchanged.
                        Input.touches = new[] { new Touch { position = new Vector2(Number(word[1]), Number(word[2])) } };
                        break;
                    case "release":
                        Input.touches = new Touch[0];
                        break;
                    case "wait":
                        // Math.Round rounds halves to even, so "wait 0.01" gives 0.5, which rounds
                        // to 0 frames, and only Show runs.
                        frames = (int)Math.Round(Number(word[1]) / FrameTime);
                        break;
                    case "mute":
                        audio.PlayButtonPress();
                        audio.Switch();
                        break;
                    case "spawn":
                        demo.SpawnBall();
                        break;
                    default:
                        throw new FormatException();
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("unknown: " + line);
                continue;
            }
            for (int i = 0; i < frames; i++)
            {
                Engine.Step(FrameTime);
            }
            Show();
        }
    }

    /// <summary>
    /// Invariant culture makes "1.5" parse the same under every system locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Show()
    {
        GUI gui = Object.FindObjectOfType<GUI>();
        // The left marker is checked first, so if both are active, "left" is printed.
        string turn = gui.turnLeft.activeSelf ? "left" : gui.turnRight.activeSelf ? "right" : "none";
        Console.WriteLine("turn: " + turn + "; balls: " + gui.ballsLeft.text + " left, " + gui.ballsRight.text + " right");
        LineRenderer aim = Object.FindObjectOfType<LineRenderer>();
        if (aim != null && aim.enabled)
        {
            Console.WriteLine("aim: " + aim.GetPosition(0) + " to " + aim.GetPosition(1));
        }
        foreach (Player1 ball in Object.FindObjectsOfType<Player1>())
        {
            Console.WriteLine("left ball at " + ball.transform.position);
        }
        foreach (Player2 ball in Object.FindObjectsOfType<Player2>())
        {
            Console.WriteLine("right ball at " + ball.transform.position);
        }
        foreach (ParticleSystem explosion in Object.FindObjectsOfType<ParticleSystem>())
        {
            Console.WriteLine("explosion at " + explosion.transform.position + " in " + explosion.startColor);
        }
        // The clouds own the only MeshRenderer in the scene, so the first one found is theirs.
        Console.WriteLine("clouds offset: " + Object.FindObjectOfType<MeshRenderer>().material.mainTextureOffset);
        // The result text is printed only while the end panel is active.
        if (gui.endPanel.activeSelf)
        {
            Console.WriteLine("end: " + gui.endText.text);
        }
    }
}
