/*
 * Builds a complete test scene in code and starts a host on it. Build first clears the engine and
 * network state. It then creates the level objects and fills their private serialized fields by
 * reflection through Set. Next it builds each player with MakePlayer, registers the players with
 * the server, attaches the main camera to player one and spawns the remaining networked objects.
 * The returned GameScene keeps the objects that the example reads each frame. Calling Build again
 * discards the previous scene, because it resets Engine.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Mirror;
using TMPro;
using UnityEngine;

/// <summary>
/// The engine's part: builds in code the objects that the game's scene holds, with their inspector
/// values, and starts the host the way the game does. The spawn points stand in a row along +z in
/// front of the wall, with the kill box on the left, the trap on the right and the finish behind.
/// </summary>
public class GameScene
{
    /// <summary>
    /// Players in creation order. Index 0 is the host's local player, because player i is
    /// registered on connection i and only connection 0 is made local.
    /// </summary>
    public readonly List<GameObject> Players = new List<GameObject>();
    public Transform SpawnPool, ImposterSpawnPoint, WinnerPoint;
    public CinemachineBasicMultiChannelPerlin Perlin;
    public TMP_Text TimerText, NameTag, DropdownText;
    public GameObject Body, ThirdPersonCamera, Trap;
    public Renderer TrapRenderer;
    public ParticleSystem Particles;
    public TMP_Dropdown DropdownWithoutPlaceholder, DropdownWithPlaceholder;
    public DropdownSample Dropdown;

    public static GameScene Build(string nickName, int players)
    {
        // Both resets come first. Engine.Reset empties the object list, coroutines and clock, and
        // Shutdown clears the connections. Without them, FindObjectsOfType and Clones would still
        // see objects from an earlier Build.
        Engine.Reset();
        NetworkServer.Shutdown();
        var scene = new GameScene();

        GameObject camera = Make("Main Camera", Vector3.zero);
        // The tag is what lets Camera.main find this camera.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // GetComponent yields the virtual camera only if adding CinemachineShake brought one along
        // through a RequireComponent. Otherwise it is null and the next line throws.
        var virtualCamera = Make("Virtual Camera", Vector3.zero).AddComponent<CinemachineShake>().GetComponent<CinemachineVirtualCamera>();
        scene.Perlin = virtualCamera.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        var networkManager = Make("Network Manager", Vector3.zero).AddComponent<NetworkManager>();
        var nickNameField = Make("Nickname Input", Vector3.zero).AddComponent<TMP_InputField>();
        // Set returns its target, so the configured ServerSettings is kept for the SatNickname
        // call further down.
        var serverSettings = Set(Make("Server Settings", Vector3.zero).AddComponent<ServerSettings>(), "_nickNameInputField", nickNameField);

        scene.SpawnPool = Make("Spawn Pool", Vector3.zero).AddComponent<SpawnPool>().transform;
        // Four points, all children of the pool, at world z 0, 2, 4 and 6 with y 1. For example,
        // "Spawn Point 3" stands at (0, 1, 6).
        for (int i = 0; i < 4; i++)
        {
            Make("Spawn Point " + i, new Vector3(0, 1, 2 * i), scene.SpawnPool);
        }
        // Stands apart from the row, two units behind the first spawn point.
        scene.ImposterSpawnPoint = Make("Imposter Spawn Point", new Vector3(0, 1, -2)).transform;
        Set(Make("Select Imposter", Vector3.zero).AddComponent<SelectImposter>(), "_imposterSpawnPoint", scene.ImposterSpawnPoint);

        scene.TimerText = Make("Timer Text", Vector3.zero).AddComponent<TextMeshProUGUI>();
        var timer = Set(Make("Timer", Vector3.zero).AddComponent<Timer>(), "_timerText", scene.TimerText);
        // A timer of one minute and zero seconds. The calls chain because each Set returns the
        // Timer.
        Set(Set(timer, "_minutes", 1), "_seconds", 0);

        // A trigger box centred at (6, 1, -1) with size (2, 2, 4), so it covers x 5 to 7, y 0 to 2
        // and z -3 to 1.
        GameObject trapTrigger = Box(Make("Trap Trigger", new Vector3(6, 1, -1)), new Vector3(2, 2, 4), true);
        // The renderer sits on the trigger object, so its material colour is what the example
        // prints as the trap's colour.
        scene.TrapRenderer = trapTrigger.AddComponent<Renderer>();
        scene.Trap = Make("Trap", new Vector3(6, 0, -1));
        // Inactive at the start, so FindObjectsOfType skips it and it gets no Start or Update
        // until something activates it.
        scene.Trap.SetActive(false);
        Set(Set(trapTrigger.AddComponent<TrapActivator>(), "_trap", scene.Trap), "_state", true);

        // Same size as the trap trigger on the opposite side: x -7 to -5, with the same y and z
        // ranges.
        GameObject killBox = Box(Make("Kill Box", new Vector3(-6, 1, -1)), new Vector3(2, 2, 4), true);
        killBox.tag = "KillBox";
        killBox.AddComponent<KillBox>();

        scene.WinnerPoint = Make("Winner Point", new Vector3(0, 1, -12)).transform;
        var suckerPoints = new List<Transform> { Make("Sucker Point", new Vector3(-2, 1, -12)).transform, Make("Sucker Point", new Vector3(2, 1, -12)).transform };
        var finishMovie = Set(Set(Make("Finish Movie", Vector3.zero).AddComponent<FinishMovie>(), "_vinnerPoint", scene.WinnerPoint), "_suckerPoints", suckerPoints);
        // The finish trigger at (0, 1, -6) with size (4, 2, 2) covers x -2 to 2 and z -7 to -5.
        // The winner point and the two sucker points stand beyond it at z -12.
        Set(Box(Make("Finish", new Vector3(0, 1, -6)), new Vector3(4, 2, 2), true).AddComponent<FinishTrigger>(), "_finishMovie", finishMovie);

        // Not a trigger, so overlapping another solid box sends no trigger messages, but
        // Physics.Raycast can still hit it. It spans z 9.5 to 10.5, past the last spawn point at z
        // 6.
        Box(Make("Wall", new Vector3(0, 1, 10)), new Vector3(6, 4, 1), false);

        // Prefabs are kept inactive, out of the running scene.
        GameObject cube = Box(Make("Cube", Vector3.zero), new Vector3(1, 1, 1), false);
        cube.AddComponent<NetworkIdentity>();
        // Being inactive, the prefab is skipped by FindObjectsOfType, and
        // NetworkServer.SpawnObjects leaves its NetworkIdentity unspawned. Its Instantiate copies
        // are active and named "Cube(Clone)", which is the name Clones counts.
        cube.SetActive(false);
        // A 2 by 2 by 2 trigger box, so each active copy gets trigger messages with any enabled
        // collider it overlaps.
        GameObject projectile = Box(Make("Projectile", Vector3.zero), new Vector3(2, 2, 2), true);
        projectile.AddComponent<CumProjectile>();
        projectile.SetActive(false);

        scene.DropdownText = Make("Dropdown Text", Vector3.zero).AddComponent<TextMeshProUGUI>();
        scene.DropdownWithoutPlaceholder = Make("Dropdown", Vector3.zero).AddComponent<TMP_Dropdown>();
        scene.DropdownWithPlaceholder = Make("Dropdown With Placeholder", Vector3.zero).AddComponent<TMP_Dropdown>();
        // The placeholder dropdown starts at -1; the other keeps 0, the default of an int field.
        scene.DropdownWithPlaceholder.value = -1;
        // The three names must match DropdownSample's non-public fields exactly, or Set throws.
        scene.Dropdown = Set(Set(Set(Make("Dropdown Sample", Vector3.zero).AddComponent<DropdownSample>(), "text", scene.DropdownText),
            "dropdownWithoutPlaceholder", scene.DropdownWithoutPlaceholder), "dropdownWithPlaceholder", scene.DropdownWithPlaceholder);

        // players must be at least 1, since Players[0] is read below. With 0 or less the list
        // stays empty and that read throws.
        for (int i = 0; i < players; i++)
        {
            scene.Players.Add(MakePlayer("Player " + (i + 1), cube, projectile));
        }

        // The nickname is in the field before SatNickname and StartHost are called, in that order.
        nickNameField.text = nickName;
        serverSettings.SatNickname();
        networkManager.StartHost();
        for (int i = 0; i < players; i++)
        {
            // Each call also spawns its player and marks it as such, so SpawnObjects later passes
            // over the players.
            NetworkServer.AddPlayerForConnection(new NetworkConnectionToClient(i), scene.Players[i]);
        }
        GameObject local = scene.Players[0];
        // SetParent keeps the camera's world position, so it is then moved explicitly to half a
        // unit above the player, e.g. (0, 0.5, 0) for a player at the origin.
        camera.transform.SetParent(local.transform);
        camera.transform.position = local.transform.position + new Vector3(0, 0.5f, 0);
        // The player's children, in order: third-person camera, gun, body and name tag.
        scene.Particles = local.transform.GetChild(1).GetComponent<ParticleSystem>();
        scene.Body = local.transform.GetChild(2).gameObject;
        scene.ThirdPersonCamera = local.transform.GetChild(0).gameObject;
        scene.NameTag = local.transform.GetChild(3).GetComponent<TMP_Text>();
        // Spawns the active objects whose NetworkIdentity is not yet spawned, such as one added by
        // a NetworkBehaviour's RequireComponent. The players are already spawned, and the inactive
        // cube prefab is skipped.
        NetworkServer.SpawnObjects();
        return scene;
    }

    /// <summary>
    /// Each GameObject has exactly one Transform, so each active "(Clone)" object counts once.
    /// Inactive copies, and copies already removed by a due Destroy, are not counted.
    /// </summary>
    public static int Clones(string prefab) => Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == prefab + "(Clone)");

    /// <summary>
    /// The player is built at the origin, so the world positions given to its children equal the
    /// offsets they keep from it afterwards.
    /// </summary>
    private static GameObject MakePlayer(string name, GameObject cube, GameObject projectile)
    {
        GameObject player = Make(name, Vector3.zero);
        player.AddComponent<NetworkIdentity>();
        // Added before PlayerMovement so its size can be set. PlayerMovement's RequireComponent
        // then finds it and adds no second one. It is not a trigger.
        player.AddComponent<CharacterController>().size = new Vector3(1, 2, 1);
        player.AddComponent<Animator>();
        player.AddComponent<AudioSource>();
        player.AddComponent<RoomPlayer>();
        GameObject thirdPersonCamera = Make("Third Person Camera", new Vector3(0, 3, -4), player.transform);
        thirdPersonCamera.SetActive(false);
        Set(player.AddComponent<PlayerMovement>(), "_thirdPersonCamera", thirdPersonCamera);

        GameObject gun = Make("Gun", new Vector3(0.5f, 0.5f, 0.5f), player.transform);
        var shooting = Set(Set(player.AddComponent<PlayerShooting>(), "_gun", gun), "_particleSystem", gun.AddComponent<ParticleSystem>());
        // _range and _coolDown must be float fields, because SetValue with a boxed float throws on
        // a field of another type.
        Set(Set(Set(shooting, "_projectile", projectile), "_range", 12f), "_coolDown", 0.5f);

        GameObject body = Make("Body", Vector3.zero, player.transform);
        body.SetActive(false);
        Set(Set(Set(player.AddComponent<Death>(), "_playerShooting", shooting), "_thirdPersonPoint", thirdPersonCamera.transform), "_body", body);

        var nameTag = Make("Name Tag", new Vector3(0, 1.5f, 0), player.transform).AddComponent<TextMeshProUGUI>();
        nameTag.gameObject.AddComponent<LookAtCamera>();
        Set(player.AddComponent<NickNameInitializer>(), "_nickName", nameTag);
        Set(player.AddComponent<CubeSpawner>(), "_cubePrefab", cube);
        return player;
    }

    /// <summary>
    /// The parent is set before the position, so the given position is read as a world position
    /// rather than an offset.
    /// </summary>
    private static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        gameObject.transform.position = position;
        return gameObject;
    }

    /// <summary>
    /// The trigger flag matters to Engine.Step: only pairs with at least one trigger get
    /// OnTriggerEnter and OnTriggerExit.
    /// </summary>
    private static GameObject Box(GameObject gameObject, Vector3 size, bool isTrigger)
    {
        var collider = gameObject.AddComponent<Collider>();
        collider.size = size;
        collider.isTrigger = isTrigger;
        return gameObject;
    }

    // Sets a serialized field as the inspector does.
    public static T Set<T>(T target, string field, object value)
    {
        // GetField searches only the static type T for a non-public instance field, so a private
        // field declared on a base class is not found. A wrong name makes GetField return null and
        // the call throw, and a value of the wrong type throws too.
        typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        return target;
    }
}
