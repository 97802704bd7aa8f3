// Stand-in for the game's own types that the mod calls, in the global namespace as the game's are:
// the shared records (ZDO) and the views that peers hold of them, the scene, water, characters and
// the ragdoll. No network: two peers in one process share one ZDO.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class StableHash {
    // FNV-1a: any hash that is the same on every peer and in every run will do.
    public static int GetStableHashCode(this string text) {
        uint hash = 2166136261;
        foreach (char c in text) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public static class ZDOVars {
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
}

public sealed class ZDO {
    private readonly Dictionary<int, object> values = new Dictionary<int, object>();
    private long owner;
    private Vector3 position;
    private int prefab;

    public long GetOwner() { return owner; }
    public void SetOwner(long peer) { owner = peer; }
    public Vector3 GetPosition() { return position; }
    public void SetPosition(Vector3 p) { position = p; }
    public int GetPrefab() { return prefab; }
    public void SetPrefab(int hash) { prefab = hash; }

    public void Set(int key, object value) { values[key] = value; }
    public void Set(string name, object value) { Set(name.GetStableHashCode(), value); }

    private T Get<T>(int key, T fallback) {
        return values.TryGetValue(key, out var value) && value is T t ? t : fallback;
    }

    public int GetInt(string name, int fallback) { return Get(name.GetStableHashCode(), fallback); }
    public bool GetBool(string name) { return Get(name.GetStableHashCode(), false); }
    public long GetLong(int key, long fallback) { return Get(key, fallback); }
    public float GetFloat(int key, float fallback) { return Get(key, fallback); }
    public Vector3 GetVec3(int key, Vector3 fallback) { return Get(key, fallback); }
    public Quaternion GetQuaternion(int key, Quaternion fallback) { return Get(key, fallback); }
}

public sealed class ZNetView : MonoBehaviour {
    private readonly Dictionary<string, Action<long, object[]>> handlers = new Dictionary<string, Action<long, object[]>>();
    private ZDO zdo;
    private long peer;

    // Stand-in only: the game attaches the shared record and the peer that this copy runs on.
    public void Setup(ZDO record, long peerID) {
        zdo = record;
        peer = peerID;
    }

    public ZDO GetZDO() { return zdo; }
    public bool IsValid() { return zdo != null; }
    public bool IsOwner() { return zdo != null && zdo.GetOwner() == peer; }

    public void Register<T1, T2, T3, T4>(string name, Action<long, T1, T2, T3, T4> handler) {
        handlers[name] = (sender, a) => handler(sender, (T1)a[0], (T2)a[1], (T3)a[2], (T4)a[3]);
    }

    // The call reaches the copy of this record on the peer that owns it, with this peer as sender.
    public void InvokeRPC(string name, params object[] args) {
        foreach (var other in FindObjectsOfType<ZNetView>(true)) {
            if (other.zdo == zdo && other.IsOwner() && other.handlers.TryGetValue(name, out var handler))
                handler(peer, args);
        }
    }
}

public sealed class ZNet {
    public static ZNet instance;
    public readonly List<ZDO> m_characters = new List<ZDO>();

    public List<ZDO> GetAllCharacterZDOS() { return m_characters; }
}

public sealed class ZNetScene {
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(int hash) { return m_prefabs.FirstOrDefault(p => p.name.GetStableHashCode() == hash); }

    // No zones stream in or out here: every area is loaded.
    public bool IsAreaReady(Vector3 point) { return true; }
}

public sealed class ZoneSystem {
    public static ZoneSystem instance;
    public float m_waterLevel;
}

public enum LiquidType { Water, All }

public static class Floating {
    // The water is flat and everywhere, at the zone system's level.
    public static float GetLiquidLevel(Vector3 point, float waveFactor, LiquidType type) {
        return ZoneSystem.instance.m_waterLevel;
    }
}

public class Character : MonoBehaviour {
    public float m_health = 100f;

    // Health lives on the character's record, where the owner of a corpse reads it too.
    public bool IsDead() {
        var view = GetComponent<ZNetView>();
        return view != null && view.GetZDO().GetFloat(ZDOVars.s_health, m_health) <= 0f;
    }
}

public class Humanoid : Character { }

public sealed class Player : Humanoid {
    public static Player m_localPlayer;

    // Only the players in the scene count; a prefab stays inactive.
    public static List<Player> GetAllPlayers() { return FindObjectsOfType<Player>().ToList(); }

    // Nobody teleports here.
    public bool IsTeleporting() { return false; }

    public long GetPlayerID() { return GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_playerID, 0L); }
}

public sealed class Ragdoll : MonoBehaviour {
    public bool m_float;
    public float m_floatOffset;

    // The game sets its ragdoll up here; the mod's postfix takes it over.
    private void Awake() { }
}

public interface Interactable {
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public sealed class ItemDrop {
    public sealed class ItemData { }
}
