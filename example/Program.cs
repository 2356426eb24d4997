// Does the host's part that Unity plays for the level: builds its scene in code on the engine stand-in,
// presses Play, runs frames and leaves the level. Each argument SECONDS:BUTTON presses BUTTON for one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

const float Step = 0.02f, Seconds = 16;

GameBehaviour game = new GameObject("GameBehaviour").AddComponent<GameBehaviour>();
// Point parents every waypoint to this transform, so its children are W0, W1, W2, S, U, E, D in
// creation order, with D after E.
Transform manager = new GameObject("WaypointsManager").AddComponent<WaypointsManager>().transform;

GameObject Box(string name, string tag, Vector3 position, bool trigger)
{
    GameObject go = new GameObject(name) { tag = tag };
    go.transform.position = position;
    go.AddComponent<BoxCollider>().isTrigger = trigger;
    return go;
}

Waypoint Point(string name, float x, float z)
{
    GameObject point = Box(name, "Waypoints", new Vector3(x, 0, z), true);
    point.transform.SetParent(manager);
    return point.AddComponent<Waypoint>();
}

// The network: W0 - W1 - W2 - summit S, where the track splits to U and D, which meet again at E.
Waypoint w0 = Point("W0", 0, 0), w1 = Point("W1", 5, 0), w2 = Point("W2", 10, 0), s = Point("S", 15, 0),
         u = Point("U", 20, 5), e = Point("E", 25, 0), d = Point("D", 20, -5);
// Replaces the list with the game objects in argument order. Order is kept and repeats are
// allowed, as at W0, where both entries lead to W1.
void Link(Waypoint point, params Waypoint[] paths) => point.availablePaths = paths.Select(p => p.gameObject).ToList();
Link(w0, w1, w1);
Link(w1, w0, w2);
Link(w2, w1, s);
// S lists its two exits first and W2 last. As the summit test checks, a train arriving from
// paths[2] takes paths[1], here D, on Player_1_GoRight.
Link(s, u, d, w2);
s.allowAlternatePath = true;
Link(u, s, e);
Link(e, u, d);
Link(d, e, s);

// Each gate sits midway along one stretch: AddAWagon between W0 and W1, SpeedBonus between W1 and
// W2, and the other two halfway from U and from D to E.
Box("AddAWagon", "AddAWagon", new Vector3(2.5f, 0, 0), true);
Box("SpeedBonus", "SpeedBonus", new Vector3(7.5f, 0, 0), true);
Box("SubstractAWagon", "SubstractAWagon", new Vector3(22.5f, 0, 2.5f), true);
Box("ShieldBonus", "ShieldBonus", new Vector3(22.5f, 0, -2.5f), true);

// Once out of Engine.objects, the prefab gets no Awake, Update or contacts. Instantiate still
// copies its Rigidbody and 0.2 box into each shot.
GameObject bullet = Engine.Prefab(new GameObject("Bullet"));
bullet.AddComponent<Rigidbody>();
bullet.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);

// A train with its wagons, shield and slider, and beside its start a canon with no collider of its own,
// so that its shots do not hit it.
(TrainBehaviour, GameObject[], Slider) Train(int player, Waypoint start, float canonYaw)
{
    TrainBehaviour train = Box("Train " + player, "Player", start.transform.position, false).AddComponent<TrainBehaviour>();
    train.playerNumber = player;
    // Wagons lie 10 units below the track for each player number (y -10 for train 1, -20 for train
    // 2), so their unit boxes overlap neither the track nor each other. The report counts their
    // enabled renderers.
    GameObject[] wagons = Enumerable.Range(0, 6).Select(i => Box("Wagon", "Untagged", new Vector3(2 * i, -10 * player, 0), false)).ToArray();
    foreach (GameObject wagon in wagons) wagon.AddComponent<Renderer>();
    Slider slider = new GameObject("Railcars " + player).AddComponent<Slider>();
    Engine.Set(train, "trainWagons", wagons);
    Engine.Set(train, "waypointsManager", manager);
    Engine.Set(train, "playerStart", start.gameObject);
    Engine.Set(train, "shieldRenderer", new GameObject("Shield " + player).AddComponent<Renderer>());
    Engine.Set(train, "railcarsSlider", slider);
    Engine.Set(train, "gameBehaviour", game);

    TrainShooting canon = new GameObject("Canon " + player).AddComponent<TrainShooting>();
    canon.transform.position = start.transform.position + new Vector3(0, 2, 0);
    canon.transform.rotation = Quaternion.Euler(0, canonYaw, 0);
    Engine.Set(canon, "playerNumber", player);
    Engine.Set(canon, "bulletPrefab", bullet);
    Engine.Set(canon, "gameBehaviour", game);
    return (train, wagons, slider);
}
var trains = new[] { Train(1, w0, 90), Train(2, u, -90) };

// SECONDS is parsed with the invariant culture, so 1.5 reads the same under any locale. An
// argument without a colon throws on p[1].
var presses = args.Select(arg => arg.Split(':')).Select(p => (time: float.Parse(p[0], CultureInfo.InvariantCulture), button: p[1])).ToList();
var seen = new HashSet<GameObject>();

game.SetState(State.NIVEAU);
for (int frame = 0; frame < Seconds / Step; frame++)
{
    float time = frame * Step;
    // A press fires on the frame whose window [time, time + Step) holds its time, and Engine
    // clears it at the end of that Step. Times below 0 or from 16 s on never fire.
    presses.Where(p => p.time >= time && p.time < time + Step).ToList().ForEach(p => Engine.Press(p.button));
    Engine.Step(Step);

    // seen.Add is true only the first time a bullet is met, so each shot is printed once, after
    // the step that spawned it.
    foreach (GameObject shot in Engine.objects.Where(o => o.name == "Bullet(Clone)" && seen.Add(o)))
    {
        Console.WriteLine($"{time,5:F1}s bullet fired at {shot.transform.position} velocity {shot.GetComponent<Rigidbody>().velocity}");
    }
    // Frames 0, 50, ..., 750 give one report a second, sixteen per train.
    if (frame % 50 == 0)
    {
        foreach ((TrainBehaviour train, GameObject[] wagons, Slider slider) in trains)
        {
            Console.WriteLine($"{time,5:F1}s train {train.playerNumber} at {train.transform.position} wagons {wagons.Count(w => w.GetComponent<Renderer>().enabled)}"
                              + $" slider {slider.value} speed {train.trainSpeed}{(train.isItInvulnerable ? " shielded" : "")}");
        }
    }
}
// Leaving NIVEAU after the game started sets gameHasEnded, so the last line prints True.
game.SetState(State.MENU);
Console.WriteLine($"Left the level: game ended {game.gameHasEnded}");
