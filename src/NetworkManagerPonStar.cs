/*
 * Pairs connecting players into matches and spawns each match's objects on the server. OrderMatch
 * is called once per player object; the first player of a match opens a new MatchInfo entry, and
 * the next arrival fills it, links the two player objects and spawns two paddles and a ball tagged
 * with the entry's index. That list index is the match number BallController, PlayerController and
 * NetworkPlayerPrefabPonStar use to read scores and to hide objects from other matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class NetworkManagerPonStar : NetworkManager
{
    [Serializable]
    public class MatchInfo
    {
        public Guid matchId;
        public NetworkIdentity MainPlayer;
        public NetworkIdentity SecondPlayer;
        public int MainPoint;
        public int SecondPoint;
    }

    public static NetworkManagerPonStar main;
    public List<MatchInfo> matchInfos = new List<MatchInfo>();

    public override void Awake()
    {
        main = this;
        base.Awake();
    }

    public void OrderMatch(NetworkIdentity identity)
    {
        if (matchInfos.Count > 0)
        {
            // The last list entry is the one examined.
            MatchInfo matchInfo = matchInfos[matchInfos.Count - 1];

            // Only an open last entry is joined; if it is already full or has no first player, a
            // new entry is opened instead.
            if (matchInfo.MainPlayer != null && matchInfo.SecondPlayer == null)
            {
                matchInfo.SecondPlayer = identity;
                identity.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().playerTwoIdentity = matchInfo.MainPlayer;
                identity.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().matchInt = matchInfos.Count - 1;
                matchInfo.MainPlayer.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().playerTwoIdentity = identity;

                // Each paddle is spawned with its owner's connection so that client has authority
                // over it; the ball gets no owner and stays driven by the server.
                GameObject playerOne = Instantiate(spawnPrefabs.Find(prefab => prefab.name == "PlayerOne - Connected"));
                NetworkServer.Spawn(playerOne, matchInfo.MainPlayer.connectionToClient);
                playerOne.GetComponent<PlayerController>().matchInt = matchInfos.Count - 1;

                GameObject playerTwo = Instantiate(spawnPrefabs.Find(prefab => prefab.name == "PlayerTwo - Connected"));
                NetworkServer.Spawn(playerTwo, identity.connectionToClient);
                playerTwo.GetComponent<PlayerController>().matchInt = matchInfos.Count - 1;
                playerTwo.GetComponent<PlayerController>().unit = -1;

                GameObject ball = Instantiate(spawnPrefabs.Find(prefab => prefab.name == "Ball - Connected"));
                NetworkServer.Spawn(ball);
                ball.GetComponent<BallController>().matchInt = matchInfos.Count - 1;

                return;
            }
            else
            {
                MatchInfo newInfo = new MatchInfo();
                newInfo.MainPlayer = identity;
                identity.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().isMainPlayer = true;
                matchInfos.Add(newInfo);
                identity.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().matchInt = matchInfos.Count - 1;
            }
        }
        else
        {
            // Example: the first player gets index 0, the second joins entry 0, and a third opens
            // entry 1.
            MatchInfo matchInfo = new MatchInfo();
            matchInfo.MainPlayer = identity;
            identity.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().isMainPlayer = true;
            matchInfos.Add(matchInfo);
            identity.gameObject.GetComponent<NetworkPlayerPrefabPonStar>().matchInt = matchInfos.Count - 1;
        }
    }
}
