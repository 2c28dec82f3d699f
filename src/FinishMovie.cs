/*
 * Handles the end of a round. When the server starts, it gathers the player objects of current
 * connections that have no RoomPlayer, and it copies the serialized loser points into a synced
 * list. TeleportToVinnerPoint runs on every client and moves the given winner to _vinnerPoint. Its
 * movement and CharacterController are switched off around the move.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class FinishMovie : NetworkBehaviour
{
    [SerializeField] private List<Transform> _suckerPoints = new List<Transform>();
    [SerializeField] private Transform _vinnerPoint;

    private List<GameObject> _playerPoints = new List<GameObject>();
    private SyncList<Transform> _suckerPointsSyncList = new SyncList<Transform>();
    private PlayerMovement _vinnerMovement;

    public override void OnStartServer()
    {
        foreach (var connection in NetworkServer.connections)
        {
            // Connections whose object has a RoomPlayer are skipped, so only in-game player
            // objects are gathered.
            if (connection.Value != null && !connection.Value.identity.TryGetComponent<RoomPlayer>(out RoomPlayer roomPlayer))
            {
                if (connection.Value.identity.gameObject != null)
                {
                    _playerPoints.Add(connection.Value.identity.gameObject);
                }
                else
                {
                    Debug.Log("On Find players - players is null");
                }
            }
        }
        
        // The list is filled on the server only, and the SyncList then carries the same points to
        // clients.
        _suckerPointsSyncList.AddRange(_suckerPoints);
    }
    
    [ClientRpc]
    public void TeleportToVinnerPoint(Transform vinner)
    {
        PlayerMovement playerMovement = vinner.GetComponent<PlayerMovement>();
        CharacterController characterController = vinner.GetComponent<CharacterController>();
        
        // Each component is switched off only if it is present, so a winner without one is still
        // moved.
        if (playerMovement != null)
        {
            playerMovement.enabled = false;
        }

        if (characterController != null)
        {
            characterController.enabled = false;
        }

        vinner.position = _vinnerPoint.position;
        // Turns the components switched off above back on once the new position is set. This runs
        // on each client itself, since a client can't send a client RPC.
        EnableComponents(vinner);
    }

    private void EnableComponents(Transform vinner)
    {
        PlayerMovement playerMovement = vinner.GetComponent<PlayerMovement>();
        CharacterController characterController = vinner.GetComponent<CharacterController>();

        if (playerMovement.enabled == false)
        {
            playerMovement.enabled = true;
        }
        
        if (characterController.enabled == false)
        {
            characterController.enabled = true;
        }
    }
}
