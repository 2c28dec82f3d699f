/*
 * Lets the local player fire hitscan shots. While Fire1 is held and the cool-down allows, a ray is
 * cast from the main camera, and a sound and a Shoot trigger play. On a hit, the particles aim and
 * play, the camera shakes and the server spawns a short-lived projectile at the hit point. The
 * start callbacks set up the references that Update relies on.
 */
using System.Collections;
using Cinemachine;
using JetBrains.Annotations;
using Mirror;
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(AudioSource))]
public class PlayerShooting : NetworkBehaviour {
    [SerializeField] private GameObject _gun;
    [SerializeField] private float _range;
    [SerializeField] private ParticleSystem _particleSystem;
    [SerializeField] private GameObject _projectile;
    [SerializeField] private LayerMask _ingorLayer;
    [SerializeField] private float _coolDown;
    [SerializeField] private float _shakeIntensity = 2f;
    [SerializeField] private float _shakeTimer = 0.2f;
    
    private Camera _fpsCamera;
    private CinemachineVirtualCamera _virtualCamera;
    private CinemachineShake _shake;
    private Animator _animator;
    private AudioSource _audioSource;

    /// <summary>
    /// Cleared for _coolDown seconds after each shot, so holding Fire1 fires at most once per
    /// cool-down.
    /// </summary>
    private bool _canShoot = true;

    public override void OnStartLocalPlayer() {
        _fpsCamera = Camera.main;
    }

    public override void OnStartAuthority() {
        _virtualCamera = FindObjectOfType<CinemachineVirtualCamera>();
        _shake = _virtualCamera.GetComponent<CinemachineShake>();
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _audioSource.volume = .05f;
        // These overwrite the serialized shake values, so the inspector settings are replaced once
        // authority starts.
        _shakeIntensity = 5f;
        _shakeTimer = 0.2f;
    }

    private void Update() {
        if (!isLocalPlayer) {
            return;
        }
        if (Input.GetButton("Fire1") && _canShoot) {
            Shoot();
            _audioSource.Play();
            _animator.SetTrigger("Shoot");
            StartCoroutine(CoolDown());
        }
        
        
    }

    private IEnumerator CoolDown() {
        _canShoot = false;
        yield return new WaitForSeconds(_coolDown);
        _canShoot = true;
    }

    private void Shoot() {
        RaycastHit hit;
        // ~_ingorLayer inverts the mask, so every layer except the selected ones can be hit.
        if (Physics.Raycast(_fpsCamera.transform.position, _fpsCamera.transform.forward, out hit, _range, ~_ingorLayer)) {
            Vector3 direction = hit.point - _fpsCamera.transform.position;
            _particleSystem.transform.rotation = Quaternion.LookRotation(direction);
            _shake.ShakeCamera(_shakeIntensity, _shakeTimer);
            
            _particleSystem.Play();
            CreateCumBoom(hit.point);
        }
    }

    [Command]
    private void CreateCumBoom(Vector3 point) {
        // The point comes from the client, so the server rejects NaN or any point beyond _range
        // from the body centre plus the collider's half-diagonal; e.g. _range 50 with an extents
        // magnitude of 1 allows 51.
        Vector3 origin = transform.position;
        float reach = _range;
        Collider body = GetComponent<Collider>();
        if (body != null) {
            origin = body.bounds.center;
            reach += body.bounds.extents.magnitude;
        }
        if (float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsNaN(point.z) ||
            Vector3.Distance(origin, point) > reach) {
            return;
        }
        var cumProj = Instantiate(_projectile, point, Quaternion.identity);
        NetworkServer.Spawn(cumProj);
        // Removed on the server after 0.1 s.
        Destroy(cumProj, 0.1f);
    }
    
    
}
