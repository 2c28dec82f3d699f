/*
 * Only the local player's copy moves, through its CharacterController, by the axes times _speed
 * plus a decaying push. Death and revival clear the push and set the Animator's Dead bool. The
 * third-person camera object is only switched on and off here.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// The local player walks with the Horizontal and Vertical axes. A push from AddVelocity is added on
/// top and fades out over time.
/// </summary>
[RequireComponent(typeof(CharacterController), typeof(Animator))]
public class PlayerMovement : NetworkBehaviour
{
    [SerializeField] private float _speed = 5f;
    [SerializeField] private float _pushFade = 5f;
    [SerializeField] private GameObject _thirdPersonCamera;

    private CharacterController _characterController;
    private Animator _animator;
    private Vector3 _pushVelocity;

    private void Start()
    {
        _characterController = GetComponent<CharacterController>();
        _animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        Vector3 walk = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")) * _speed;
        _characterController.Move((walk + _pushVelocity) * Time.deltaTime);
        // The push moves the player before it decays. Each frame it keeps 1 - _pushFade *
        // deltaTime of itself: with 5 and 0.1 s, a push of (10, 0, 0) moves 1, then 0.5, then 0.25
        // units.
        _pushVelocity = Vector3.Lerp(_pushVelocity, Vector3.zero, _pushFade * Time.deltaTime);
    }

    public void AddVelocity(Vector3 velocity)
    {
        _pushVelocity += velocity;
    }

    public void KillPlayer()
    {
        _pushVelocity = Vector3.zero;
        _animator.SetBool("Dead", true);
    }

    public void ResurrectPlayer()
    {
        _pushVelocity = Vector3.zero;
        _animator.SetBool("Dead", false);
    }

    public void EnableThirdCamera()
    {
        _thirdPersonCamera.SetActive(true);
    }

    public void DisableThirdCamera()
    {
        _thirdPersonCamera.SetActive(false);
    }
}
