/*
 * Moves a paddle with forces: each frame it adds its own gravity along its down axis and a
 * sideways push from move, which clicks set to -1 or 1. With isBolt it steers itself toward where
 * a rising ball will meet the ground mask and steps aside when the ball nears its hand. Online
 * only the owning client runs this, and other matches' paddles are hidden.
 */
using Mirror;
using UnityEngine;

public class PlayerController : NetworkBehaviour
{
    public Transform handPoint;
    public Transform footPoint;
    public float gravity = 1;
    public float move;
    public LayerMask groundMask;
    public LayerMask ballMask;
    public float error = 1;
    public float radius = 2;
    public float unit = 1;
    public Vector3 aimPos;

    [Header("Bolt")]
    public bool isBolt;
    public Transform waitPoint;

    [Header("Network")]
    public bool hiddenOnline;
    [SyncVar(hook = nameof(MatchIntChanged))] public int matchInt;

    private Rigidbody2D rigid;

    void Start()
    {
        rigid = GetComponent<Rigidbody2D>();
    }

    public void LeftClick()
    {
        if (NetworkClient.isConnected && !hasAuthority)
        {
            return;
        }

        if (!isBolt)
        {
            move = -1;
        }
    }

    public void RightClick()
    {
        if (NetworkClient.isConnected && !hasAuthority)
        {
            return;
        }
        if (!isBolt)
        {
            move = 1;
        }
    }

    void Update()
    {
        MatchIntChanged(matchInt, matchInt);

        if (NetworkClient.isConnected)
        {
            if (hiddenOnline)
            {
                gameObject.SetActive(false);
            }

            if (!hasAuthority)
            {
                return;
            }

            // The body is switched to Dynamic only on the owning client, so forces act there.
            rigid.bodyType = RigidbodyType2D.Dynamic;
        }

        // 중력
        rigid.AddForce(-transform.up * gravity * Time.deltaTime);

        //이동
        move = Mathf.Lerp(move, 0, 0.5f);
        // move is halved before the push, so a click gives -0.5 on the next frame, then -0.25, and
        // so on.
        rigid.AddForce(transform.right * move);

        if (isBolt)
        {
            // move restarts at 0, so inside the error band there is no push; waitPoint is the
            // target unless a rising ball is found.
            move = 0;
            Vector3 pos = waitPoint.position;

            bool inRange = false;

            GameObject ball = GameObject.FindGameObjectWithTag("Ball");

            if (ball != null)
            {
                Rigidbody2D r_rigid = ball.GetComponent<Rigidbody2D>();

                if (r_rigid.velocity.y > 0)
                {
                    pos = ball.transform.position;

                    if ((pos - handPoint.position).magnitude < radius)
                    {
                        inRange = true;
                    }

                    // The target becomes the point where the ball's path, cast up to 100 units
                    // along its velocity, meets the ground mask.
                    RaycastHit2D hit = Physics2D.Raycast(pos, r_rigid.velocity, 100f, groundMask);

                    if (hit)
                    {
                        pos = hit.point;
                    }
                }
            }

            // to Ball
            if (pos.x > transform.position.x + error)
            {
                // Example with error 1 at x 0: a target at x 1.5 gives -1, at x -1.5 gives 1, and
                // at x 0.5 no push.
                move = -1;
            }
            if (pos.x < transform.position.x - error)
            {
                move = 1;
            }

            if (inRange)
            {
                // avoid ball
                if (pos.x >= handPoint.position.x)
                {
                    move = -1;
                }
                if (pos.x < handPoint.position.x)
                {
                    move = 1;
                }
            }
        }
    }

    private void MatchIntChanged(int oldMatchInt, int newMatchInt)
    {
        if (NetworkClient.isConnected && !isServer && !hasAuthority && newMatchInt != NetworkPlayerPrefabPonStar.main.matchInt)
        {
            gameObject.SetActive(false);
        }
    }
}
