/*
 * Moves a player's train from waypoint to waypoint along a path built at start from tagged
 * children of a parent transform. At junction waypoints the player picks a branch with the left
 * and right buttons. Trigger contacts drive everything else: waypoint triggers feed short history
 * lists that tell which way the train came from, gate triggers show or hide wagons in order, and
 * pickups raise speed or turn on a shield for a set time. Each frame Update moves the train, trims
 * the histories, advances the bonus timers and copies the wagon count to a slider. Most actions
 * first check the shared GameBehaviour's started and ended flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Rigidbody))]
public class TrainBehaviour : MonoBehaviour
{
    [Header("Identité du joueur :")]
    public int playerNumber = 1;

    Rigidbody trainRB;

    [Header("Gérer la vitesse du train :")]
    public float trainSpeed = 5;
    /// <summary>
    /// Arrival radius. Vector3.MoveTowards never overshoots its target, so the train ends exactly
    /// on the waypoint and this test passes on that frame.
    /// </summary>
    float distanceThreshold = 0.1f;

    [Header("Gérer les wagons du train :")]
    [SerializeField] GameObject[] trainWagons = new GameObject[6];
    [Header("Récupérer les points de passage :")]
    [SerializeField] WaypointsManager waypointsManagerScript;
    /// <summary>
    /// Gate balance: each add gate raises it, each subtract gate lowers it, and it resets to 0 when
    /// the sixth wagon appears. AddAWagon does nothing while it exceeds the wagon count plus one (7
    /// with six wagons).
    /// </summary>
    private int nbrPasses;
    private bool hasPassedAddAWagonGateWay;
    private bool hasReceivedABullet;
    /// <summary>
    /// Number of wagons shown, held between 0 and the array length by the trigger handlers and
    /// copied to railcarsSlider every frame.
    /// </summary>
    public int activatedWagonsNumber = 0;

    [SerializeField] Slider railcarsSlider;

    /// <summary>
    /// Filled in Start with the Waypoints-tagged children of waypointsManager in hierarchy order;
    /// currentWaypointIndex and playerStartIndex both index into it.
    /// </summary>
    public List<GameObject> waypointsList = new List<GameObject>();
    [Header("Gérer les mouvements du train :")]
    [SerializeField] Transform waypointsManager;

    private int currentWaypointIndex = 0;
    private Waypoint waypointScript;
    private GameObject currentWaypoint;

    /// <summary>
    /// Recently entered Waypoints triggers, oldest first. The last entry is the waypoint just
    /// reached and the one before it is where the train came from.
    /// </summary>
    public List<Transform> lastWaypointsList = new List<Transform>();
    private Transform lastWaypoint;

    /// <summary>
    /// History of both Waypoints and WaypointsRailcars triggers, trimmed to at most seven entries
    /// each frame.
    /// </summary>
    public List<Transform> railcarsWaypointsList = new List<Transform>();

    [Header("Point de départ du train :")]
    [SerializeField] GameObject playerStart;
    int playerStartIndex;

    [SerializeField] float trainSpeedLimit = 12;
    [Header("Gestion des bonus :")]
    public float bonusDuration = 4f;
    /// <summary>
    /// Base speed captured in Start; the speed bonus timer restores trainSpeed to it.
    /// </summary>
    float trainNormalSpeed;

    bool canItGoFaster;
    public bool isItInvulnerable;

    float speedTimer, shieldTimer;
    [SerializeField] Renderer shieldRenderer;

    [Header("Comportement du jeu :")]
    [SerializeField] GameBehaviour gameBehaviour;

    private void Awake()
    {
        trainRB = GetComponent<Rigidbody>();
        // The sibling index counts every child of playerStart's parent, while waypointsList holds
        // only Waypoints-tagged children. The start position therefore lines up only when no
        // untagged sibling comes before playerStart.
        playerStartIndex = playerStart.transform.GetSiblingIndex();

        shieldRenderer.enabled = false;
    }

    private void Start()
    {
        // All wagons start hidden with their colliders off, matching an activatedWagonsNumber of
        // 0.
        foreach (GameObject wagon in trainWagons)
        {
            wagon.GetComponent<Renderer>().enabled = false;
            wagon.GetComponent<BoxCollider>().enabled = false;
        }

        foreach (Transform waypoint in waypointsManager.transform)
        {
            if (waypoint.tag == "Waypoints")
            {
                waypointsList.Add(waypoint.gameObject);
            }
        }

        // Snaps the train onto the start waypoint and makes it the target. The first
        // MoveAlongThePath call then finds the train already arrived and picks the next waypoint.
        transform.position = waypointsList[playerStartIndex].transform.position;
        currentWaypointIndex = playerStartIndex;

        trainNormalSpeed = trainSpeed;
    }

    private void Update()
    {
        MoveAlongThePath();

        // Movement reads lastWaypointsList before these trims run, and a trim only drops the
        // oldest entry, so the two newest entries are never lost.
        RemoveFirstInLastWaypointsList();
        RemoveFirstInRailcarsWaypointsList();

        ActivateSpeedBonusTimer();
        ActivateShieldBonusTimer();

        SetUIScore();
    }

    /// <summary>
    /// Each tag is tested separately, so one collider can run several blocks; a Waypoints object
    /// lands in both history lists.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "AddAWagon")
        {
            nbrPasses++;
            // Caps the count at the number of wagons before AddAWagon uses it.
            if (activatedWagonsNumber < trainWagons.Length)
            {
                activatedWagonsNumber = activatedWagonsNumber + 1;
            }
            AddAWagon();
        }

        if (other.gameObject.tag == "SubstractAWagon")
        {
            nbrPasses--;
            // A shield keeps the count unchanged, and LoseAWagon then hides no wagon.
            if (isItInvulnerable == false && activatedWagonsNumber > 0)
            {
                activatedWagonsNumber = activatedWagonsNumber - 1;
            }
            LoseAWagon();
        }

        if (other.gameObject.tag == "Waypoints")
        {
            lastWaypoint = other.transform;
            lastWaypointsList.Add(other.transform);
        }

        if (other.gameObject.tag == "Waypoints" || other.gameObject.tag == "WaypointsRailcars")
        {
            railcarsWaypointsList.Add(other.transform);
        }

        // Pickups are destroyed on contact, so each one applies once.
        if (other.gameObject.tag == "SpeedBonus")
        {
            ActivateSpeedBonus();

            Destroy(other.gameObject);
        }

        if (other.gameObject.tag == "ShieldBonus")
        {
            ActivateShieldBonus();

            Destroy(other.gameObject);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.tag == "AddAWagon")
        {
            hasPassedAddAWagonGateWay = false;
        }

        if (collider.gameObject.tag == "SubstractAWagon")
        {
            hasReceivedABullet = false;
        }
    }

    /// <summary>
    /// Runs after the trigger handler has raised the count. The very first gate takes the wagon-0
    /// branch (count 0 → 1). Later gates show the wagon whose index equals the raised count minus
    /// one: with wagons 0 and 1 shown, the count goes 2 → 3, the switch sees 2 and shows wagon 2.
    /// At six wagons the count stays 6, case 5 shows wagon 5 again and nbrPasses resets.
    /// </summary>
    private void AddAWagon()
    {
        hasPassedAddAWagonGateWay = true;

        if (gameBehaviour.gameHasStarted == true && gameBehaviour.gameHasEnded == false 
            && hasPassedAddAWagonGateWay == true && nbrPasses <= trainWagons.Length + 1)
        {
            if (trainWagons[0].GetComponent<Renderer>().enabled == false)
            {
                trainWagons[0].GetComponent<Renderer>().enabled = true;
                trainWagons[0].GetComponent<BoxCollider>().enabled = true;
                activatedWagonsNumber = 1;
            }

            else if (trainWagons[0].GetComponent<Renderer>().enabled == true)
            {
                switch (activatedWagonsNumber - 1)
                {
                    case 1:
                        trainWagons[1].GetComponent<Renderer>().enabled = true;
                        trainWagons[1].GetComponent<BoxCollider>().enabled = true;
                        activatedWagonsNumber = 2;
                        break;

                    case 2:
                        trainWagons[2].GetComponent<Renderer>().enabled = true;
                        trainWagons[2].GetComponent<BoxCollider>().enabled = true;
                        activatedWagonsNumber = 3;
                        break;

                    case 3:
                        trainWagons[3].GetComponent<Renderer>().enabled = true;
                        trainWagons[3].GetComponent<BoxCollider>().enabled = true;
                        activatedWagonsNumber = 4;
                        break;

                    case 4:
                        trainWagons[4].GetComponent<Renderer>().enabled = true;
                        trainWagons[4].GetComponent<BoxCollider>().enabled = true;
                        activatedWagonsNumber = 5;
                        break;

                    case 5:
                        trainWagons[5].GetComponent<Renderer>().enabled = true;
                        trainWagons[5].GetComponent<BoxCollider>().enabled = true;
                        activatedWagonsNumber = 6;
                        nbrPasses = 0;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Runs after the subtract handler has lowered the count, so activatedWagonsNumber now indexes
    /// the highest wagon still shown. With wagons 0 to 2 shown, the count drops to 2 and wagon 2 is
    /// hidden. The activeInHierarchy test checks the GameObject's active state, not the renderer
    /// toggled here.
    /// </summary>
    public void LoseAWagon()
    {
        hasReceivedABullet = true;

        if (gameBehaviour.gameHasStarted == true && gameBehaviour.gameHasEnded == false
            && isItInvulnerable == false && hasReceivedABullet == true && trainWagons[activatedWagonsNumber].activeInHierarchy)
        {
            trainWagons[activatedWagonsNumber].GetComponent<Renderer>().enabled = false;
            trainWagons[activatedWagonsNumber].GetComponent<BoxCollider>().enabled = false;
        }
    }

    /// <summary>
    /// Steps toward the current target and, on arrival, picks the next one. With positive speed the
    /// choice follows each waypoint's availablePaths; with negative speed it steps back through
    /// waypointsList; zero speed leaves the train in place.
    /// </summary>
    private void MoveAlongThePath()
    {
        waypointScript = waypointsList[currentWaypointIndex].GetComponent<Waypoint>();
        // Summit waypoints offer three availablePaths and wait for input; other waypoints use two
        // and pass straight through.
        bool isPathSummit = waypointScript.allowAlternatePath;

        if (trainSpeed > 0)
        {
            transform.position = Vector3.MoveTowards(transform.position,
                                                     waypointsList[currentWaypointIndex].transform.position,
                                                     trainSpeed * Time.deltaTime);

            if (Vector3.Distance(transform.position, waypointsList[currentWaypointIndex].transform.position) < distanceThreshold)
            {
                if (!isPathSummit)
                {
                    // The first two arrivals after the start advance by list index. The Count - 2
                    // lookups below need at least two entries in lastWaypointsList.
                    if (currentWaypointIndex == playerStartIndex || currentWaypointIndex == playerStartIndex + 1)
                    {
                        currentWaypointIndex = currentWaypointIndex + 1;

                        transform.LookAt(waypointsList[currentWaypointIndex].transform);
                        transform.Rotate(new Vector3(-90, 180, 0));
                    }

                    else if (lastWaypointsList[lastWaypointsList.Count - 2].position == waypointScript.availablePaths[0].transform.position)
                    {
                        // IndexOf returns -1 for an object missing from waypointsList, so every
                        // availablePaths entry must itself be a Waypoints-tagged child of
                        // waypointsManager.
                        currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[1]);

                        transform.LookAt(waypointsList[currentWaypointIndex].transform);
                        transform.Rotate(new Vector3(-90, 180, 0));
                    }

                    else if (lastWaypointsList[lastWaypointsList.Count - 2].position == waypointScript.availablePaths[1].transform.position)
                    {
                        currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[0]);

                        transform.LookAt(waypointsList[currentWaypointIndex].transform);
                        transform.Rotate(new Vector3(-90, 180, 0));
                    }
                }
                else if (gameBehaviour.gameHasStarted == true && gameBehaviour.gameHasEnded == false)
                {
                    // The two exits are the paths other than the one arrived from. Arriving from
                    // path 2, right leads to 1 and left to 0; from 1, right leads to 0 and left to
                    // 2; from 0, right leads to 2 and left to 1.
                    if (lastWaypointsList[lastWaypointsList.Count - 2].position == waypointScript.availablePaths[2].transform.position)
                    {
                        if (Input.GetButtonDown("Player_" + playerNumber.ToString() + "_GoRight"))
                        {
                            currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[1]);

                            transform.LookAt(waypointsList[currentWaypointIndex].transform);
                            transform.Rotate(new Vector3(-90, 180, 0));
                        }

                        else if (Input.GetButtonDown("Player_" + playerNumber.ToString() + "_GoLeft"))
                        {
                            currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[0]);

                            transform.LookAt(waypointsList[currentWaypointIndex].transform);
                            transform.Rotate(new Vector3(-90, 180, 0));
                        }
                    }

                    else if (lastWaypointsList[lastWaypointsList.Count - 2].position == waypointScript.availablePaths[1].transform.position)
                    {
                        if (Input.GetButtonDown("Player_" + playerNumber.ToString() + "_GoRight"))
                        {
                            currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[0]);

                            transform.LookAt(waypointsList[currentWaypointIndex].transform);
                            transform.Rotate(new Vector3(-90, 180, 0));
                        }

                        else if (Input.GetButtonDown("Player_" + playerNumber.ToString() + "_GoLeft"))
                        {
                            currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[2]);

                            transform.LookAt(waypointsList[currentWaypointIndex].transform);
                            transform.Rotate(new Vector3(-90, 180, 0));
                        }
                    }

                    else if (lastWaypointsList[lastWaypointsList.Count - 2].position == waypointScript.availablePaths[0].transform.position)
                    {
                        if (Input.GetButtonDown("Player_" + playerNumber.ToString() + "_GoRight"))
                        {
                            currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[2]);

                            transform.LookAt(waypointsList[currentWaypointIndex].transform);
                            transform.Rotate(new Vector3(-90, 180, 0));
                        }

                        else if (Input.GetButtonDown("Player_" + playerNumber.ToString() + "_GoLeft"))
                        {
                            currentWaypointIndex = waypointsList.IndexOf(waypointScript.availablePaths[1]);

                            transform.LookAt(waypointsList[currentWaypointIndex].transform);
                            transform.Rotate(new Vector3(-90, 180, 0));
                        }
                    }
                }
            }
        }

        // Reverse travel ignores availablePaths and walks waypointsList downward. Its rotation
        // differs from the forward one only by 180 degrees about y.
        if (trainSpeed < 0)
        {
            transform.position = Vector3.MoveTowards(transform.position,
                                                     waypointsList[currentWaypointIndex].transform.position,
                                                     -trainSpeed * Time.deltaTime);

            if (Vector3.Distance(transform.position, waypointsList[currentWaypointIndex].transform.position) < distanceThreshold)
            {
                currentWaypointIndex = currentWaypointIndex - 1;

                // Wraps to the last waypoint once the index passes 0.
                if (currentWaypointIndex < 0)
                {
                    currentWaypointIndex = waypointsList.Count - 1;
                }

                transform.LookAt(waypointsList[currentWaypointIndex].transform);
                transform.Rotate(new Vector3(-90, 0, 0));
            }
        }
    }

    /// <summary>
    /// Each call drops at most one entry. With one new waypoint per frame the list settles at three
    /// entries, enough for the Count - 2 lookup.
    /// </summary>
    private void RemoveFirstInLastWaypointsList()
    {
        if (lastWaypointsList.Count >= 4)
        {
            lastWaypointsList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Same one-per-frame trimming, capped at seven entries.
    /// </summary>
    private void RemoveFirstInRailcarsWaypointsList()
    {
        if (railcarsWaypointsList.Count >= 8)
        {
            railcarsWaypointsList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Multiplies speed by 1.5 only if the result stays within trainSpeedLimit. From 5, a first
    /// pickup gives 7.5 and a second 11.25; a third (16.875) is refused against the limit of 12.
    /// </summary>
    private void ActivateSpeedBonus()
    {
        canItGoFaster = true;

        if (gameBehaviour.gameHasStarted == true && gameBehaviour.gameHasEnded == false && canItGoFaster == true && (trainSpeed * 1.5f <= trainSpeedLimit))
        {
            trainSpeed = trainSpeed * 1.5f;
        }
    }

    /// <summary>
    /// A later pickup does not restart the timer. All stacked boosts end together, bonusDuration
    /// seconds after the first, when speed returns to trainNormalSpeed.
    /// </summary>
    private void ActivateSpeedBonusTimer()
    {
        if (canItGoFaster == true)
        {
            speedTimer = speedTimer + Time.deltaTime;
            if (speedTimer > bonusDuration)
            {
                canItGoFaster = false;
                trainSpeed = trainNormalSpeed;
                speedTimer = 0;
            }
        }
    }

    /// <summary>
    /// Invulnerability is set even outside a running game; the shield renderer is shown only while
    /// the game runs.
    /// </summary>
    private void ActivateShieldBonus()
    {
        isItInvulnerable = true;

        if (gameBehaviour.gameHasStarted == true && gameBehaviour.gameHasEnded == false && isItInvulnerable == true && shieldRenderer.enabled == false)
        {
            shieldRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Like the speed timer, a second pickup does not extend the shield; it ends bonusDuration
    /// seconds after the first.
    /// </summary>
    private void ActivateShieldBonusTimer()
    {
        if (isItInvulnerable == true)
        {
            shieldTimer = shieldTimer + Time.deltaTime;
            if (shieldTimer > bonusDuration)
            {
                isItInvulnerable = false;
                
                shieldRenderer.enabled = false;

                shieldTimer = 0;
            }
        }
    }

    private void SetUIScore()
    {
        railcarsSlider.value = activatedWagonsNumber;
    }
}
