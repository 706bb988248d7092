/*
 * Moves the pong ball: Hand launches it, Update speeds up its vertical motion, and on the server
 * entering either field trigger adds a point to the ball's match entry. Offline it launches itself
 * in Awake; online only the server simulates it, and clients of another match deactivate it.
 */
using UnityEngine;
using Mirror;

public class BallController : NetworkBehaviour
{
    public float speed = 100;
    public float speedLimit = 5;
    public float speedMulti = 1.05f;
    public AudioClip handSnd;
    public float timer = 1;
    public PlayerController lastPlayer;
    public Transform fieldOne;
    public Transform fieldTwo;
    public Vector3 aimPos;

    [Header("Network")]
    public bool hiddenOnline;
    /// <summary>
    /// Index into NetworkManagerPonStar.main.matchInfos, set by the server after spawning; it picks
    /// the match that is scored into and which clients keep the ball.
    /// </summary>
    [SyncVar(hook = nameof(MatchIntChanged))] public int matchInt;

    private float r_timer;
    private Rigidbody2D rigid;
    private AudioSource audioSource;
    
    void Awake()
    {
        rigid = GetComponent<Rigidbody2D>();
        audioSource = GetComponent<AudioSource>();

        if (!NetworkClient.isConnected)
        {
            Hand(Vector2.down, null);
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        rigid.bodyType = RigidbodyType2D.Dynamic;

        fieldOne = GameObject.Find("FieldOne").transform;
        fieldTwo = GameObject.Find("FieldTwo").transform;

        Hand(Vector2.down, null);
    }

    void Update()
    {
        // The match filter also runs every frame, since the hook only fires when the value
        // changes.
        MatchIntChanged(matchInt, matchInt);

        if(NetworkClient.isConnected)
        {
           if (hiddenOnline)
            {
                gameObject.SetActive(false);
            }

            if (!isServer)
            {
                return;
            }
        }

        // Example with the defaults: a vertical speed of 4 becomes 4.2, then 4.41, each frame
        // until it reaches 5; a vertical speed of 0 stays 0.
        if (Mathf.Abs(rigid.velocity.y) < speedLimit)
        {
            rigid.velocity = new Vector2(rigid.velocity.x, rigid.velocity.y * speedMulti);
        }
        
        if (r_timer <= 0)
        {
            lastPlayer = null;
            return;
        }

        r_timer -= Time.deltaTime;
    }

    void OnTriggerEnter2D(Collider2D c)
    {
        if (isServer)
        {
            if (c.transform == fieldOne)
            {
                NetworkManagerPonStar.main.matchInfos[matchInt].SecondPoint++;
            }
            if (c.transform == fieldTwo)
            {
                NetworkManagerPonStar.main.matchInfos[matchInt].MainPoint++;
            }
        }
    }

    public void Hand(Vector2 direction, PlayerController player = null)
    {
        // The server ignores hits from another match's player; a null player, as at launch, is
        // always accepted.
        if (isServer && player != null && player.matchInt != matchInt)
        {
            return;
        }

        lastPlayer = player;
        direction.Normalize();

        // Velocity is zeroed first so the new direction replaces the old motion instead of adding
        // to it.
        rigid.velocity = Vector2.zero;
        rigid.AddForce(direction * speed);
        r_timer = timer;

        audioSource.clip = handSnd;
        audioSource.Play();
    }

    private void MatchIntChanged(int oldMatchInt, int newMatchInt)
    {
        if(NetworkClient.isConnected && isClient && !isServer && newMatchInt != NetworkPlayerPrefabPonStar.main.matchInt)
        {
            gameObject.SetActive(false);
        }
    }
}
