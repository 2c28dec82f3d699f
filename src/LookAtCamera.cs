/*
 * Each frame, the object copies the main camera's forward direction so it faces the same way.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    private Camera _camera;
   
    private void Start()
    {
        _camera = Camera.main;
    }

    private void Update()
    {
        transform.forward = _camera.transform.forward;
    }
}
