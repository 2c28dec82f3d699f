/*
 * Shakes a Cinemachine virtual camera for a set time by raising the amplitude gain of its Perlin
 * noise component. A coroutine sets the gain back to zero once the time has passed. Start must
 * cache the virtual camera before ShakeCamera is called.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
public class CinemachineShake : MonoBehaviour
{
    private CinemachineVirtualCamera _virtualCamera;
    private float _shakeTimer;

    private void Start()
    {
        _virtualCamera = GetComponent<CinemachineVirtualCamera>();
    }

    public void ShakeCamera(float intensity, float time)
    {
        CinemachineBasicMultiChannelPerlin perlin = _virtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        perlin.m_AmplitudeGain = intensity;
        _shakeTimer = time;
        // Each call starts its own coroutine, so an earlier shake's coroutine still zeroes the
        // gain when its own time runs out.
        StartCoroutine(StopShakingForTimer(perlin));
    }
    
    private IEnumerator StopShakingForTimer(CinemachineBasicMultiChannelPerlin perlin)
    {
        yield return new WaitForSeconds(_shakeTimer);
        perlin.m_AmplitudeGain = 0;
    }
}
