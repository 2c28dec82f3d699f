/*
 * Fires a trap while a player stands in its trigger. The server counts the players inside and
 * syncs a nearby flag. Update then clears _canActivate and sends an RPC that turns the renderer
 * red and sets the trap's active state to _state. After _duration the trap gets the opposite
 * state. After a further _coolDown, _canActivate returns and the renderer turns green, so with the
 * defaults the trap re-arms 16 seconds after firing.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class TrapActivator : NetworkBehaviour
{
    [SerializeField] private GameObject _trap;
    [SerializeField] private bool _state;
    [SerializeField] private float _duration = 1f;
    [SerializeField] private float _coolDown = 15f;

    [SyncVar] private bool _canActivate = true;
    [SyncVar] private bool _playerNearby;
    /// <summary>
    /// Counts the players inside the trigger and is kept only on the server; it lets several
    /// players overlap without the flag dropping early.
    /// </summary>
    private int _playersNearby;
    
    private Renderer _renderer;
    
    private void Start()
    {
        _renderer = GetComponent<Renderer>();
    }

    private void Update()
    {
        // Checked every frame. The flag is cleared here too, since a server alone runs no RPC body,
        // and such a server runs the cycle that sets it again.
        if (_playerNearby && _canActivate)
        {
            _canActivate = false;
            RpcActivateTrap();
            // A host runs the cycle through the RPC body, so only a server without a client starts
            // it here.
            if (!isClient)
            {
                StartCoroutine(ActivateTrapForDuration());
            }
        }
    }

    [ClientRpc]
    private void RpcActivateTrap()
    {
        _canActivate = false;
        _renderer.material.shader = Shader.Find("Unlit");
        _renderer.material.SetColor("_Color", Color.red);
        _trap.SetActive(_state);
        StartCoroutine(ActivateTrapForDuration());
    }

    private IEnumerator ActivateTrapForDuration()
    {
        yield return new WaitForSeconds(_duration);
        _trap.SetActive(!_state);
        StartCoroutine(CoolDown());
    }

    private IEnumerator CoolDown()
    {
        yield return new WaitForSeconds(_coolDown);
        _canActivate = true;
        _renderer.material.shader = Shader.Find("Unlit");
        _renderer.material.SetColor("_Color", Color.green);
    }

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        
        if (other.TryGetComponent<PlayerMovement>(out PlayerMovement playerMovement))
        {
            // Each collider with PlayerMovement adds one on entry, and exit takes the same one
            // away.
            _playersNearby++;
            _playerNearby = true;
        }
    }

    [ServerCallback]
    private void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        
        // The flag clears when the last player inside leaves.
        if (other.TryGetComponent<PlayerMovement>(out PlayerMovement playerMovement))
        {
            _playerNearby = --_playersNearby > 0;
        }
    }
}
