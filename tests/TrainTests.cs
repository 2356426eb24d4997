using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds a small scene on the engine stand-in and runs frames through the game's scripts.
/// </summary>
public class TrainTests
{
    readonly GameBehaviour game;
    readonly Transform track;
    GameObject[] wagons;
    Renderer shield;
    Slider slider;

    public TrainTests()
    {
        // Engine's lists are static and outlive a test, so they are cleared before anything is
        // built. Otherwise the previous test's objects would keep getting frames and contacts.
        Engine.Clear();
        game = new GameObject("Game").AddComponent<GameBehaviour>();
        track = new GameObject("WaypointsManager").AddComponent<WaypointsManager>().transform;
    }

    static void Run(float seconds)
    {
        // Rounding turns seconds into a whole count of 0.02 s frames: Run(4.5f) steps 225 frames
        // and Run(0.04f) steps two.
        for (int frame = 0; frame < Math.Round(seconds * 50); frame++) Engine.Step(0.02f);
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} is not {expected}");

    static GameObject Box(string tag, float x, float z, bool trigger)
    {
        GameObject go = new GameObject(tag) { tag = tag };
        go.transform.position = new Vector3(x, 0, z);
        go.AddComponent<BoxCollider>().isTrigger = trigger;
        return go;
    }

    /// <summary>
    /// A unit trigger tagged Waypoints and parented to the manager, so the manager's children
    /// follow the order of Point calls within a test.
    /// </summary>
    GameObject Point(float x, float z = 0)
    {
        GameObject point = Box("Waypoints", x, z, true);
        point.transform.SetParent(track);
        point.AddComponent<Waypoint>();
        return point;
    }

    static void Link(GameObject point, params GameObject[] paths) => point.GetComponent<Waypoint>().availablePaths = paths.ToList();

    // A straight track of waypoints 5 apart, each linked to the one before and the one after.
    GameObject[] Line(int count)
    {
        GameObject[] points = Enumerable.Range(0, count).Select(i => Point(5 * i)).ToArray();
        // End points link to themselves at one index. In Line(3), the first point lists (p0, p1)
        // and the last lists (p1, p2).
        for (int i = 0; i < count; i++) Link(points[i], points[Math.Max(i - 1, 0)], points[Math.Min(i + 1, count - 1)]);
        return points;
    }

    TrainBehaviour Train(GameObject start, float speed = 5)
    {
        // The train is solid and sits on its start point. Its wagons lie on z = -10, ten units off
        // the track, so their unit boxes touch no waypoint or gate.
        TrainBehaviour train = Box("Player", start.transform.position.x, start.transform.position.z, false).AddComponent<TrainBehaviour>();
        train.trainSpeed = speed;
        wagons = Enumerable.Range(0, 6).Select(i => Box("Wagon", 2 * i, -10, false)).ToArray();
        foreach (GameObject wagon in wagons) wagon.AddComponent<Renderer>();
        shield = new GameObject("Shield").AddComponent<Renderer>();
        slider = new GameObject("Slider").AddComponent<Slider>();
        Engine.Set(train, "trainWagons", wagons);
        Engine.Set(train, "waypointsManager", track);
        Engine.Set(train, "playerStart", start);
        Engine.Set(train, "shieldRenderer", shield);
        Engine.Set(train, "railcarsSlider", slider);
        Engine.Set(train, "gameBehaviour", game);
        return train;
    }

    TrainShooting Canon()
    {
        TrainShooting shooter = new GameObject("Canon").AddComponent<TrainShooting>();
        // The prefab stays out of the scene and keeps the default tag. The canon stays at the
        // origin with no collider.
        GameObject bullet = Engine.Prefab(new GameObject("Bullet"));
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<BoxCollider>();
        Engine.Set(shooter, "bulletPrefab", bullet);
        Engine.Set(shooter, "gameBehaviour", game);
        return shooter;
    }

    int Shown() => wagons.Count(wagon => wagon.GetComponent<Renderer>().enabled);

    static GameObject[] Last(TrainBehaviour train) => train.lastWaypointsList.Select(t => t.gameObject).ToArray();

    static IEnumerable<GameObject> Bullets() => Engine.objects.Where(o => o.name == "Bullet(Clone)");

    [Fact]
    public void TrainRunsFromItsStartAndLeavesAJunctionByTheOtherPath()
    {
        // decoy lies straight ahead of c at (15, 0) but is in none of c's paths, so reaching x and
        // then y shows that the train follows the path lists.
        GameObject before = Point(-5), a = Point(0), b = Point(5), c = Point(10), decoy = Point(15), x = Point(15, 5), y = Point(20, 5);
        Link(before, a, a);
        Link(a, before, b);
        Link(b, a, c);
        Link(decoy, c, c);
        Link(c, b, x); // came from paths[0]: leaves by paths[1]
        Link(x, y, c); // came from paths[1]: leaves by paths[0]
        Link(y, x, x);
        TrainBehaviour train = Train(a);
        game.SetState(State.NIVEAU);

        // Two frames at speed 5 leave the train 0.1 along +x from a, toward b.
        Run(0.04f);
        Near(new Vector3(0.1f, 0, 0), train.transform.position);
        Run(4.5f);
        Assert.Equal(new[] { c, x, y }, Last(train));
    }

    [Fact]
    public void TrainWaitsAtASummitForThePlayerToPickAnExit()
    {
        GameObject[] line = Line(3);
        GameObject summit = Point(15), up = Point(20, 5), down = Point(20, -5);
        summit.GetComponent<Waypoint>().allowAlternatePath = true;
        Link(line[2], line[1], summit);
        Link(summit, up, down, line[2]);
        Link(up, summit, summit);
        Link(down, summit, summit);
        TrainBehaviour train = Train(line[0]);
        game.SetState(State.NIVEAU);

        Run(4); // there since 3 s
        Near(summit.transform.position, train.transform.position);
        // From paths[2] Right takes paths[1]; from paths[1] Right takes paths[0]; from paths[0] Left takes paths[1].
        foreach ((string button, GameObject exit) in new[] { ("Player_1_GoRight", down), ("Player_1_GoRight", up), ("Player_1_GoLeft", down) })
        {
            // A press lasts one frame. Up and down list the summit twice, so the train returns
            // whichever way it leaves, and the next pass arrives from the exit just taken.
            Engine.Press(button);
            Run(2);
            Assert.Equal(exit, Last(train).Last());
            Run(1); // back on the summit
        }
    }

    [Fact]
    public void TrainWithNegativeSpeedRunsTheListBackwardsAndWraps()
    {
        GameObject a = Point(0), b = Point(5), c = Point(5, 5), d = Point(0, 5);
        TrainBehaviour train = Train(a, -5);
        game.SetState(State.NIVEAU);

        Run(4.5f); // from waypoint 0 to the last one, down to waypoint 0, and on to the last one
        Assert.Equal(new[] { c, b, a }, Last(train));
        // The legs a-d, d-c, c-b and b-a, five units each, use 20 of the 22.5 units that 4.5 s at
        // speed 5 gives. The train stands at 2.4 along a-d, 0.1 short, as in the first test.
        Near(new Vector3(0, 0, 2.4f), train.transform.position);
    }

    [Fact]
    public void GatesShowAndHideWagonsAndTheSliderShowsTheCount()
    {
        TrainBehaviour train = Train(Line(12)[0]);
        string[] gates = { "AddAWagon", "AddAWagon", "AddAWagon", "AddAWagon", "AddAWagon", "AddAWagon", "AddAWagon",
                           "SubstractAWagon", "ShieldBonus", "SubstractAWagon" };
        // Gates at 2.5, 7.5, ..., 47.5 lie midway between points, so the train meets one a second:
        // seven AddAWagon, then SubstractAWagon, ShieldBonus and a last SubstractAWagon.
        for (int i = 0; i < gates.Length; i++) Box(gates[i], 2.5f + 5 * i, 0, true); // one a second
        game.SetState(State.NIVEAU);

        for (int count = 1; count <= 6; count++)
        {
            Run(1);
            Assert.Equal(count, Shown());
            Assert.True(wagons[count - 1].GetComponent<Renderer>().enabled);
            Assert.Equal(count, slider.value);
        }
        Run(1); // a seventh AddAWagon: no wagon left to show
        Assert.Equal(6, slider.value);
        Run(1);
        Assert.False(wagons[5].GetComponent<Renderer>().enabled);
        Assert.Equal(5, Shown());
        Assert.Equal(5, slider.value);
        // These two seconds cover the shield gate and the last SubstractAWagon, which removes
        // nothing while the train is shielded.
        Run(2); // shielded
        Assert.Equal(5, Shown());
        Assert.Equal(5, slider.value);
    }

    [Fact]
    public void SpeedBonusSpeedsTheTrainUpWithinItsLimitForAWhile()
    {
        TrainBehaviour train = Train(Line(12)[0]);
        GameObject[] bonuses = { Box("SpeedBonus", 2, 0, true), Box("SpeedBonus", 4, 0, true), Box("SpeedBonus", 6, 0, true) };
        game.SetState(State.NIVEAU);

        Run(1.5f); // 5 * 1.5 * 1.5; a third boost would pass trainSpeedLimit
        Assert.Equal(11.25f, train.trainSpeed);
        // All three bonuses leave the scene, the third too, though it gave no boost.
        Assert.All(bonuses, bonus => Assert.DoesNotContain(bonus, Engine.objects));
        Run(3); // bonusDuration from the first pickup
        Assert.Equal(5, train.trainSpeed);
    }

    [Fact]
    public void ShieldBonusMakesTheTrainInvulnerableForAWhile()
    {
        TrainBehaviour train = Train(Line(6)[0]);
        Box("ShieldBonus", 2.5f, 0, true);
        game.SetState(State.NIVEAU);

        Run(1);
        Assert.True(train.isItInvulnerable);
        Assert.True(shield.enabled);
        Run(4); // bonusDuration
        Assert.False(train.isItInvulnerable);
        Assert.False(shield.enabled);
    }

    [Fact]
    public void ShootFiresABulletAlongTheShootersForwardAtMostOnceIn1_5Seconds()
    {
        TrainShooting shooter = Canon();
        shooter.transform.rotation = Quaternion.Euler(0, 90, 0); // heading along +x
        game.SetState(State.NIVEAU);

        // The second press comes 0.5 s after the first, inside the 1.5 s that the test name allows
        // between shots, so only one bullet appears.
        Run(1.6f);
        Engine.Press("Player_1_Shoot");
        Run(0.5f);
        Engine.Press("Player_1_Shoot");
        Run(0.5f);
        GameObject bullet = Assert.Single(Bullets());
        Near(new Vector3(20, 0, 0), bullet.GetComponent<Rigidbody>().velocity);
        // The bullet spawns from the canon at the origin during the press frame's Update, after
        // that frame's movement pass, so it moves on 49 of the 50 frames: 49 × 0.02 × 20 = 19.6.
        Near(new Vector3(19.6f, 0, 0), bullet.transform.position);
        Near(new Vector3(0, 90, 270), bullet.transform.eulerAngles);
    }

    [Fact]
    public void ACollisionDestroysTheObjectTrainShootingSitsOn()
    {
        TrainShooting shooter = Canon();
        shooter.gameObject.AddComponent<BoxCollider>();
        // Engine reports a contact only when one of the two boxes has a Rigidbody. This box closes
        // 0.4 a frame and first overlaps at x = 0.6, on the sixth frame, while the state stays
        // MENU.
        Box("Bullet", 3, 0, false).AddComponent<Rigidbody>().velocity = new Vector3(-20, 0, 0);

        Run(0.2f);
        Assert.DoesNotContain(shooter.gameObject, Engine.objects);
    }

    [Fact]
    public void WaypointGizmosDrawAGreenLineToEachPathAndToTheLinkedWaypoint()
    {
        GameObject a = Point(0), b = Point(5), c = Point(5, 5), d = Point(0, 5);
        Link(a, b, c);
        Link(b, a);
        Link(c);
        Link(d);
        a.GetComponent<Waypoint>().linkedWaypoint = d;

        Engine.DrawGizmos();
        // Lines come in scene order of the waypoints, each waypoint's paths first and then its
        // linkedWaypoint. c and d, with empty lists and no link, draw nothing.
        Assert.Equal(new[] { (a, b), (a, c), (a, d), (b, a) }.Select(line => (line.Item1.transform.position, line.Item2.transform.position)),
                     Gizmos.lines.Select(line => (line.from, line.to)));
        Assert.All(Gizmos.lines, line => Assert.Equal(Color.green, line.color));
    }

    [Fact]
    public void OutsideARunningGameGatesAndShotsDoNothing()
    {
        Train(Line(8)[0]);
        Canon();
        // Contact begins one unit before each gate, at x 1.5, 16.5 and 31.5, which is 0.3, 3.3 and
        // 6.3 s at speed 5. One gate therefore falls in each phase below: MENU, ended and the new
        // game.
        foreach (float x in new[] { 2.5f, 17.5f, 32.5f }) Box("AddAWagon", x, 0, true); // passed at 0.3, 3.3 and 6.3 s

        // On the MENU screen.
        Run(2);
        Engine.Press("Player_1_Shoot");
        Run(1);
        Assert.Equal(0, Shown());
        Assert.Empty(Bullets());
        // Once the game has ended.
        game.SetState(State.NIVEAU);
        // NIVEAU followed by MENU ends a game and sets gameHasEnded.
        game.SetState(State.MENU);
        Run(1);
        Engine.Press("Player_1_Shoot");
        Run(1);
        Assert.Equal(0, Shown());
        Assert.Empty(Bullets());
        // A new game.
        game.SetState(State.NIVEAU);
        // NIVEAU again started a new game and cleared gameHasEnded. The gate at 6.3 s falls in
        // these two seconds.
        Run(2);
        Engine.Press("Player_1_Shoot");
        Run(0.1f);
        Assert.Equal(1, Shown());
        Assert.Single(Bullets());
    }
}
