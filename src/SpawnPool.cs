/*
 * Marker component; RoomPlayer finds it and uses its children as spawn points.
 */
using UnityEngine;

public class SpawnPool : MonoBehaviour
{
    
}
