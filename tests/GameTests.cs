/*
 * Runs xUnit facts against the game through the example's own command interpreter. Every test
 * first calls Program.Start, directly or through Play, to rebuild scene 0 and shut the stub
 * network down. It then feeds command lines to Program.Run and inspects scene objects found by
 * name. Online objects are spawned copies whose names end in "(Clone)", so several share one name,
 * and Get's match index picks the n-th of them in the order they entered the scene.
 */
using System;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

// The engine's state is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Instantiate appends "(Clone)" to a prefab's name, so these are the names of spawned online
    /// objects.
    /// </summary>
    const string OnlineOne = "PlayerOne - Connected(Clone)", OnlineTwo = "PlayerTwo - Connected(Clone)", OnlineBall = "Ball - Connected(Clone)";

    static void Run(params string[] commands) => Array.ForEach(commands, Program.Run);

    static void Play(params string[] commands)
    {
        Program.Start();
        Run(commands);
    }

    static GameObject Named(string name) => Engine.scene.First(o => o.name == name);
    /// <summary>
    /// Engine.scene keeps creation order, so index n is the n-th object with that name; ElementAt
    /// throws if there are fewer.
    /// </summary>
    static T Get<T>(string name, int match = 0) => Engine.scene.Where(o => o.name == name).Select(o => o.GetComponent<T>()).ElementAt(match);
    static Vector2 Velocity(string name, int match = 0) => Get<Rigidbody2D>(name, match).velocity;
    static bool Shown(params string[] names) => names.All(name => Named(name).activeSelf);

    [Fact]
    public void SceneStartShowsOnlyPlayerOne()
    {
        Program.Start();
        // Setting zero before the first frame checks that starting the scene brings the time scale
        // back to 1.
        Time.timeScale = 0;
        Run("frames 1");
        Assert.Same(Get<GameManager>("GameManager"), GameManager.main);
        Assert.Equal(1, Time.timeScale);
        Assert.True(Shown("PlayerOne") && !Shown("PlayerTwo") && !Shown("Ball") && !Shown("Table"));
    }

    [Fact]
    public void StartGameServesTheBallDown()
    {
        Play("frames 1", "click StartGame");
        Assert.True(Shown("PlayerTwo", "Ball", "Table"));
        Assert.Equal(new[] { "Start" }, GameManager.main.UIAnim.triggers);
        Assert.Equal((0f, -2f), (Velocity("Ball").x, Velocity("Ball").y));
        var sound = Get<AudioSource>("Ball");
        Assert.True(sound.isPlaying && sound.clip == Get<BallController>("Ball").handSnd);
    }

    [Fact]
    public void BallSpeedGrowsToTheLimitAndLastPlayerExpires()
    {
        Play("frames 1", "click StartGame", "frames 1");
        // One frame is expected to add 0.1 to the speed, so 2 becomes 2.1. Thirty more frames
        // would reach 5.1, so y ≤ -5 with no change on the next frame shows that the speed stops
        // at a limit.
        Assert.Equal(-2.1f, Velocity("Ball").y, 4);
        Run("frames 30");
        float y = Velocity("Ball").y;
        Run("frames 1");
        Assert.True(y <= -5 && y == Velocity("Ball").y);
        var ball = Get<BallController>("Ball");
        ball.Hand(Vector2.down, Get<PlayerController>("PlayerOne"));
        // The 45-frame and 10-frame runs bound the moment lastPlayer is cleared: after the 45th
        // frame since the hit, but by the 55th.
        Run("frames 45");
        Assert.NotNull(ball.lastPlayer);
        Run("frames 10");
        Assert.Null(ball.lastPlayer);
    }

    [Fact]
    public void HandResetsVelocityAndPushesAlongTheDirection()
    {
        Play("frames 1", "click StartGame", "frames 2");
        var ball = Get<BallController>("Ball");
        // (3, 4) has length 5, so its unit vector (0.6, 0.8) times 2 gives the expected (1.2,
        // 1.6), whatever speed the two earlier frames built.
        ball.Hand(new Vector2(3, 4), Get<PlayerController>("PlayerOne"));
        Assert.Equal(1.2f, Velocity("Ball").x, 4);
        Assert.Equal(1.6f, Velocity("Ball").y, 4);
        Assert.Same(Get<PlayerController>("PlayerOne"), ball.lastPlayer);

        // On a server with no local client, a paddle of another match is ignored as well.
        Play("server", "join", "join", "join", "join");
        // Index 1 picks match 1's paddle; Play restarted everything, so nothing from the offline
        // half remains.
        Get<BallController>(OnlineBall).Hand(new Vector2(0, 1), Get<PlayerController>(OnlineOne, 1));
        Assert.Null(Get<BallController>(OnlineBall).lastPlayer);
    }

    [Fact]
    public void ButtonsDriveTheButtonPaddleOnly()
    {
        Play("frames 1", "click StartGame", "frames 1", "click LeftClick");
        var one = Get<PlayerController>("PlayerOne");
        // The click steers only PlayerOne, and PlayerTwo's move stays 0; after one frame the move
        // is expected at -0.5, and after RightClick plus a frame at 0.5.
        Assert.Equal((-1f, 0f), (one.move, Get<PlayerController>("PlayerTwo").move));
        Run("frames 1");
        Assert.Equal(-0.5f, one.move);
        Assert.True(Velocity("PlayerOne").x < 0 && Velocity("PlayerOne").y < 0 && Velocity("PlayerTwo").y > 0);
        Run("click RightClick", "frames 1");
        Assert.Equal(0.5f, one.move);
    }

    [Fact]
    public void AiChasesARisingBallStepsAsideNearItsHandAndElseWaits()
    {
        Play("frames 1", "click StartGame", "frames 1");
        float Move(float x, float y, float vy)
        {
            Named("Ball").transform.position = new Vector3(x, y, 0);
            Get<Rigidbody2D>("Ball").velocity = new Vector2(0, vy);
            Run("frames 1");
            return Get<PlayerController>("PlayerTwo").move;
        }
        // PlayerTwo is turned 180 degrees, so its right is world -x and a move of -1 sends it
        // toward +x, at a ball at x 3; the velocity check after the second call shows this.
        Assert.Equal(-1, Move(3, 0, 2));
        Assert.Equal(-1, Move(3, 0, 2));
        Assert.True(Velocity("PlayerTwo").x > 0);
        Assert.Equal(-1, Move(0.5f, 3.5f, 2));
        // With the paddle at x 3 and the ball falling, a move of 1 (world -x) heads toward
        // WaitPoint at x 0.
        Named("PlayerTwo").transform.position = new Vector3(3, 4, 0);
        Assert.Equal(1, Move(0, 0, -2));
    }

    [Fact]
    public void ChangePointUpdatesTheChosenScoreAndTheBoards()
    {
        Play("frames 1");
        var game = GameManager.main;
        // A first argument of 3 is expected to leave both scores at 0 while the point sound still
        // plays.
        game.ChangePoint(3, 5);
        Assert.True(game.pointOne + game.pointTwo == 0 && game.GetComponent<AudioSource>().isPlaying);
        // The boards are read after a frame; (1, 2) then (2, 1) are expected to show "2" and "1".
        game.ChangePoint(1, 2);
        game.ChangePoint(2, 1);
        Run("frames 1");
        Assert.Equal(("2", "1"), (game.boardOne.text, game.boardTwo.text));
    }

    [Fact]
    public void EndGameReloadsTheScene()
    {
        Play("frames 1", "click StartGame", "frames 2");
        var before = GameManager.main;
        before.ChangePoint(1, 1);
        Run("click EndGame", "frames 1");
        // EndGame loads scene 0 anew, so GameManager.main is a new object with a zeroed score.
        Assert.NotSame(before, GameManager.main);
        Assert.Equal(("0", 0), (GameManager.main.boardOne.text, GameManager.main.pointOne));
        Assert.True(!Shown("Ball") && !Shown("PlayerTwo"));
    }

    [Fact]
    public void EscapePausesOnceAndResumeGoesOn()
    {
        Play("key Escape", "key Escape");
        var menu = Get<Animator>("PauseMenu");
        var music = Get<AudioSource>("Music");
        // The second Escape lands while paused, and only one "Appear" trigger is expected.
        Assert.Equal(new[] { "Appear" }, menu.triggers);
        Assert.True(Time.timeScale == 0 && !music.isPlaying);
        Run("click Resume");
        Assert.Equal(new[] { "Appear", "Idle" }, menu.triggers);
        Assert.True(Time.timeScale == 1 && music.isPlaying);
        Run("click Connect", "key Escape");
        // After Connect, Escape is expected not to pause.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ConnectWithNoServerSpawnsNothing()
    {
        Play("frames 1", "click Connect", "frames 1");
        Assert.Contains("Connect", GameManager.main.UIAnim.triggers);
        // StartClient marks the manager active, but with no server the stub client never connects,
        // so no clone exists.
        Assert.True(NetworkManagerPonStar.main.isNetworkActive && !NetworkClient.isConnected);
        Assert.DoesNotContain(Engine.scene, o => o.name.EndsWith("(Clone)"));
    }

    [Fact]
    public void FourPlayersFillTwoMatches()
    {
        Play("server", "join", "join", "join", "join");
        var matches = NetworkManagerPonStar.main.matchInfos;
        // Four joins give two matches; every object of match m, its ball included, carries
        // matchInt m, and the second paddle's unit is -1.
        for (int m = 0; m < 2; m++)
        {
            var main = matches[m].MainPlayer.GetComponent<NetworkPlayerPrefabPonStar>();
            var second = matches[m].SecondPlayer.GetComponent<NetworkPlayerPrefabPonStar>();
            Assert.True(main.isMainPlayer && !second.isMainPlayer);
            Assert.True(main.playerTwoIdentity == second.netIdentity && second.playerTwoIdentity == main.netIdentity);
            var one = Get<PlayerController>(OnlineOne, m);
            var two = Get<PlayerController>(OnlineTwo, m);
            var ball = Get<BallController>(OnlineBall, m);
            Assert.Same(main.netIdentity.connectionToClient, one.netIdentity.connectionToClient);
            Assert.Same(second.netIdentity.connectionToClient, two.netIdentity.connectionToClient);
            Assert.Null(ball.netIdentity.connectionToClient);
            Assert.Equal((m, m, m, m, m, -1f), (main.matchInt, second.matchInt, one.matchInt, two.matchInt, ball.matchInt, two.unit));
        }
    }

    [Fact]
    public void SecondPlayerArrivingStartsTheMatch()
    {
        Play("server", "click Connect", "join");
        // Connect with a server running spawns the local player at once; the match start is
        // expected only after the next frame.
        Assert.DoesNotContain("Start", GameManager.main.UIAnim.triggers);
        Run("frames 1");
        Assert.Contains("Start", GameManager.main.UIAnim.triggers);
    }

    [Fact]
    public void ServerServesTheOnlineBallAndOfflineObjectsHide()
    {
        // Starting offline first shows that the online start hides the offline paddles and ball;
        // the online ball gets the same -2.1 after one frame.
        Play("frames 1", "click StartGame", "server", "click Connect", "join", "frames 1");
        var ball = Get<BallController>(OnlineBall);
        Assert.Equal(RigidbodyType2D.Dynamic, ball.GetComponent<Rigidbody2D>().bodyType);
        Assert.Same(Named("FieldTwo").transform, ball.fieldTwo);
        Assert.Equal(-2.1f, Velocity(OnlineBall).y, 4);
        Assert.True(!Shown("PlayerOne") && !Shown("PlayerTwo") && !Shown("Ball"));
    }

    [Fact]
    public void GoalsReachTheLocalScoreOfTheirMatchOnly()
    {
        Play("server", "click Connect", "join", "frames 1", "goal FieldOne 0", "frames 2");
        var game = GameManager.main;
        // A goal in FieldOne raises pointTwo (0:1) and one in FieldTwo then gives 1:1; a goal in
        // match 1 raises only that match's SecondPoint and leaves the local 1:1.
        Assert.Equal((0, 1, "0", "1"), (game.pointOne, game.pointTwo, game.boardOne.text, game.boardTwo.text));
        Run("goal FieldTwo 0", "join", "join", "frames 1", "goal FieldOne 1", "frames 2");
        Assert.Equal((1, 1, "1", "1"), (game.pointOne, game.pointTwo, game.boardOne.text, game.boardTwo.text));
        Assert.Equal(1, NetworkManagerPonStar.main.matchInfos[1].SecondPoint);

        // A hit from a paddle of another match is ignored.
        var ball = Get<BallController>(OnlineBall);
        // A hit from match 1's paddle is expected to leave lastPlayer null and the ball falling;
        // the same hit from match 0's paddle turns it upward.
        ball.Hand(new Vector2(0, 1), Get<PlayerController>(OnlineOne, 1));
        Assert.True(ball.lastPlayer == null && Velocity(OnlineBall).y < 0);
        ball.Hand(new Vector2(0, 1), Get<PlayerController>(OnlineOne));
        Assert.True(ball.lastPlayer != null && Velocity(OnlineBall).y > 0);
    }

    [Fact]
    public void SecondPlayerSeesTheFieldTurned()
    {
        // The remote player joins first and takes the main slot, so the local client is the second
        // player and its camera is expected at 180.
        Play("server", "join", "click Connect", "frames 1");
        Assert.Equal(180, Camera.main.transform.eulerAngles.z);
    }

    [Fact]
    public void OnlineButtonsSteerOnlyTheOwnedPaddle()
    {
        // Here the local client arrives first and owns OnlineOne, so LeftClick moves only that
        // paddle; its body turns dynamic while the other stays kinematic.
        Play("server", "click Connect", "join", "frames 1", "click LeftClick");
        Assert.Equal((-1f, 0f), (Get<PlayerController>(OnlineOne).move, Get<PlayerController>(OnlineTwo).move));
        Assert.Equal(RigidbodyType2D.Dynamic, Get<Rigidbody2D>(OnlineOne).bodyType);
        Assert.Equal(RigidbodyType2D.Kinematic, Get<Rigidbody2D>(OnlineTwo).bodyType);
    }
}
