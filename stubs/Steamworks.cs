/*
 * Stand-in for Steam (a Facepunch-style Steamworks API), which cannot run here. Steam is not
 * running until the host says so. A lobby's data and members are kept by lobby id, so every copy
 * of the Lobby struct sees the same lobby; the overlay prints what it would open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;
        public override string ToString() => Value.ToString();
    }

    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId id)
        {
            Id = id;
        }
    }

    public enum Result
    {
        None = 0,
        OK = 1,
        Fail = 2
    }

    /// <summary>The host sets these when Steam runs, signed in as the local player.</summary>
    public static class SteamClient
    {
        public static bool IsValid { get; set; }
        public static SteamId SteamId { get; set; }
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled { get; set; }
    }

    public static class SteamFriends
    {
        public static void OpenUserOverlay(SteamId id, string type)
        {
            Console.WriteLine("Opening in the Steam overlay: " + type + " " + id);
        }
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        private static readonly Dictionary<ulong, Dictionary<string, string>> data = new Dictionary<ulong, Dictionary<string, string>>();
        private static readonly Dictionary<ulong, List<Friend>> members = new Dictionary<ulong, List<Friend>>();

        public Lobby(SteamId id)
        {
            Id = id;
        }

        public SteamId Id { get; }
        public IEnumerable<Friend> Members => MembersOf(Id).ToArray();
        public IEnumerable<KeyValuePair<string, string>> Data => DataOf(Id).ToArray();

        /// <summary>Empty when the key is unset, as Steam answers.</summary>
        public string GetData(string key) => DataOf(Id).TryGetValue(key, out string value) ? value : "";

        /// <summary>Not inlined, so a patch on it runs for every caller.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetData(string key, string value)
        {
            DataOf(Id)[key] = value;
        }

        /// <summary>The host's part: Steam's servers add and remove members.</summary>
        public void AddMember(SteamId id) => MembersOf(Id).Add(new Friend(id));
        public void RemoveMember(SteamId id) => MembersOf(Id).RemoveAll(f => f.Id.Value == id.Value);

        private static Dictionary<string, string> DataOf(ulong id) => Kept(data, id);
        private static List<Friend> MembersOf(ulong id) => Kept(members, id);

        private static T Kept<T>(Dictionary<ulong, T> byLobby, ulong id) where T : new()
        {
            if (!byLobby.TryGetValue(id, out T kept))
                byLobby[id] = kept = new T();
            return kept;
        }
    }
}
