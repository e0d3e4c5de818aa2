/*
 * Stand-in for the game's own classes that the plug-in patches and reads, which cannot run here.
 * Their bodies do the little the game's would; the methods the plug-in patches are kept from
 * being inlined, so the patches run for every caller.
 */
using System.Runtime.CompilerServices;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public ulong playerSteamId;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public bool disconnectedMidGame;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public Lobby? currentLobby;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>The local player leaves the lobby.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect()
    {
        currentLobby = null;
    }

    /// <summary>Steam's answer to creating a lobby: a created lobby becomes the current one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SteamMatchmaking_OnLobbyCreated(Result result, Lobby lobby)
    {
        if (result == Result.OK)
            currentLobby = lobby;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public GameNetcodeStuff.PlayerControllerB[] allPlayerScripts;

    /// <summary>Four empty player slots.</summary>
    private void Awake()
    {
        Instance = this;
        allPlayerScripts = new GameNetcodeStuff.PlayerControllerB[4];
        for (int i = 0; i < allPlayerScripts.Length; i++)
        {
            GameObject slot = new GameObject("Player (" + i + ")");
            slot.transform.SetParent(transform, false);
            allPlayerScripts[i] = slot.AddComponent<GameNetcodeStuff.PlayerControllerB>();
        }
    }

    /// <summary>A player disconnected: their slot is freed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPlayerDC(int playerObjectNumber, ulong clientId)
    {
        GameNetcodeStuff.PlayerControllerB player = allPlayerScripts[playerObjectNumber];
        player.playerSteamId = 0;
        player.isPlayerControlled = false;
    }
}

/// <summary>The escape menu: a root canvas holding menuContainer, a column of absolutely placed button rows.</summary>
public class QuickMenuManager : MonoBehaviour
{
    public GameObject menuContainer;

    private void Awake()
    {
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        canvas.transform.SetParent(transform, false);
        menuContainer = new GameObject("MenuContainer", typeof(RectTransform));
        menuContainer.transform.SetParent(canvas.transform, false);
        string[] labels = { "Resume", "Invite Friends", "Settings", "Quit" };
        for (int i = 0; i < labels.Length; i++)
        {
            GameObject row = new GameObject(labels[i] + "Button", typeof(RectTransform), typeof(Button));
            RectTransform rect = (RectTransform)row.transform;
            rect.SetParent(menuContainer.transform, false);
            rect.sizeDelta = new Vector2(300f, 40f);
            rect.anchoredPosition = new Vector2(-600f, 200f - 60f * i);
            GameObject label = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            label.transform.SetParent(rect, false);
            label.GetComponent<TextMeshProUGUI>().text = labels[i];
        }
        menuContainer.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenQuickMenu()
    {
        menuContainer.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseQuickMenu()
    {
        menuContainer.SetActive(false);
    }

    /// <summary>The game lists the player in the menu; the list's own rows are not needed here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddUserToPlayerList(ulong steamId, string playerName, int playerObjectId)
    {
    }
}
