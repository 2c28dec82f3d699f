/*
 * Empty marker component that Death checks for to choose the imposter spawn point.
 */
using UnityEngine;

public class Imposter : MonoBehaviour
{
    
}
