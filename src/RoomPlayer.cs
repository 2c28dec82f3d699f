using Mirror;
using System.Collections.Generic;
using UnityEngine;


public class RoomPlayer : NetworkBehaviour {
    public override void OnStartAuthority() {
        CmdSetPlayerPosition();
    }
    [Command]
    private void CmdSetPlayerPosition() {
        GameObject spawnPointsParrent = FindObjectOfType<SpawnPool>().gameObject;
        for (int i = 0; i < spawnPointsParrent.transform.childCount; i++) {
            _positions.Add(spawnPointsParrent.transform.GetChild(i)); 
        }
        // The spawn index follows the server's connection count, so the Nth connection takes
        // SpawnPool child N-1; there must be enough children. The position is sent, since a spawn
        // point has no network identity and would reach clients as null.
        RpcMovePlayer(_positions[NetworkServer.connections.Count - 1].position);
    }
    [ClientRpc]
    private void RpcMovePlayer(Vector3 position) {
        transform.position = position;
    }
    
    private List<Transform> _positions = new List<Transform>();
}
