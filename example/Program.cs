// The start: it does the engine's part for the game's scripts. It builds scene 0, then reads commands from
// standard input, one a line, and after each prints the state that the commands change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Names of public parameterless methods that "click" invokes by reflection; a missing or
    /// unlisted name falls through to "unknown command". "Resume" is called on the scene's
    /// PauseMenu, every other name on GameManager.main.
    /// </summary>
    static readonly string[] buttons = { "StartGame", "EndGame", "Connect", "LeftClick", "RightClick", "Resume" };

    public static void Main()
    {
        Start();
        // Each line is echoed with "> ", run, then followed by a full state dump, even an unknown
        // command; input ends at end of stream or at a line that trims to "quit".
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            Console.WriteLine("> " + line);
            Run(line);
            PrintState();
        }
    }

    // A fresh start of the game: nothing is left of an earlier one in this process.
    public static void Start()
    {
        // The invariant culture makes every printed float use a dot, e.g. 0.5 rather than 0,5.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // These statics outlive a scene, and the tests call Start repeatedly in one process, so
        // the previous game's server, client connection and spawned objects must be cleared here.
        NetworkServer.Shutdown();
        NetworkClient.Shutdown();
        NetworkPlayerPrefabPonStar.main = null;
        Time.timeScale = 1;
        // Register must come first: LoadScene looks the build up by index, clears the scene, runs
        // it, then wakes what it left active.
        SceneManager.Register(0, BuildScene);
        SceneManager.LoadScene(0);
    }

    public static void Run(string line)
    {
        // Repeated spaces give no empty words, and an empty line leaves command null, which ends
        // in "unknown command"; so does a non-number after "frames", while a negative count parses
        // and runs no frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.FirstOrDefault(), argument = words.ElementAtOrDefault(1);
        if (command == "frames" && int.TryParse(argument, out int count))
            for (int i = 0; i < count; i++) Engine.Frame();
        else if (command == "click" && buttons.Contains(argument))
        {
            MonoBehaviour target = argument == "Resume" ? Find<PauseMenu>() : GameManager.main;
            target.GetType().GetMethod(argument).Invoke(target, null);
        }
        else if (command == "key" && argument == "Escape")
        {
            // Frame clears the pressed set at its end, so Escape counts as pressed for exactly
            // this one frame.
            Input.pressed.Add(KeyCode.Escape);
            Engine.Frame();
        }
        else if (command == "server")
            NetworkManagerPonStar.main.StartServer();
        else if (command == "join")
        {
            // A remote player: a connection with no client in this process.
            if (NetworkServer.active) NetworkManagerPonStar.main.OnServerAddPlayer(new NetworkConnection());
            else Console.WriteLine("no server is running");
        }
        else if (command == "goal" && (argument == "FieldOne" || argument == "FieldTwo"))
        {
            // The physics reports that the ball, of that match when one is named, entered the field's trigger.
            var field = GameObject.Find(argument).GetComponent<Collider2D>();
            // Only active objects tagged Ball are found, so the offline ball is skipped while
            // hidden; the third word is compared as text, so "01" matches no ball.
            foreach (var ball in GameObject.FindGameObjectsWithTag("Ball"))
            {
                if (words.Length < 3 || ball.GetComponent<BallController>().matchInt.ToString() == words[2])
                    ball.SendMessage("OnTriggerEnter2D", field);
            }
        }
        else
            Console.WriteLine("unknown command: " + line);
    }

    static void PrintState()
    {
        var game = GameManager.main;
        var pause = Find<PauseMenu>();
        Console.WriteLine($"time scale {Time.timeScale}, paused {pause.gameIsPaused}");
        Console.WriteLine($"score {game.pointOne}:{game.pointTwo}, boards {game.boardOne.text}:{game.boardTwo.text}");
        Console.WriteLine($"triggers: UI [{string.Join(", ", game.UIAnim.triggers)}], pause menu [{string.Join(", ", pause.GetComponent<Animator>().triggers)}]");
        foreach (var ball in All<BallController>())
            Console.WriteLine($"ball {Describe(ball, ball.matchInt)}");
        foreach (var paddle in All<PlayerController>())
            Console.WriteLine($"paddle {Describe(paddle, paddle.matchInt)}, move {F(paddle.move)}");
        Console.WriteLine($"camera z {F(Camera.main.transform.eulerAngles.z)}");
        var matches = NetworkManagerPonStar.main.matchInfos;
        for (int i = 0; i < matches.Count; i++)
            Console.WriteLine($"match {i}: main {Owner(matches[i].MainPlayer)}, second {Owner(matches[i].SecondPlayer)}, points {matches[i].MainPoint}:{matches[i].SecondPoint}");
    }

    static T Find<T>() => All<T>().FirstOrDefault();
    /// <summary>
    /// Only Engine.scene is walked, so prefabs never appear, though inactive scene objects do.
    /// </summary>
    static IEnumerable<T> All<T>() => Engine.scene.Select(o => o.GetComponent<T>()).Where(c => c != null);
    /// <summary>
    /// Rounds to 4 decimals, then adds 0 so a negative zero prints as 0: -0.00001 rounds to -0, and
    /// -0 + 0 is +0.
    /// </summary>
    static string F(float value) => (MathF.Round(value, 4) + 0f).ToString();
    /// <summary>
    /// No identity or no connection gives "none" (offline objects, the online ball); the local
    /// client's own connection gives "local"; a connection made by "join" gives "remote".
    /// </summary>
    static string Owner(NetworkIdentity identity) => identity?.connectionToClient == null ? "none" : identity.hasAuthority ? "local" : "remote";

    static string Describe(NetworkBehaviour behaviour, int matchInt)
    {
        var body = behaviour.GetComponent<Rigidbody2D>();
        return $"{behaviour.gameObject.name}: active {behaviour.gameObject.activeSelf}, owner {Owner(behaviour.netIdentity)}, " +
            $"match {matchInt}, {body.bodyType}, velocity ({F(body.velocity.x)}, {F(body.velocity.y)})";
    }

    static GameObject Make(string name, float y = 0, string tag = "Untagged", bool prefab = false)
    {
        // With prefab true the object stays out of Engine.scene, so only Instantiate puts copies
        // of it into play.
        var gameObject = new GameObject(name, prefab) { tag = tag };
        gameObject.transform.position = new Vector3(0, y, 0);
        return gameObject;
    }

    static PlayerController Paddle(GameObject gameObject, bool second)
    {
        gameObject.AddComponent<Rigidbody2D>();
        // At 180 degrees the paddle's up and right point along -y and -x, so it faces the other
        // way.
        if (second) gameObject.transform.eulerAngles = new Vector3(0, 0, 180);
        return gameObject.AddComponent<PlayerController>();
    }

    static BallController Ball(GameObject gameObject, AudioClip handSnd)
    {
        gameObject.AddComponent<Rigidbody2D>();
        gameObject.AddComponent<AudioSource>();
        var ball = gameObject.AddComponent<BallController>();
        ball.handSnd = handSnd;
        return ball;
    }

    // Scene 0; field values are the scripts' defaults unless set here.
    static void BuildScene()
    {
        var game = Make("GameManager").AddComponent<GameManager>();
        game.gameObject.AddComponent<AudioSource>();
        game.pointSnd = new AudioClip { name = "Point" };
        game.UIAnim = Make("UI").AddComponent<Animator>();
        game.boardOne = Make("BoardOne").AddComponent<Text>();
        game.boardTwo = Make("BoardTwo").AddComponent<Text>();
        Make("Main Camera", 0, "MainCamera").AddComponent<Camera>();

        var handSnd = new AudioClip { name = "Hand" };
        var playerOne = Paddle(Make("PlayerOne", -4, "Player"), false);
        playerOne.hiddenOnline = true;
        playerOne.handPoint = Make("HandPointOne", -3.5f).transform;
        var playerTwo = Paddle(Make("PlayerTwo", 4, "Player"), true);
        playerTwo.isBolt = playerTwo.hiddenOnline = true;
        playerTwo.handPoint = Make("HandPointTwo", 3.5f).transform;
        playerTwo.waitPoint = Make("WaitPoint", 4).transform;
        var ball = Ball(Make("Ball", 0, "Ball"), handSnd);
        ball.hiddenOnline = true;
        game.playerOne = playerOne.gameObject;
        game.playerTwo = playerTwo.gameObject;
        game.ball = ball.gameObject;
        game.table = Make("Table");
        // They are deactivated before LoadScene wakes the active objects, so they are not woken
        // until SetActive(true) first shows them.
        foreach (var hidden in new[] { game.playerOne, game.playerTwo, game.ball, game.table }) hidden.SetActive(false);
        Make("FieldOne", -5).AddComponent<Collider2D>();
        Make("FieldTwo", 5).AddComponent<Collider2D>();

        var pauseMenu = Make("PauseMenu");
        pauseMenu.AddComponent<Animator>();
        var music = Make("Music").AddComponent<AudioSource>();
        music.Play();
        pauseMenu.AddComponent<PauseMenu>().mainAudioSource = music;

        var manager = Make("NetworkManager").AddComponent<NetworkManagerPonStar>();
        game.networkManager = manager.gameObject;
        // Each OnServerAddPlayer instantiates this prefab as "Player(Clone)", and the copy's
        // components start with these field values.
        manager.playerPrefab = Make("Player", prefab: true);
        manager.playerPrefab.AddComponent<NetworkIdentity>();
        manager.playerPrefab.AddComponent<NetworkPlayerPrefabPonStar>();
        // The online paddles and ball keep a kinematic body until the code makes them dynamic.
        var prefabs = new NetworkBehaviour[]
        {
            Paddle(Make("PlayerOne - Connected", -4, "Player", true), false),
            Paddle(Make("PlayerTwo - Connected", 4, "Player", true), true),
            Ball(Make("Ball - Connected", 0, "Ball", true), handSnd),
        };
        // Spawn reads the NetworkIdentity from the object, so each online prefab needs one;
        // Instantiate copies fields, so clones start kinematic and share one hand sound.
        foreach (var prefab in prefabs)
        {
            prefab.gameObject.AddComponent<NetworkIdentity>();
            prefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            manager.spawnPrefabs.Add(prefab.gameObject);
        }
    }
}
