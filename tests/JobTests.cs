/*
 * xUnit tests that run the mod through Host. The constructor rebuilds the world before each test,
 * and the record field, owned by OwnerPeer at the origin, backs the corpses a test spawns unless
 * the test makes its own. Both spawns the owner's and the second peer's copy beside the player at
 * x=-2 and runs 30 frames. Store writes per-part pose entries and a count straight into the
 * record. Host, the singletons and the stub engine's object list are static, so parallel runs are
 * turned off.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds its world through the host's part of the example, as the program joins the mod.
public sealed class JobTests {
    /// <summary>
    /// Field initializers run before the constructor body, so this record exists before NewWorld;
    /// Record needs no world.
    /// </summary>
    private readonly ZDO record = Host.Record(Host.OwnerPeer, Vector3.zero);
    private Player player;

    public JobTests() { Host.NewWorld(); }

    // The owner's copy and the second peer's, with the second peer's player 2 to the side.
    private (Corpse, Corpse) Both() {
        player = Host.AddPlayer(new Vector3(-2f, 0f, 0f));
        var owner = Host.Spawn(record, Host.OwnerPeer);
        var second = Host.Spawn(record, Host.SecondPeer);
        Host.Frames(30);
        return (owner, second);
    }

    private ZDO Store(int count, params Vector3[] pose) {
        // Entries go under MasteryHuntTestP0, P1 and so on. Entries left from an earlier call stay
        // when fewer are given.
        for (int i = 0; i < pose.Length; i++) record.Set(("MasteryHuntTestP" + i).GetStableHashCode(), pose[i]);
        // The count is written apart from the entries, so a test can give one that doesn't match
        // the three parts.
        record.Set("MasteryHuntTestPoseCount", count);
        return record;
    }

    [Fact]
    public void StartFreezesTheRagdollUnderItsVisual() {
        var owner = Host.Spawn(record, Host.OwnerPeer);
        // The root keeps no children: all three parts hang under another object, which Visual
        // finds.
        Assert.Equal(0, owner.Root.transform.childCount);
        Assert.All(owner.Parts, p => Assert.True(p.isKinematic && p.transform.IsChildOf(owner.Visual.transform) &&
                                                 p.GetComponent<HuntingCorpsePushContact>() != null));
    }

    [Fact]
    public void PlacementRestsEachColliderAboveTheGroundAndMarksTheCorpseReady() {
        var owner = Host.Spawn(record, Host.OwnerPeer);
        // The ground's top is 0 and each box bottom sits 0.08 above it. With a half height of 0.2,
        // each center is at 0.28, the height that later tests expect.
        Assert.All(owner.Parts, p => Assert.Equal(0.08f, p.GetComponent<Collider>().bounds.min.y, 4));
        Assert.True(record.GetBool("MasteryHuntReady"));
    }

    [Fact]
    public void TheOwnerSimulatesNearAPlayerAndClampsFastParts() {
        var (owner, second) = Both();
        Assert.False(owner.Parts[0].isKinematic);
        Assert.True(second.Parts[0].isKinematic);
        owner.Parts[1].linearVelocity = new Vector3(0f, 0f, 10f);
        Host.Frames(1);
        // A speed of 10 comes out as 6 after one frame.
        Assert.Equal(6f, owner.Parts[1].linearVelocity.magnitude, 4);
    }

    [Fact]
    public void TheOwnerWritesThePoseAndTheSecondPeerFollows() {
        var (owner, second) = Both();
        owner.Parts[2].position += new Vector3(0f, 0f, 3f);
        Host.Frames(1);
        // One frame is too soon for a write, and 60 more pass the 0.5 s interval. The center's z
        // is the mean of 0, 0 and 3, which is 1, and its y is the 0.28 part height.
        Assert.Equal(0f, record.GetPosition().z);
        Host.Frames(60);
        Assert.Equal(new Vector3(0f, 0.28f, 1f).ToString(), record.GetPosition().ToString());
        Assert.Equal(record.GetPosition(), owner.Root.transform.position);
        // The second peer's part 2 has followed to z=3, within two decimals.
        Assert.Equal(3f, second.Parts[2].position.z, 2);
    }

    [Fact]
    public void ABumpOnTheSecondPeerPushesTheOwnersPartAway() {
        var (owner, second) = Both();
        // The slow bump adds nothing and does not block the fast one. The fast one gives 12% of 2,
        // which is 0.24, along +x, away from the player at x=-2.
        Host.Bump(player, second.Parts[0], 0.2f);
        Host.Bump(player, second.Parts[0], 2f);
        Assert.Equal(new Vector3(0.24f, 0f, 0f).ToString(), owner.Parts[0].linearVelocity.ToString());
    }

    [Fact]
    public void UsingTheCorpseHidesItOnEveryPeerAndStopsSyncing() {
        var (owner, second) = Both();
        Assert.True(second.Parts[1].GetComponentInParent<Interactable>().Interact(player, false, false));
        // After use, this 3-unit move is not written. The record's z stays 0 through 30 frames,
        // which is 0.6 s and past one write interval.
        owner.Parts[0].position += new Vector3(0f, 0f, 3f);
        Host.Frames(30);
        Assert.False(owner.Visual.activeSelf || second.Visual.activeSelf);
        Assert.Equal(0f, record.GetPosition().z);
    }

    [Fact]
    public void DisablingTheCorpseHidesItsVisualAndDestroyingItDestroysIt() {
        var owner = Host.Spawn(record, Host.OwnerPeer);
        owner.Root.SetActive(false);
        Assert.False(owner.Visual.activeSelf);
        Object.Destroy(owner.Root);
        // The stub's == makes a destroyed object equal null, so this shows that the visual was
        // destroyed with the root.
        Assert.True(owner.Parts[0].transform.parent.gameObject == null);
    }

    [Fact]
    public void AStoredPoseIsUsedOnlyWhenItsCountMatchesAndOnlyForSaneEntries() {
        // Spawned on the second peer. Part 0 takes y=1 from its entry. The entry at x=30 and the
        // NaN one are not used, so parts 1 and 2 keep y=0 rather than a placed 0.28.
        var copy = Host.Spawn(Store(3, new Vector3(-1f, 1f, 0f), new Vector3(30f, 1f, 0f),
                                    new Vector3(float.NaN, 1f, 0f)), Host.SecondPeer);
        Assert.Equal("1, 0, 0", string.Join(", ", Array.ConvertAll(copy.Parts, p => p.position.y)));
        // A count of 2 against three parts: the old entries stay, but none is used.
        Store(2);
        Assert.Equal(0f, Host.Spawn(record, Host.SecondPeer).Parts[0].position.y);
    }

    [Fact]
    public void PlacementSkipsOtherCorpsesCharactersAndOverhangs() {
        Host.Spawn(record, Host.OwnerPeer);
        // Its parts start at 0.5, with bottoms at 0.3, above the first corpse's tops at 0.48. They
        // stay at 0.5, neither set onto that corpse nor dropped to the ground.
        var above = Host.Spawn(Host.Record(Host.OwnerPeer, new Vector3(0f, 0.5f, 0f)), Host.OwnerPeer);
        Assert.Equal(0.5f, above.Parts[0].position.y);
        // A character's box topped at 0.3 and a roof from 1.4 to 1.6 both lie over x 8 to 12,
        // where the next corpse's parts land. The parts still end at the ground height of 0.28.
        Host.Box("Wolf", new Vector3(10f, 0.15f, 0f), new Vector3(4f, 0.3f, 1f), "Default").AddComponent<Character>();
        Host.Box("Roof", new Vector3(10f, 1.5f, 0f), new Vector3(4f, 0.2f, 1f), "piece");
        var under = Host.Spawn(Host.Record(Host.OwnerPeer, new Vector3(10f, 0f, 0f)), Host.OwnerPeer);
        Assert.Equal(0.28f, under.Parts[0].position.y, 4);
    }

    [Fact]
    public void WithoutGroundOnlyAFloatingCorpseIsPlacedAndItsSunkenPartsRise() {
        player = Host.AddPlayer(new Vector3(198f, -21f, 0f));
        // The ground ends at x=50, so no support lies below either corpse at x=200. At y=-21 they
        // start one below the water at -20.
        var sinks = Host.Spawn(Host.Record(Host.OwnerPeer, new Vector3(200f, -21f, 5f)), Host.OwnerPeer);
        var floats = Host.Spawn(Host.Record(Host.OwnerPeer, new Vector3(200f, -21f, 0f)), Host.OwnerPeer, true);
        Host.Frames(1);
        Assert.True(sinks.Parts[0].isKinematic);
        Assert.False(floats.Parts[0].isKinematic);
        // One below the water level is two half-unit steps: 40 * 0.02 up, damped by 10%.
        Assert.Equal(0.72f, floats.Parts[0].linearVelocity.y, 4);
    }

    [Fact]
    public void ACrowdedSupportQueryStillFindsTheNearestSupportAndWarnsOnce() {
        // Beams run from y 0.8 up to 1.997, all above the parts, and the floor's top is at 0.3.
        for (int i = 0; i < 400; i++) Host.Box("Beam", new Vector3(0f, 0.8f + i * 0.003f, 0f), new Vector3(4f, 0.001f, 1f), "piece");
        Host.Box("Floor", new Vector3(0f, 0.15f, 0f), new Vector3(4f, 0.3f, 1f), "piece");
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        var owner = Host.Spawn(record, Host.OwnerPeer);
        Host.Spawn(Host.Record(Host.OwnerPeer, Vector3.zero), Host.OwnerPeer);
        Console.SetOut(console);
        // The part rests on the floor: 0.3 top plus 0.08 gap plus 0.2 half height makes 0.58.
        Assert.Equal(0.58f, owner.Parts[0].position.y, 4);
        // Two crowded placements give a single warning line.
        Assert.Single(log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void PartsStayFrozenWithNoPlayerNearAndOnAPeerThatDoesNotOwnThem() {
        var owner = Host.Spawn(record, Host.OwnerPeer);
        var second = Host.Spawn(record, Host.SecondPeer);
        // No character records exist yet, so the owner's parts stay frozen.
        Host.Frames(30);
        Assert.True(owner.Parts[0].isKinematic);
        // A character owned by a third peer, 50 away, is enough to wake the owner's parts. The
        // second peer's copy, which doesn't own the record, stays frozen.
        ZNet.instance.m_characters.Add(Host.Record(3, new Vector3(50f, 0f, 0f)));
        Host.Frames(30);
        Assert.False(owner.Parts[0].isKinematic);
        Assert.True(second.Parts[0].isKinematic);
    }

    [Fact]
    public void TheSecondPeerBlendsSnapsBeyondFiveAndIgnoresFarEntriesAndAnotherCount() {
        var copy = Host.Spawn(Store(3, new Vector3(-1f, 0f, 0f)), Host.SecondPeer);
        Store(3, new Vector3(-1f, 1f, 0f));
        Host.Frames(1);
        // Blending from 0 toward 1 over one 0.02 s frame at rate 12 gives 1 - e^-0.24, about
        // 0.213.
        Assert.Equal(1f - MathF.Exp(-12f * 0.02f), copy.Parts[0].position.y, 4);
        Store(3, new Vector3(-1f, 9f, 0f));
        Host.Frames(1);
        // The jump from about 0.21 to 9 is more than 5, so the part snaps.
        Assert.Equal(9f, copy.Parts[0].position.y);
        // A count of 2 is ignored. The entry at y=31 is then 22 from the part's 9 and is ignored
        // too, so the part stays at 9.
        Store(2, new Vector3(-1f, 20f, 0f));
        Host.Frames(1);
        Store(3, new Vector3(-1f, 31f, 0f));
        Host.Frames(1);
        Assert.Equal(9f, copy.Parts[0].position.y);
    }

    [Fact]
    public void ANewOwnerSnapsToTheSharedPoseAndPlacesTheParts() {
        var (owner, second) = Both();
        owner.Parts[0].position += new Vector3(0f, 0f, 4f);
        Host.Frames(30);
        // Ownership moves to the second peer. One frame later its copy simulates with the written
        // z=4 and sits at the placed 0.28, while the old owner's copy freezes.
        record.SetOwner(Host.SecondPeer);
        Host.Frames(1);
        Assert.True(owner.Parts[0].isKinematic);
        Assert.False(second.Parts[0].isKinematic);
        Assert.Equal(4f, second.Parts[0].position.z);
        Assert.Equal(0.28f, second.Parts[0].position.y, 4);
    }

    [Fact]
    public void TheOwnerRefusesForgedDeadFarThrottledAndLatePushes() {
        var (owner, second) = Both();
        var view = second.Root.GetComponent<ZNetView>();
        var body = owner.Parts[0];
        var player = ZNet.instance.m_characters[0];
        // Zeroes part 0's velocity and sends the push RPC from the second peer's view with player
        // ID 7 and speed 2. Reports whether the owner's part gained velocity along +x.
        bool Pushes(Vector3 point) {
            body.linearVelocity = Vector3.zero;
            view.InvokeRPC("MasteryHuntPushV1", Host.PlayerID, 0, point, 2f);
            return body.linearVelocity.x > 0f;
        }
        // The near face of part 0 at x=-1.3, at the part's center height.
        var contact = new Vector3(-1.3f, 0.28f, 0f);
        // The player's record is owned by peer 3, not by the sender, so the push is refused.
        player.SetOwner(3);
        Assert.False(Pushes(contact));
        player.SetOwner(Host.SecondPeer);
        player.Set(ZDOVars.s_health, 0f);
        Assert.False(Pushes(contact));
        player.Set(ZDOVars.s_health, 50f);
        // The contact moved 1.6 further out, to x=-2.9, is refused.
        Assert.False(Pushes(contact + new Vector3(-1.6f, 0f, 0f)));
        // The player moved 4 further away, to x=-6, is refused.
        player.SetPosition(new Vector3(-6f, 0f, 0f));
        Assert.False(Pushes(contact));
        player.SetPosition(new Vector3(-2f, 0f, 0f));
        Assert.True(Pushes(contact));
        // Five frames, 0.1 s, after an accepted push, another is refused. Six more frames let one
        // through, but only while MasteryHuntDone is false.
        Host.Frames(5);
        Assert.False(Pushes(contact));
        Host.Frames(6);
        record.Set("MasteryHuntDone", true);
        Assert.False(Pushes(contact));
        record.Set("MasteryHuntDone", false);
        Assert.True(Pushes(contact));
    }
}
