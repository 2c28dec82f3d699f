/*
 * Runs a server-driven countdown. When the server starts, it shows the starting time and runs a
 * coroutine. Each second the coroutine sends the current minutes and seconds to clients and counts
 * down by one, and it stops the server once 0:00 is reached. Disabling the component stops the
 * countdown and shows the win text on clients.
 */
using System.Collections;
using Mirror;
using TMPro;
using UnityEngine;

public class Timer : NetworkBehaviour
{
    [SerializeField] [SyncVar] private int _minutes;
    [SerializeField] [SyncVar] private int _seconds = 15;
    
    [SerializeField] private TMP_Text _timerText;

    private float _secondValue = 1f;

    public override void OnStartServer()
    {
        RpcUpdateTimerText(_minutes, _seconds);
        StartCoroutine(StartTimer());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        RpcSetWinText();
    }

    public IEnumerator StartTimer()
    {
        while (_minutes > 0 || _seconds > 0)
        {
            // The value is sent before the decrement. So the default 0:15 shows 0:15 down to 0:1,
            // and the server stops one second later, 15 seconds in all.
            RpcUpdateTimerText(_minutes, _seconds);

            _seconds = _seconds - 1;

            // For example, at 0:01 seconds drop to 0 and the loop ends. At 2:01 it becomes 2:00,
            // and then 1:59.
            if (_seconds < 0)
            {
                _minutes = _minutes - 1;

                if (_minutes > -1)
                {
                    _seconds = 59;
                }
            }
            
            yield return new WaitForSeconds(_secondValue);
        }
        
        NetworkManager.singleton.StopServer();
    }

    [ClientRpc]
    private void RpcSetWinText()
    {
        _timerText.text = "Пидорасы победили";
        _timerText.color = Color.green;
    }

    [ClientRpc]
    private void RpcUpdateTimerText(int minutes, int seconds)
    {
        _timerText.text = $"{minutes}:{seconds}";
    }
}
