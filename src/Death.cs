/*
 * Runs the owning player's death and respawn when it enters a trigger tagged "KillBox". Respawn
 * freezes movement and shows the body and the third-person camera. After _duration the player is
 * moved to the imposter spawn point if it has an Imposter component, and otherwise to its recorded
 * start. After another _duration, control returns and the body is hidden. With the default of 2 s,
 * control comes back 4 s after death.
 */
using Mirror;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Death : NetworkBehaviour
{
    [SerializeField] private PlayerShooting _playerShooting;
    [SerializeField] private Transform _thirdPersonPoint;
    [SerializeField] private GameObject _body;
    [SerializeField] private float _duration = 2f;
    
    private Vector3 _startPosition;
    private PlayerMovement _playerMovement;
    private CharacterController _characterController;
    private Animator _animator;
    private SelectImposter _selectImposter;

    public override void OnStartAuthority()
    {
        // The start position is taken once, when this client gains authority, and every later
        // respawn of a non-imposter returns there.
        _startPosition = transform.position;
        _playerMovement = GetComponent<PlayerMovement>();
        _characterController = GetComponent<CharacterController>();
        _animator = GetComponent<Animator>();
        _selectImposter = FindObjectOfType<SelectImposter>();
    }
    
    [ClientCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkClient.active)
        {
            return;
        }

        if (!isLocalPlayer)
        {
            return;
        }
        
        if (other.CompareTag("KillBox"))
        {
            Respawn();
        }
    }

    private void Respawn()
    {
        _playerMovement.KillPlayer();
        _playerMovement.EnableThirdCamera();
        _playerMovement.enabled = false;
        // The controller stays off until Wait runs, so it can't override the position writes in
        // WaitForRespawn.
        _characterController.enabled = false;
        _body.SetActive(true);
        StartCoroutine(WaitForRespawn());
    }

    private IEnumerator WaitForRespawn()
    {
        yield return new WaitForSeconds(_duration);
        
        if (TryGetComponent<Imposter>(out Imposter imposter))
        {
            transform.position = _selectImposter.ImposterSpawnPoint.position;
        }
        else
        {
            transform.position = _startPosition;
        }

        _playerMovement.DisableThirdCamera();
        StartCoroutine(Wait());
    }

    private IEnumerator Wait()
    {
        yield return new WaitForSeconds(_duration);
        _playerMovement.enabled = true;
        _characterController.enabled = true;
        _playerMovement.ResurrectPlayer();
        _body.SetActive(false);
    }
}
