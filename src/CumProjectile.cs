/*
 * Pushes players away on contact: the server detects a trigger hit on a PlayerMovement and has
 * every client add velocity pointing from the projectile to that player.
 */
using System;
using Mirror;
using UnityEngine;

public class CumProjectile : NetworkBehaviour {

    [ServerCallback]
    private void OnTriggerEnter(Collider other) {
        if (!NetworkServer.active) {
            return;
        }
        if (other.TryGetComponent(out PlayerMovement playerMovement)) {
            var pushDirection = playerMovement.transform.position - transform.position;
            // Unit length, so the added velocity always has magnitude _projectilePower, which is
            // 10 by default, whatever the distance.
            pushDirection.Normalize();
            
            ForcePlayer(playerMovement, pushDirection);
        }
    }

    [ClientRpc]
    private void ForcePlayer(PlayerMovement playerMovement, Vector3 pushDirection) {
        playerMovement.AddVelocity(pushDirection * _projectilePower);
    }

    [SerializeField] private float _projectilePower = 10;
}
