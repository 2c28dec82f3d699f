/*
 * On server start, collects each connected player's PlayerMovement and picks one at random as
 * imposter. Every client then records that player, adds an Imposter component if absent, and
 * teleports it to the imposter spawn point. Movement and the CharacterController stay disabled for
 * one second around the move.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class SelectImposter : NetworkBehaviour {
    [SerializeField] private Transform _imposterSpawnPoint;
    private PlayerMovement currentImposter;
    
    public Transform ImposterSpawnPoint => _imposterSpawnPoint;
    public PlayerMovement CurrentImposter => currentImposter;

    public override void OnStartServer() {
        // Only players already connected when this object starts on the server are considered; the
        // Contains check stops duplicates.
        foreach (var clientPlayer in NetworkServer.connections) {
            if (clientPlayer.Value != null && clientPlayer.Value.identity != null) {
                var player = clientPlayer.Value.identity.GetComponent<PlayerMovement>();
                if (player != null && !players.Contains(player)) {
                    players.Add(player);
                }
            }
        }

        // With no players, nothing is chosen and CurrentImposter stays null.
        if (players.Count == 0) {
            return;
        }

        // The server picks, since only it fills the list, and every client gets the same pick. The
        // integer Random.Range excludes its maximum, so the index always falls within 0 to Count-1.
        var imposterIndex = Random.Range(0, players.Count);
        RpcSetImposter(players[imposterIndex]);
    }

    [ClientRpc]
    private void RpcSetImposter(PlayerMovement imposter) {
        currentImposter = imposter;
        if (currentImposter.GetComponent<Imposter>() == null) {
            currentImposter.gameObject.AddComponent<Imposter>();
        }
        
        StartCoroutine(Teleport(currentImposter.transform));
    }
    
    private IEnumerator Teleport(Transform imposter) {
        imposter.GetComponent<PlayerMovement>().enabled = false;
        // Disabling the CharacterController lets the direct position write take effect, since an
        // enabled controller can undo it.
        imposter.GetComponent<CharacterController>().enabled = false;
        imposter.position = _imposterSpawnPoint.position;
        // The imposter cannot move during this second.
        yield return new WaitForSeconds(1);
        imposter.GetComponent<PlayerMovement>().enabled = true;
        imposter.GetComponent<CharacterController>().enabled = true;
    }

    

    private List<PlayerMovement> players = new List<PlayerMovement>();
}
