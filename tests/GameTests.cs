/*
 * Plays the example's scene inside xUnit. Each test reloads the scene through Program.LoadScene,
 * writes touches straight into Input and steps the engine in FrameTime frames, then checks the
 * GUI, the bodies and the captured console output. The engine keeps its scene and time in static
 * fields, which is why parallel runs are disabled.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the example's scene and plays it frame by frame with touches and buttons, as the example does.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Captures everything written to standard output, including sound, ad and analytics lines, so
    /// the tests can search it.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    static GUI Gui => Object.FindObjectOfType<GUI>();

    /// <summary>
    /// Deleting the prefs file keeps a saved mute from one test out of the next; the single frame
    /// after loading runs every Start.
    /// </summary>
    BallManager Load(bool ai, int difficulty = 2)
    {
        File.Delete("PlayerPrefs.txt");
        Console.SetOut(output);
        Program.LoadScene(ai, difficulty);
        Frames(Program.FrameTime);
        return Object.FindObjectOfType<BallManager>();
    }

    static void Frames(float seconds)
    {
        // Rounds to whole frames: 0.9 seconds is 45 frames and 0.6 seconds is 30.
        for (int i = 0; i < Math.Round(seconds / Program.FrameTime); i++)
        {
            Engine.Step(Program.FrameTime);
        }
    }

    /// <summary>
    /// With no arguments, the touch is released; either way, one frame runs.
    /// </summary>
    static void Touch(params float[] at)
    {
        Input.touches = at.Length == 0 ? new Touch[0] : new[] { new Touch { position = new Vector2(at[0], at[1]) } };
        Frames(Program.FrameTime);
    }

    /// <summary>
    /// Single throws unless exactly one body lies within 0.01 of the point, so the lookup also
    /// asserts where the balls are.
    /// </summary>
    static Rigidbody2D BallAt(float x, float y) =>
        Object.FindObjectsOfType<Rigidbody2D>().Single(b => Vector2.Distance(b.transform.position, new Vector2(x, y)) < 0.01f);

    [Fact]
    public void TwoPlayersShootAwayFromTheFingerAndPassTheTurnOnceTheBallsSettle()
    {
        BallManager balls = Load(false);
        // Touching a right ball on the left side's turn must not show an aim line.
        Touch(4, 0);
        Assert.False(balls.lr.enabled);

        Rigidbody2D shot = BallAt(-4, 0);
        // Pressing the left ball at (-4, 0), dragging the finger to (-5, 0) and releasing should
        // fire the ball to the right, straight along x.
        Touch(-4, 0);
        Touch(-5, 0);
        Assert.True(balls.lr.enabled);
        Touch();
        Assert.True(shot.velocity.x > 0 && Math.Abs(shot.velocity.y) < 0.001f);

        // Each frame, the turn passes exactly when no body was faster than maxVelocity at the
        // frame's start; the loop gives up after 1000 frames.
        for (int i = 0; i < 1000 && !Gui.turnRight.activeSelf; i++)
        {
            bool moving = Object.FindObjectsOfType<Rigidbody2D>().Any(b => b.velocity.magnitude > balls.maxVelocity);
            Frames(Program.FrameTime);
            Assert.Equal(!moving, Gui.turnRight.activeSelf);
        }
        Assert.True(Gui.turnRight.activeSelf && !Gui.turnLeft.activeSelf);
    }

    [Fact]
    public void TheComputerSetsItsAimByDifficultyAndShootsAtTheBallNearestADeadZone()
    {
        // Difficulty 1 to 3 maps to inaccuracy 0.5, 0.2, 0.1 and distance scale 0.7, 0.8, 0.9.
        foreach (var (difficulty, inaccuracy, scale) in new[] { (1, 0.5f, 0.7f), (2, 0.2f, 0.8f), (3, 0.1f, 0.9f) })
        {
            BallManager manager = Load(true, difficulty);
            Assert.Equal((inaccuracy, scale), (manager.aiInaccuracy, manager.distanceTemp));
        }
        // The manager of the last load, at difficulty 3.
        BallManager balls = Object.FindObjectOfType<BallManager>();
        Touch(-4, 0);
        Touch();

        Rigidbody2D[] computer = Object.FindObjectsOfType<Player2>().Select(b => b.GetComponent<Rigidbody2D>()).ToArray();
        Vector3[] starts = computer.Select(b => b.transform.position).ToArray();
        float waited = 0;
        // Touches on the right side during the computer's turn must never raise the aim line; the
        // loop stops once a computer ball moves, or after 5 seconds.
        while (waited < 5 && computer.All(b => b.velocity.magnitude == 0))
        {
            Touch(4, 0);
            Assert.False(balls.lr.enabled);
            waited += Program.FrameTime;
        }
        // The computer fires between 1 and 4.05 seconds after its turn begins.
        Assert.InRange(waited, 1, 4.05f);

        Rigidbody2D mover = computer.Single(b => b.velocity.magnitude > 0);
        // After the left ball at (-4, 0) is shot, the left ball at (-4, 2.5) is 1.5 from the top
        // edge at y = 4, closer to a dead zone than any other.
        Vector2 toTarget = new Vector3(-4, 2.5f) - starts[Array.IndexOf(computer, mover)];
        Vector2 velocity = mover.velocity;
        // The cosine between the shot and the line to the target must exceed 0.99.
        Assert.True((velocity.x * toTarget.x + velocity.y * toTarget.y) / (velocity.magnitude * toTarget.magnitude) > 0.99f);
        // Expected speed is (distance + 1) × 0.9 (the difficulty 3 scale) × forceMultiplier 2,
        // less one frame of drag: 1 - 1 × 0.02.
        float speed = (toTarget.magnitude + 1) * 0.9f * balls.forceMultiplier * (1 - Program.FrameTime);
        Assert.InRange(velocity.magnitude, speed * 0.98f, speed * 1.02f);
    }

    [Fact]
    public void ABallInADeadZoneExplodesInItsColourAndTheExplosionEnds()
    {
        Load(false);
        Rigidbody2D ball = BallAt(4, 0);
        Color colour = ball.GetComponent<SpriteRenderer>().color;
        // At x = 5.8 the ball's radius 0.5 reaches past the dead zone edge at x = 6: the centres
        // are 100.2 apart, under the reach of 100.5.
        ball.transform.position = new Vector3(5.8f, 0);
        Frames(2 * Program.FrameTime);

        ParticleSystem explosion = Object.FindObjectsOfType<ParticleSystem>().Single();
        Assert.Equal(new Vector3(5.8f, 0), explosion.transform.position);
        Assert.Equal(colour, explosion.startColor);
        Assert.Contains("sound: explosion", output.ToString());
        Assert.False(ball.gameObject.activeSelf);
        // After the explosion, the left side still has 3 balls and the right side has 2.
        Assert.Equal(("3", "2"), (Gui.ballsLeft.text, Gui.ballsRight.text));

        // The explosion is still present after 0.9 seconds and gone 0.6 seconds later.
        Frames(0.9f);
        Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
        Frames(0.6f);
        Assert.Empty(Object.FindObjectsOfType<ParticleSystem>());
    }

    [Fact]
    public void TheSideWithNoBallsLeftLosesAndTheGameEnds()
    {
        // Each case is (ai, whether the left side loses, expected end text); the score of 6 is
        // asserted as it stands.
        foreach (var (ai, leftLoses, text) in new[] { (true, false, "You win! Score: 6"), (true, true, "You lose!"),
            (false, false, "Player 1 wins!"), (false, true, "Player 2 wins!") })
        {
            BallManager balls = Load(ai);
            Touch(-4, 0);
            Component[] losers = leftLoses ? Object.FindObjectsOfType<Player1>() : Object.FindObjectsOfType<Player2>();
            foreach (Component ball in losers)
            {
                // Beyond the edge of the field, in the dead zone.
                ball.transform.position = new Vector3(ball.transform.position.x * 1.45f, ball.transform.position.y);
            }
            Touch();
            // Three frames are enough for the dead zones to remove the losers and for the game to
            // end.
            Frames(3 * Program.FrameTime);
            Assert.Equal(text, Gui.endText.text);
            Assert.True(Gui.endPanel.activeSelf);
            Assert.False(balls.gameObject.activeSelf);
            Assert.Contains("ad: interstitial shown", output.ToString());
        }
    }

    [Fact]
    public void PowerSwingsBetweenItsLimitsWhileHeldAndRestartsAfterAShot()
    {
        BallManager balls = Load(false);
        // Power changes by 7 × 0.02 = 0.14 a frame, so after a reversal it may overshoot either
        // limit by at most one step.
        float step = balls.powerRate * Program.FrameTime;
        Touch(-4, 0);
        Touch(-5, 0);
        float[] lengths = Enumerable.Range(0, 150).Select(i =>
        {
            Touch(-5, 0);
            return Vector3.Distance(balls.lr.GetPosition(0), balls.lr.GetPosition(1));
        }).ToArray();
        Assert.InRange(lengths.Max(), balls.maxPower, balls.maxPower + step);
        Assert.InRange(lengths.Min(), balls.minPower - step, balls.minPower);

        // After the shot and 6 seconds, the right side aims, and its first length must equal the
        // left side's first length to 3 decimals.
        Touch();
        Frames(6);
        Touch(4, -2);
        Touch(5, -2);
        Touch(5, -2);
        Assert.Equal(lengths[0], Vector3.Distance(balls.lr.GetPosition(0), balls.lr.GetPosition(1)), 3);
    }

    [Fact]
    public void MusicChangesTracksCrashesWaitAndMuteIsSavedForTheNextLoad()
    {
        Load(false);
        AudioManager audio = Object.FindObjectOfType<AudioManager>();
        // Over 41 seconds, two music tracks start, with lengths of 30 and 40 seconds.
        Frames(41);
        Assert.Equal(2, output.ToString().Split("sound: music").Length - 1);

        // A crash right after the explosion prints nothing; after 1.1 seconds it plays.
        audio.PlayExplosion();
        audio.PlayCrash();
        Assert.DoesNotContain("sound: crash", output.ToString());
        Frames(1.1f);
        audio.PlayCrash();
        Assert.Contains("sound: crash", output.ToString());

        // Muting stops the music and saves Muted = 1 to the prefs file, which the next load reads.
        audio.Switch();
        Assert.False(audio.musicSource.isPlaying);
        Assert.Equal(1, PlayerPrefs.GetInt("Muted"));

        Program.LoadScene(false, 2);
        Frames(Program.FrameTime);
        audio = Object.FindObjectOfType<AudioManager>();
        Assert.False(audio.musicSource.isPlaying);
        audio.Switch();
        Frames(Program.FrameTime);
        Assert.True(audio.musicSource.isPlaying);
    }

    [Fact]
    public void TheCloudsScrollBySpeedTimesTime()
    {
        Load(false);
        Frames(2);
        Clouds clouds = Object.FindObjectOfType<Clouds>();
        // The offset is -speed × time, compared to 4 decimals.
        Assert.Equal(-clouds.speed * Time.time, clouds.GetComponent<MeshRenderer>().material.mainTextureOffset.x, 4);
    }

    [Fact]
    public void SpawnAddsABallInsideTheBoundsAndCountsItAtOnce()
    {
        Load(false);
        demoManager demo = Object.FindObjectOfType<demoManager>();
        demo.SpawnBall();
        // The three starting right balls plus the spawned one give "4" without a frame being run.
        Assert.Equal("4", Gui.ballsRight.text);
        Vector3 at = Object.FindObjectsOfType<Player2>().Last().transform.position;
        Assert.True(Math.Abs(at.x) <= demo.bounds.x && Math.Abs(at.y) <= demo.bounds.y);
    }

    [Fact]
    public void TheStartReportsTheLevelTypeAndRequestsTheInterstitial()
    {
        Load(true, 3);
        Load(false);
        // Only lines starting with "a" (ad and analytics) are kept; each load writes its own lines
        // in this order, and difficulty is reported only for the single-player load.
        Assert.Equal(new[] { "ad: interstitial loaded", "analytics: LevelType type=Single", "analytics: Difficulty type=3",
            "ad: interstitial loaded", "analytics: LevelType type=Multi" },
            output.ToString().Split('\n').Where(l => l.StartsWith("a")).Select(l => l.Trim()));
    }
}
