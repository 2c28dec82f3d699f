/*
 * Empty network behaviour; Death finds kill zones by the "KillBox" tag instead.
 */
using Mirror;
using UnityEngine;

public class KillBox : NetworkBehaviour
{
    
}
