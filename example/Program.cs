// The start: plays the host's part (BepInEx loading the mod, the game spawning one ragdoll on two
// peers, a player bumping and using it) and prints what comes back. The tests use Host as well.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds each world and plays the host's part around the mod. The tests use it too, so every
/// static it touches carries over between calls in one process: the singletons,
/// Player.m_localPlayer and the plugin.
/// </summary>
public static class Host {
    /// <summary>
    /// OwnerPeer owns the corpse records that Program and the tests make, and SecondPeer owns the
    /// player's record. PlayerID is stored on that record under s_playerID.
    /// </summary>
    public const long OwnerPeer = 1, SecondPeer = 2, PlayerID = 7;
    /// <summary>
    /// Stays true after the first NewWorld, so the plugin component is created only once per
    /// process.
    /// </summary>
    private static bool loaded;

    // Ground whose top is y=0 from -50 to 50, water far below, the player's prefab, and the plugin,
    // which BepInEx loads once per run.
    public static void NewWorld() {
        // Destroys every root, inactive ones included, and each child goes with its root. The stub
        // destroys at once, so no later lookup finds anything from the last world.
        foreach (var t in Object.FindObjectsOfType<Transform>(true)) if (t.parent == null) Object.Destroy(t.gameObject);
        if (!loaded) new GameObject("BepInEx_Manager").AddComponent<HuntingPhysics>();
        loaded = true;
        // Fresh singletons drop the last world's character records and prefabs.
        ZNet.instance = new ZNet();
        ZNetScene.instance = new ZNetScene();
        // The water at -20 lies below the ground, so only a corpse spawned where there is no
        // ground (past 50 in x or z) can reach it.
        ZoneSystem.instance = new ZoneSystem { m_waterLevel = -20f };
        // Centered at -0.5 with height 1, so its top is y=0, and it covers x and z from -50 to 50.
        Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f), "terrain");
        var prefab = new GameObject("Player");
        // Made inactive before the Player is added, so its Awake waits. Player.GetAllPlayers skips
        // inactive objects and never counts this prefab.
        prefab.SetActive(false);
        prefab.AddComponent<Player>();
        // GetPrefab finds it by the hash of its name, which matches the prefab hash that AddPlayer
        // writes.
        ZNetScene.instance.m_prefabs.Add(prefab);
    }

    /// <summary>
    /// The collider is centered on at. A layer name that NameToLayer doesn't know gives -1.
    /// </summary>
    public static GameObject Box(string name, Vector3 at, Vector3 size, string layer) {
        var box = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        box.transform.position = at;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    public static ZDO Record(long owner, Vector3 at) {
        var record = new ZDO();
        record.SetOwner(owner);
        record.SetPosition(at);
        return record;
    }

    // The second peer's local player, 1.8 tall, with its character record.
    public static Player AddPlayer(Vector3 feet) {
        var record = Record(SecondPeer, feet);
        record.SetPrefab("Player".GetStableHashCode());
        record.Set(ZDOVars.s_playerID, PlayerID);
        ZNet.instance.m_characters.Add(record);
        // Centered 0.9 above the feet, so the 1.8 box stands on them. With the feet at x=-2, its
        // right face is at x=-1.7.
        var body = Box("Player", feet + new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.8f, 0.6f), "Default");
        body.AddComponent<ZNetView>().Setup(record, SecondPeer);
        // Kinematic, so Time.Frame never moves it, though Bump sets its velocity.
        body.AddComponent<Rigidbody>().isKinematic = true;
        // Replaces any local player left from an earlier call.
        return Player.m_localPlayer = body.AddComponent<Player>();
    }

    // One peer's copy of the record's ragdoll: three 0.6 x 0.4 x 0.6 parts one apart along x, made
    // inactive and then woken whole, as the game spawns a prefab.
    public static Corpse Spawn(ZDO record, long peer, bool floats = false) {
        var root = new GameObject("Boar_ragdoll");
        // Kept inactive while the parts are added. Ragdoll's Awake, and anything hooked to it,
        // first runs on SetActive(true) below, with all three parts present and m_float already
        // set.
        root.SetActive(false);
        root.transform.position = record.GetPosition();
        root.AddComponent<ZNetView>().Setup(record, peer);
        var parts = new Rigidbody[3];
        for (int i = 0; i < 3; i++) {
            // At a record position of y=0 the parts sit at x -1, 0 and 1. Each box is 0.4 high, so
            // it reaches 0.2 below its center, into the ground.
            var part = Box("Part" + i, record.GetPosition() + new Vector3(i - 1f, 0f, 0f), new Vector3(0.6f, 0.4f, 0.6f), "Default");
            part.transform.SetParent(root.transform);
            parts[i] = part.AddComponent<Rigidbody>();
        }
        root.AddComponent<Ragdoll>().m_float = floats;
        root.SetActive(true);
        return new Corpse { Root = root, Parts = parts };
    }

    public static void Frames(int count) {
        // Each frame is 0.02 s, so 50 frames make one second and 25 make the 0.5 s write interval
        // that Main prints.
        for (int i = 0; i < count; i++) Time.Frame();
    }

    // The local player walks into a part at the given speed along x.
    public static void Bump(Player player, Rigidbody part, float speed) {
        var body = player.GetComponent<Rigidbody>();
        body.linearVelocity = new Vector3(speed, 0f, 0f);
        // The contact is the point of the part's box nearest the player's center. With the player
        // at x=-2 and part 0 centered at x=-1, that point has x=-1.3.
        var point = part.GetComponent<Collider>().ClosestPoint(player.transform.position);
        // Reaches only the part's own components that have an OnCollisionEnter method. The
        // player's velocity becomes the relative velocity, and no physics runs.
        part.gameObject.SendMessage("OnCollisionEnter", new Collision(player.GetComponent<Collider>(), point, body.linearVelocity));
    }
}

public sealed class Corpse {
    public GameObject Root;
    public Rigidbody[] Parts;

    /// <summary>
    /// Read from Parts[0]'s current parent each time, so it follows any re-parenting done after the
    /// spawn rather than naming Root.
    /// </summary>
    public GameObject Visual { get { return Parts[0].transform.parent.gameObject; } }
}

public static class Program {
    public static void Main() {
        Host.NewWorld();
        var player = Host.AddPlayer(new Vector3(-2f, 0f, 0f));
        // Both copies below share this one record, owned by OwnerPeer.
        var record = Host.Record(Host.OwnerPeer, Vector3.zero);
        var owner = Host.Spawn(record, Host.OwnerPeer);
        var second = Host.Spawn(record, Host.SecondPeer);
        Console.WriteLine("Spawned at y=0 on two peers, parts sunk 0.2 into the ground; the player stands at x=-2.");
        // The offset of -0.2 turns each part center into its box bottom.
        Console.WriteLine($"Part bottoms after placement: {Heights(owner, -0.2f)}; MasteryHuntReady {record.GetBool("MasteryHuntReady")}");
        Host.Frames(30);
        Console.WriteLine($"After 30 frames the owner simulates: {!owner.Parts[0].isKinematic}, the second peer: {!second.Parts[0].isKinematic}");
        Console.WriteLine($"The owner wrote the center {record.GetPosition()} and {record.GetInt("MasteryHuntTestPoseCount", 0)} parts");
        Console.WriteLine($"Part centers, owner: {Heights(owner, 0f)}; second peer: {Heights(second, 0f)}");
        // The bump hits the second peer's copy, but the velocity is read on the owner's copy. A
        // ZNetView RPC reaches only the copy whose peer owns the record.
        Host.Bump(player, second.Parts[0], 0.1f);
        Console.WriteLine($"A bump at 0.1, under 0.25, pushes nothing: the owner's part stays at {owner.Parts[0].linearVelocity}");
        Host.Bump(player, second.Parts[0], 2f);
        Console.WriteLine($"A bump at 2 gives it {owner.Parts[0].linearVelocity}: 12% of 2, away from the player");
        Host.Frames(50);
        Console.WriteLine($"A second on, part 0 is at x={owner.Parts[0].position.x:F2} on the owner, " +
                          $"x={second.Parts[0].position.x:F2} on the second peer (written every 0.5 s)");
        // The search starts at part 1 and walks up its parents to the first Interactable.
        second.Parts[1].GetComponentInParent<Interactable>().Interact(player, false, false);
        Host.Frames(1);
        Console.WriteLine($"Used: MasteryHuntDone {record.GetBool("MasteryHuntDone")}; visual shown on the owner " +
                          $"{owner.Visual.activeSelf}, on the second peer {second.Visual.activeSelf}");
    }

    /// <summary>
    /// Each part's y plus offset, with two decimals, in part order.
    /// </summary>
    private static string Heights(Corpse corpse, float offset) {
        return string.Join(", ", corpse.Parts.Select(p => (p.position.y + offset).ToString("F2")));
    }
}
