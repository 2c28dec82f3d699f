/*
 * Networked component with no members; it adds no behaviour.
 */
using Mirror;
using UnityEngine;

public class SetPositionNewClient : NetworkBehaviour {
    
}
