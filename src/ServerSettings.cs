/*
 * Holds a player nickname and keeps its object alive across scene loads.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class ServerSettings : NetworkBehaviour {
    
    [SerializeField] private TMP_InputField _nickNameInputField;
    public string NickName => _nickName;

    private void Start() {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Null until SatNickname is called.
    /// </summary>
    private string _nickName;
    
    public void SatNickname() {
        _nickName = _nickNameInputField.text;
    }
}
