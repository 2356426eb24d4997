/*
 * Track node that lists neighbouring waypoints and draws green editor lines to them and to an
 * optional linked waypoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    public bool allowAlternatePath = false;

    /// <summary>
    /// Order matters: TrainBehaviour reads indices 0 to 2 by position.
    /// </summary>
    public List<GameObject> availablePaths;

    [Header("À remplir si ligne non dessinée :")]
    public GameObject linkedWaypoint;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        for(int x = 0; x < availablePaths.Count; ++x)
        {
            Gizmos.DrawLine(transform.position, availablePaths[x].transform.position);
        }

        if(linkedWaypoint)
        {
            Gizmos.DrawLine(transform.position, linkedWaypoint.transform.position);
        }
    }
}
