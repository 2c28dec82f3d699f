using Mirror;
using TMPro;
using UnityEngine;

public class NickNameInitializer : NetworkBehaviour
{
    [SerializeField] private TMP_Text _nickName;

    [SyncVar] private string _playerName;
    
    /// <summary>
    /// Each client sends the nickname from its local ServerSettings, and the server then relays it
    /// to all clients. Nothing is sent when ServerSettings is absent. A client that joins later shows
    /// the synced name that was set before.
    /// </summary>
    public override void OnStartClient()
    {
        _nickName.text = _playerName;
        ServerSettings serverSettings = FindObjectOfType<ServerSettings>();
        if (serverSettings != null)
        {
            CmdChangeNick(serverSettings.NickName);
        }
    }
    
    [Command]
    private void CmdChangeNick(string nickName)
    {
        _playerName = nickName;
        RpcVisibleNick(_playerName);
    }

    [ClientRpc]
    private void RpcVisibleNick(string nickName)
    {
        _nickName.text = nickName;
    }
}
