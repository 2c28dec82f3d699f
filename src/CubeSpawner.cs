/*
 * Lets the local player press Space to ask the server to spawn the cube prefab two units along
 * world x from itself, for all clients.
 */
using Mirror;
using UnityEngine;

public class CubeSpawner : NetworkBehaviour
{
    [SerializeField] private GameObject _cubePrefab;
    
    public void Update()
    {
        // Only the owning client reads input, so other players' copies never send the command.
        if (!isLocalPlayer)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            CmdCreateCube();
        }
    }

    [Command]
    public void CmdCreateCube()
    {
        if (_cubePrefab != null)
        {
            GameObject cube = Instantiate(_cubePrefab, transform.position + new Vector3(2, 0, 0), transform.rotation);
            NetworkServer.Spawn(cube);
        }
    }
}
