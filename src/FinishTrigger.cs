/*
 * On the server, any object with PlayerMovement that enters this trigger is sent to the winner
 * point by RPC, and the Timer is disabled on every client.
 */
using Mirror;
using UnityEngine;

public class FinishTrigger : NetworkBehaviour
{
    [SerializeField] private FinishMovie _finishMovie;

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        
        if (other.TryGetComponent<PlayerMovement>(out PlayerMovement playerMovement))
        {
            if (_finishMovie != null)
            {
                _finishMovie.TeleportToVinnerPoint(other.transform);
                RpcDisableTimer(FindObjectOfType<Timer>());
            }
        }
    }

    [ClientRpc]
    private void RpcDisableTimer(Timer timer)
    {
        // Disabling the Timer fires its OnDisable, which stops its coroutines and sends the win
        // text.
        timer.enabled = false;
    }
}
