/*
 * Represents one connected player: on the server it registers itself through OrderMatch and
 * mirrors its match's scores into synced fields each frame. On clients the hooks forward score
 * changes to GameManager, start the match UI once an opponent is linked, and hide player objects
 * from other matches.
 */
using UnityEngine;
using Mirror;

public class NetworkPlayerPrefabPonStar : NetworkBehaviour
{
    /// <summary>
    /// The local player's instance, set in OnStartLocalPlayer; the hooks compare against its
    /// matchInt.
    /// </summary>
    public static NetworkPlayerPrefabPonStar main;

    [SyncVar] public bool isMainPlayer;
    [SyncVar(hook = nameof(MainPointChanged))] public int mainPoint;
    [SyncVar(hook = nameof(SecondPointChanged))] public int secondPoint;
    [SyncVar(hook = nameof(MatchIntChanged))] public int matchInt;
    [SyncVar(hook = nameof(PlayerTwoIdentityChanged))] public NetworkIdentity playerTwoIdentity;

    public override void OnStartServer()
    {
        base.OnStartServer();

        NetworkManagerPonStar.main.OrderMatch(netIdentity);
    }

    public void Update()
    {
        if (isServer)
        {
            mainPoint = NetworkManagerPonStar.main.matchInfos[matchInt].MainPoint;
            secondPoint = NetworkManagerPonStar.main.matchInfos[matchInt].SecondPoint;
        }
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        main = this;
    }

    void PlayerTwoIdentityChanged(NetworkIdentity oldPlayerTwoIdentity, NetworkIdentity newPlayerTwoIdentity)
    {
        if(newPlayerTwoIdentity != null)
        {
            GameManager.main.StartMatch();
        }
    }

    void MatchIntChanged(int oldMatchInt, int newMatchInt)
    {
        if (isClient && !hasAuthority && newMatchInt != main.matchInt)
        {
            gameObject.SetActive(false);
        }
    }

    void MainPointChanged(int oldPoint, int newPoint)
    {
        if(isLocalPlayer)
        {
            // Passing the difference makes pointOne equal newPoint; for example pointOne 2 and
            // newPoint 3 give a delta of 1.
            GameManager.main.ChangePoint(1, newPoint - GameManager.main.pointOne);
        }
    }
    void SecondPointChanged(int oldPoint, int newPoint)
    {
        if (isLocalPlayer)
        {
            GameManager.main.ChangePoint(2, newPoint - GameManager.main.pointTwo);
        }
    }
}
