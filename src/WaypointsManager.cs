/*
 * Scene component whose OnDrawGizmos hook draws nothing.
 */
using UnityEngine;

public class WaypointsManager : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        
    }
}
