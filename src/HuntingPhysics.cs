/*
 * Turns each networked ragdoll into a corpse that is simulated by one peer and mirrored on the
 * others. A Harmony postfix on Ragdoll.Awake moves the ragdoll's children under a new visual
 * object and attaches the physics, push and use components. HuntingCorpsePhysics keeps every part
 * kinematic unless this peer owns the object, a player is within 60 units, and ground or water
 * support was found. While the parts simulate, the root follows their average position, and every
 * 0.5 s the changed part poses go into the ZDO, which other peers blend toward. Non-owners report
 * local player bumps by RPC, which the owner checks before applying a small velocity change. ZDO
 * flags shared by every peer hide the visual and gate pushes.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

[BepInPlugin(Guid, "HuntingPhysics", "1.0.0")]
public sealed class HuntingPhysics : BaseUnityPlugin {
    private const string Guid = "mastery.huntingphysics";
    internal static ManualLogSource Log;

    private void Awake() {
        // Stored statically so the physics class can log a warning without a plugin reference.
        Log = Logger;
        // Applies every HarmonyPatch class in this assembly, which includes the nested
        // RagdollAwake.
        new Harmony(Guid).PatchAll(typeof(HuntingPhysics).Assembly);
    }

    [HarmonyPatch(typeof(Ragdoll), "Awake")]
    private static class RagdollAwake {
        /// <summary>
        /// Runs after the game's own Ragdoll.Awake, so m_float and m_floatOffset are already set;
        /// ragdolls without a valid ZNetView are left untouched.
        /// </summary>
        private static void Postfix(Ragdoll __instance) {
            var root = __instance.gameObject;
            var network = root.GetComponent<ZNetView>();
            if (network == null || !network.IsValid()) return;
            // The parts move under a separate visual, so the root can follow their average without
            // dragging them, and destroying the root destroys the visual.
            var model = new GameObject(root.name + "Visual");
            model.transform.position = root.transform.position;
            while (root.transform.childCount > 0) root.transform.GetChild(0).SetParent(model.transform);
            // The use component sits on the visual, so its parts can find it through
            // GetComponentInParent.
            model.AddComponent<HuntingCorpseUse>().View = network;
            var physics = root.AddComponent<HuntingCorpsePhysics>();
            physics.Initialize(model, model.GetComponentsInChildren<Rigidbody>(), network,
                               __instance.m_float, __instance.m_floatOffset);
            // Only the owner places the corpse and sets the ready flag; other peers take the pose
            // from the ZDO.
            if (!network.IsOwner()) return;
            // Placement may wait for ground, which FixedUpdate finds later; pushes need the flag.
            physics.PlaceAboveTerrain();
            network.GetZDO().Set("MasteryHuntReady", true);
        }
    }
}

public sealed class HuntingCorpsePhysics : MonoBehaviour {
    /// <summary>
    /// Holds how many parts the owner last saved; readers trust stored poses only when it equals
    /// their own part count.
    /// </summary>
    private const string PoseCount = "MasteryHuntTestPoseCount";
    private GameObject model;
    private Rigidbody[] bodies;
    private ZNetView view;
    private Collider originalCollider;
    /// <summary>
    /// Hashed ZDO keys per part index, built once in Initialize and reused for every save and read.
    /// </summary>
    private int[] positionKeys, rotationKeys;
    /// <summary>
    /// The pose last written to the ZDO for each part, used to skip parts that barely moved.
    /// </summary>
    private Vector3[] lastPositions;
    private Quaternion[] lastRotations;
    private float nextSave;
    /// <summary>
    /// frozen mirrors the kinematic state last applied to the parts; wasOwner lets FixedUpdate
    /// detect an ownership change.
    /// </summary>
    private bool frozen, initialized, floats, wasOwner;
    private float floatOffset;
    private bool placed;
    private float nextGroundCheck;
    private float nextRangeCheck;
    private bool terrainReady;
    private bool nearPlayer;
    /// <summary>
    /// Buffers shared by every instance: a query first uses 96 hits, then 384, and only then an
    /// allocating query.
    /// </summary>
    private static readonly RaycastHit[] SupportHits = new RaycastHit[96];
    private static readonly RaycastHit[] CrowdedSupportHits = new RaycastHit[384];
    /// <summary>
    /// Keeps the saturation warning to a single log line per process.
    /// </summary>
    private static bool warnedSupportSaturation;

    public void Initialize(GameObject visual, Rigidbody[] parts, ZNetView network,
                           bool shouldFloat, float offset) {
        model = visual;
        bodies = parts;
        view = network;
        originalCollider = GetComponent<Collider>();
        floats = shouldFloat;
        floatOffset = offset;

        int n = bodies.Length;
        positionKeys = new int[n];
        rotationKeys = new int[n];
        lastPositions = new Vector3[n];
        lastRotations = new Quaternion[n];
        var data = view.GetZDO();
        // A stored pose from a skeleton with a different number of parts is ignored entirely.
        bool hasPose = data.GetInt(PoseCount, 0) == n;

        for (int i = 0; i < n; i++) {
            // Part 3, for example, uses the hashes of "MasteryHuntTestP3" and "MasteryHuntTestR3".
            positionKeys[i] = ("MasteryHuntTestP" + i).GetStableHashCode();
            rotationKeys[i] = ("MasteryHuntTestR" + i).GetStableHashCode();
            var body = bodies[i];
            // Every part starts kinematic; FixedUpdate releases them once the freeze conditions
            // clear.
            body.isKinematic = true;
            body.useGravity = true;
            body.detectCollisions = true;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.maxAngularVelocity = 5f;
            if (hasPose) {
                var p = data.GetVec3(positionKeys[i], body.position);
                // 900 is 30 squared, so a stored position more than 30 units from the root is
                // discarded.
                if (Finite(p) && (p - transform.position).sqrMagnitude < 900f) body.position = p;
                var r = data.GetQuaternion(rotationKeys[i], body.rotation);
                if (Finite(r)) body.rotation = r;
            }
            // The infinite x makes the first distance check in LateUpdate fail, so every part is
            // written on the first save.
            lastPositions[i] = new Vector3(float.PositiveInfinity, 0f, 0f);
            lastRotations[i] = Quaternion.identity;
        }
        // Starts frozen to match the kinematic parts set above.
        frozen = true;
        initialized = true;
        wasOwner = view.IsOwner();
        HuntingCorpsePush.Install(gameObject, bodies, view);
    }

    public bool PlaceAboveTerrain() {
        if (model == null || !model.activeInHierarchy) return false;
        // Syncs so collider bounds reflect transforms changed earlier this frame.
        Physics.SyncTransforms();
        float lift = 0f;
        bool found = false;
        var colliders = model.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++) {
            var c = colliders[i];
            if (!c.enabled || c.isTrigger || c.attachedRigidbody == null) continue;
            var box = c.bounds;
            if (!Support(box.center, out var support)) continue;
            found = true;
            // Example: support at y = 10 under a collider whose bottom is 9.9 gives 10 + 0.08 −
            // 9.9 = 0.18; the largest lift over all colliders is applied, and a corpse already
            // above ground keeps lift 0.
            lift = Mathf.Max(lift, support.point.y + 0.08f - box.min.y);
        }
        // A floating corpse over water counts as supported even when no ground is found.
        if (!(found || WaterSupport())) return false;
        if (lift > 0f) foreach (var body in bodies) body.position += Vector3.up * lift;
        Physics.SyncTransforms();
        placed = true;
        terrainReady = true;
        // Delays FixedUpdate's next ground check by half a second.
        nextGroundCheck = Time.unscaledTime + 0.5f;
        return true;
    }

    internal static bool Finite(Vector3 v) {
        return Valid(v.x) && Valid(v.y) && Valid(v.z);
    }

    private static bool Finite(Quaternion q) {
        return Valid(q.x) && Valid(q.y) && Valid(q.z) && Valid(q.w) &&
               q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w > 0.01f;
    }

    private static bool Valid(float f) {
        return !float.IsNaN(f) && !float.IsInfinity(f);
    }

    private bool WaterSupport() {
        // Only floating corpses qualify, and only once the zone system and the area around the
        // root are loaded.
        if (!floats || ZoneSystem.instance == null) return false;
        if (ZNetScene.instance == null || !ZNetScene.instance.IsAreaReady(transform.position)) return false;
        Vector3 point = transform.position;
        float water = ZoneSystem.instance.m_waterLevel;
        // The root must be within 12 units of sea level, and the sampled water level within 12
        // units of it.
        if (point.y > 3000f || point.y > water + 12f || point.y < water - 12f) return false;
        float liquid = Floating.GetLiquidLevel(point, 1f, LiquidType.Water);
        return Valid(liquid) && Mathf.Abs(liquid - water) <= 12f;
    }

    private bool Support(Vector3 point, out RaycastHit support) {
        int mask = LayerMask.GetMask("terrain", "static_solid", "piece", "Default");
        var hits = SupportHits;
        // The ray starts 2 units above the point and runs 12 down, covering from 2 above to 10
        // below.
        int count = Physics.RaycastNonAlloc(point + Vector3.up * 2f, Vector3.down,
                                            hits, 12f, mask, QueryTriggerInteraction.Ignore);
        // A full buffer may mean hits were cut off, so the query is repeated with a larger buffer
        // and then without a limit.
        if (count == hits.Length) {
            hits = CrowdedSupportHits;
            count = Physics.RaycastNonAlloc(point + Vector3.up * 2f, Vector3.down,
                                            hits, 12f, mask, QueryTriggerInteraction.Ignore);
            if (count == hits.Length) {
                hits = Physics.RaycastAll(point + Vector3.up * 2f, Vector3.down,
                                          12f, mask, QueryTriggerInteraction.Ignore);
                count = hits.Length;
                if (!warnedSupportSaturation) {
                    warnedSupportSaturation = true;
                    HuntingPhysics.Log.LogWarning("HUNT_PHYSICS support query exceeded reusable buffer; full safety query used");
                }
            }
        }
        support = default;
        float nearest = float.MaxValue;
        for (int i = 0; i < count; i++) {
            var h = hits[i];
            // Before placement the root height is the reference, afterwards the queried point.
            float maximumY = placed ? point.y + 0.5f : transform.position.y + 0.5f;
            // Surfaces steeper than a normal y of 0.2 cannot hold the corpse.
            if (h.collider == null || h.normal.y < 0.2f) continue;
            // Terrain always counts, but other surfaces more than 0.5 units above the reference
            // are roofs or overhangs and are skipped.
            if (h.collider.gameObject.layer != LayerMask.NameToLayer("terrain") &&
                h.point.y > maximumY) continue;
            // Parts of this or any other corpse, and characters below, are never taken as ground.
            if (h.collider.GetComponentInParent<HuntingCorpseUse>() != null ||
                h.collider.transform.IsChildOf(model.transform)) continue;
            if (h.collider.GetComponentInParent<Character>() != null) continue;
            // The nearest hit below the start point is the highest usable surface.
            if (h.distance < nearest) { nearest = h.distance; support = h; }
        }
        return nearest < float.MaxValue;
    }

    /// <summary>
    /// 3600 is 60 squared; local Player objects are checked first, then every ZDO from
    /// GetAllCharacterZDOS.
    /// </summary>
    private bool PlayerNearby() {
        foreach (var p in Player.GetAllPlayers()) {
            if (p != null && !p.IsDead() && (p.transform.position - transform.position).sqrMagnitude <= 3600f)
                return true;
        }
        if (ZNet.instance != null) {
            foreach (var data in ZNet.instance.GetAllCharacterZDOS()) {
                if (data != null && (data.GetPosition() - transform.position).sqrMagnitude <= 3600f)
                    return true;
            }
        }
        return false;
    }

    private void FixedUpdate() {
        if (!initialized || model == null || !model.activeSelf || view == null || !view.IsValid()) return;
        bool owner = view.IsOwner();
        // On an ownership change all parts freeze, placement is reset and the stored pose is
        // snapped in; a new owner then places the corpse again.
        if (owner != wasOwner) {
            foreach (var body in bodies) body.isKinematic = true;
            frozen = true;
            placed = false;
            terrainReady = false;
            wasOwner = owner;
            // Zero forces the range check on this same step.
            nextRangeCheck = 0f;
            ReadRemotePose(true);
            if (owner) PlaceAboveTerrain();
        }
        if (Time.unscaledTime >= nextRangeCheck) {
            nextRangeCheck = Time.unscaledTime + 0.5f;
            nearPlayer = PlayerNearby();
        }
        bool playerAway = !nearPlayer;
        // Only the owner checks support, and only with a player near, twice per unscaled second.
        if (owner && !playerAway && Time.unscaledTime >= nextGroundCheck) {
            nextGroundCheck = Time.unscaledTime + 0.5f;
            terrainReady = Support(transform.position, out _) || WaterSupport();
            if (terrainReady && !placed) PlaceAboveTerrain();
        }
        // Any one condition freezes: not owner, no player in range, no support, or not yet placed.
        bool shouldFreeze = !owner || playerAway || !terrainReady || !placed;
        if (shouldFreeze != frozen) {
            frozen = shouldFreeze;
            foreach (var body in bodies) {
                body.isKinematic = shouldFreeze;
                // Parts may be asleep after being kinematic, so they are woken to resume
                // simulation.
                if (!shouldFreeze) body.WakeUp();
            }
        }
        if (frozen) return;

        foreach (var body in bodies) {
            // Buoyancy is considered only for parts less than 4 units above sea level.
            if (floats && ZoneSystem.instance != null &&
                body.position.y < ZoneSystem.instance.m_waterLevel + 4f) {
                var center = body.worldCenterOfMass + Vector3.up * floatOffset;
                // Depth below the liquid surface in 0.5-unit steps, clamped to 0..6; a center 0.75
                // units under gives 1.5.
                float submerged = Mathf.Clamp((Floating.GetLiquidLevel(center, 1f,
                    LiquidType.All) - center.y) / 0.5f, 0f, 6f);
                if (submerged > 0f) {
                    // With submerged 1.5 and a 0.02 s step this adds 20 × 1.5 × 0.02 = 0.6 units/s
                    // upward, then velocity is scaled by 0.925 as drag.
                    body.AddForce(Vector3.up * (20f * submerged * Time.fixedDeltaTime),
                                  ForceMode.VelocityChange);
                    body.linearVelocity *= 1f - 0.05f * submerged;
                }
            }
            // 36 is 6 squared, so any part faster than 6 units/s is cut back to 6.
            if (body.linearVelocity.sqrMagnitude > 36f)
                body.linearVelocity = Vector3.ClampMagnitude(body.linearVelocity, 6f);
        }
    }

    private void LateUpdate() {
        // Runs on every peer, so hunt state and remote poses apply everywhere.
        if (!initialized || model == null || view == null || !view.IsValid()) return;
        var data = view.GetZDO();
        bool hunted = data.GetBool("MasteryHuntDone");
        // Disabled every frame, so the root's own collider never collides; the parts do instead.
        if (originalCollider != null) originalCollider.enabled = false;
        // The visual is hidden once the hunt is done and shown again if the flag clears.
        if (model.activeSelf == hunted) model.SetActive(!hunted);
        if (hunted) return;

        if (!view.IsOwner()) {
            ReadRemotePose(false);
            return;
        }

        // A frozen owner neither moves the root nor writes poses.
        if (frozen) return;
        Vector3 center = Vector3.zero;
        foreach (var body in bodies) center += body.position;
        center /= bodies.Length;
        if (!Finite(center)) return;
        // The root follows the average part position so its network position tracks the corpse.
        transform.position = center;
        // Saves are throttled to once per half unscaled second.
        if (Time.unscaledTime < nextSave) return;
        nextSave = Time.unscaledTime + 0.5f;

        // 0.0001 is 1 cm squared; smaller moves are not written.
        if ((data.GetPosition() - center).sqrMagnitude > 0.0001f) data.SetPosition(center);
        for (int i = 0; i < bodies.Length; i++) {
            var body = bodies[i];
            // A part that moved under 1 cm and turned under 0.5 degrees since its last save is
            // skipped.
            if ((body.position - lastPositions[i]).sqrMagnitude < 0.0001f &&
                Quaternion.Angle(body.rotation, lastRotations[i]) < 0.5f) continue;
            data.Set(positionKeys[i], body.position);
            data.Set(rotationKeys[i], body.rotation);
            lastPositions[i] = body.position;
            lastRotations[i] = body.rotation;
        }
        // The count is written after the part keys, so readers see a complete set.
        data.Set(PoseCount, bodies.Length);
    }

    private void ReadRemotePose(bool snap) {
        var data = view.GetZDO();
        if (data.GetInt(PoseCount, 0) != bodies.Length) return;
        // Snap sets blend to 1; otherwise 1 − e^(−12·dt) gives about 0.18 at 60 fps, independent
        // of frame rate.
        float blend = snap ? 1f : 1f - Mathf.Exp(-12f * Time.unscaledDeltaTime);
        for (int i = 0; i < bodies.Length; i++) {
            var body = bodies[i];
            var p = data.GetVec3(positionKeys[i], body.position);
            var r = data.GetQuaternion(rotationKeys[i], body.rotation);
            // Stored poses more than 30 units from the ZDO position are ignored.
            if (!Finite(p) || !Finite(r) || (p - data.GetPosition()).sqrMagnitude > 900f) continue;
            // A gap over 5 units (25 squared) jumps straight to the stored pose instead of easing.
            if (snap || (p - body.position).sqrMagnitude > 25f) {
                body.position = p;
                body.rotation = r;
                continue;
            }
            body.position = Vector3.Lerp(body.position, p, blend);
            body.rotation = Quaternion.Slerp(body.rotation, r, blend);
        }
    }

    private void OnDisable() {
        // The visual is no longer a child of the root, so it is hidden by hand when the root is
        // disabled.
        if (model != null) model.SetActive(false);
    }

    private void OnDestroy() {
        // Destroying the root also destroys the separate visual.
        if (model != null) Destroy(model);
    }
}

public sealed class HuntingCorpsePush : MonoBehaviour {
    private const string Rpc = "MasteryHuntPushV1";
    /// <summary>
    /// Owner-side cooldown per sending peer, keyed by the RPC sender id.
    /// </summary>
    private readonly Dictionary<long, float> senderUntil = new Dictionary<long, float>();
    private ZNetView view;
    private Rigidbody[] bodies;
    /// <summary>
    /// nextSend throttles this peer's outgoing pushes; nextApply throttles all pushes the owner
    /// applies.
    /// </summary>
    private float nextSend, nextApply;

    /// <summary>
    /// Reuses an existing push component if present and gives each part a contact forwarder holding
    /// its index.
    /// </summary>
    public static void Install(GameObject root, Rigidbody[] parts, ZNetView network) {
        if (root == null || network == null || !network.IsValid()
            || parts == null || parts.Length == 0) return;
        var push = root.GetComponent<HuntingCorpsePush>();
        if (push == null) push = root.AddComponent<HuntingCorpsePush>();
        push.view = network;
        push.bodies = parts;
        // The handler receives the sending peer's id ahead of the four declared arguments.
        network.Register<long, int, Vector3, float>(Rpc, push.Receive);
        for (int i = 0; i < parts.Length; ++i) {
            if (parts[i] == null) continue;
            var contact = parts[i].GetComponent<HuntingCorpsePushContact>();
            if (contact == null) contact = parts[i].gameObject.AddComponent<HuntingCorpsePushContact>();
            contact.Target = push;
            contact.Part = i;
        }
    }

    internal void Contact(int part, Collision collision) {
        // Only a non-owner sends, and only while the part is a kinematic replica and the 0.2 s
        // send cooldown has passed.
        if (view == null || !view.IsValid() || view.IsOwner() || bodies == null ||
            part < 0 || part >= bodies.Length || bodies[part] == null || !bodies[part].isKinematic ||
            Time.unscaledTime < nextSend || collision == null || collision.contactCount == 0) return;
        var player = collision.collider == null ? null : collision.collider.GetComponentInParent<Player>();
        // Only the local, living, non-teleporting player that owns its own ZNetView can push.
        if (player == null || player != Player.m_localPlayer || player.IsDead() || player.IsTeleporting()) return;
        var playerView = player.GetComponent<ZNetView>();
        var body = player.GetComponent<Rigidbody>();
        if (playerView == null || !playerView.IsValid() || !playerView.IsOwner() || body == null) return;
        Vector3 self = body.linearVelocity;
        self.y = 0f;
        Vector3 relative = collision.relativeVelocity;
        relative.y = 0f;
        // The larger of the player's horizontal speed and the horizontal relative speed is used;
        // under 0.25 nothing is sent.
        float speed = Mathf.Max(self.magnitude, relative.magnitude);
        if (!Finite(speed) || speed < 0.25f) return;
        Vector3 point = collision.GetContact(0).point;
        nextSend = Time.unscaledTime + 0.2f;
        // Speed is capped at 6 before sending, matching the owner's accepted range.
        view.InvokeRPC(Rpc, player.GetPlayerID(), part, point, Mathf.Min(speed, 6f));
    }

    private void Receive(long sender, long character, int part, Vector3 point, float speed) {
        // The owner rejects out-of-range parts, non-finite values, and speeds outside 0.25..6.
        if (view == null || !view.IsValid() || !view.IsOwner() || bodies == null ||
            part < 0 || part >= bodies.Length || !Finite(point) || !Finite(speed) ||
            speed < 0.25f || speed > 6f || Time.unscaledTime < nextApply ||
            ZNet.instance == null) return;
        var data = view.GetZDO();
        var body = bodies[part];
        // Pushes need the hunt still open, the ready flag set, and a simulated, active part.
        if (data.GetBool("MasteryHuntDone") || !data.GetBool("MasteryHuntReady") ||
            body == null || body.isKinematic || !body.gameObject.activeInHierarchy) return;
        senderUntil.TryGetValue(sender, out float until);
        if (Time.unscaledTime < until) return;

        ZDO playerData = null;
        // The character ZDO must be owned by the sending peer and carry the non-zero player id it
        // sent.
        foreach (var candidate in ZNet.instance.GetAllCharacterZDOS()) {
            if (candidate != null && candidate.GetOwner() == sender &&
                candidate.GetLong(ZDOVars.s_playerID, 0L) == character && character != 0L) {
                playerData = candidate;
                break;
            }
        }
        if (playerData == null || ZNetScene.instance == null) return;
        var prefab = ZNetScene.instance.GetPrefab(playerData.GetPrefab());
        var prefabPlayer = prefab == null ? null : prefab.GetComponent<Player>();
        // The pushing player must be alive and within 4 units (16 squared) of the contact point.
        if (prefabPlayer == null || playerData.GetFloat(ZDOVars.s_health, prefabPlayer.m_health) <= 0f ||
            (playerData.GetPosition() - point).sqrMagnitude > 16f) return;
        bool nearBody = false;
        foreach (var collider in body.GetComponentsInChildren<Collider>()) {
            if (collider == null || !collider.enabled || collider.isTrigger ||
                collider.attachedRigidbody != body) continue;
            // The point must lie within 1.5 units (2.25 squared) of one of this part's own
            // colliders.
            if ((collider.ClosestPoint(point) - point).sqrMagnitude <= 2.25f) {
                nearBody = true;
                break;
            }
        }
        if (!nearBody) return;

        // Pushes go horizontally from the player toward the part's center of mass, falling back to
        // the contact point when the two nearly coincide.
        Vector3 direction = body.worldCenterOfMass - playerData.GetPosition();
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.01f) {
            direction = point - playerData.GetPosition();
            direction.y = 0f;
        }
        if (direction.sqrMagnitude < 0.01f || !Finite(direction)) return;
        senderUntil[sender] = Time.unscaledTime + 0.2f;
        nextApply = Time.unscaledTime + 0.075f;
        body.WakeUp();
        // Speed 3 gives 0.36 units/s; speed 6 gives 0.72, clamped to 0.6; tiny speeds rise to
        // 0.08.
        body.AddForceAtPosition(direction.normalized * Mathf.Clamp(speed * 0.12f, 0.08f, 0.6f),
                                point, ForceMode.VelocityChange);
    }

    private static bool Finite(float n) {
        return !float.IsNaN(n) && !float.IsInfinity(n);
    }

    private static bool Finite(Vector3 p) { return Finite(p.x) && Finite(p.y) && Finite(p.z); }
}

/// <summary>
/// Lives on each part so Unity's collision callbacks reach the shared push component; Stay repeats
/// pushes, throttled by nextSend.
/// </summary>
public sealed class HuntingCorpsePushContact : MonoBehaviour {
    internal HuntingCorpsePush Target;
    internal int Part;

    private void OnCollisionEnter(Collision collision) {
        if (Target != null) Target.Contact(Part, collision);
    }

    private void OnCollisionStay(Collision collision) {
        if (Target != null) Target.Contact(Part, collision);
    }
}

/// <summary>
/// What a player uses on a corpse. It sits on the visual, so any part finds it through
/// GetComponentInParent. Using it ends the hunt on every peer.
/// </summary>
public sealed class HuntingCorpseUse : MonoBehaviour, Interactable {
    /// <summary>
    /// Set by the Awake postfix to the corpse's ZNetView.
    /// </summary>
    internal ZNetView View;

    /// <summary>
    /// Any peer may interact; the flag it sets makes LateUpdate hide the visual everywhere.
    /// </summary>
    public bool Interact(Humanoid user, bool hold, bool alt) {
        if (View == null || !View.IsValid()) return false;
        View.GetZDO().Set("MasteryHuntDone", true);
        return true;
    }

    /// <summary>
    /// Items cannot be used on a corpse.
    /// </summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) {
        return false;
    }
}
