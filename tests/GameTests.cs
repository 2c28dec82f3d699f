/*
 * Plays the example game scene frame by frame and checks what each gameplay script does. Every
 * test builds a fresh scene with GameScene.Build from a nickname and a player count, then advances
 * it through Play, which holds keys while stepping the engine. Positions are compared through
 * Near. The imposter choice depends on Unity's random state, so tests that need a given role
 * reseed it before building.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>
/// Each job of the game, played through the example's scene with held keys, 0.1 s a frame. With one
/// player, that player is the imposter: it starts at the imposter spawn point, held for a second.
/// </summary>
public class GameTests
{
    [Fact]
    public void HoldingDWalksTheLocalPlayerAlongX()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        // Ten idle frames wait out the one-second hold on the lone imposter, so only the next ten
        // frames of D move it.
        Play(10);
        Play(10, "d");
        Near(new Vector3(5, 1, -2), scene.Players[0].transform.position);
    }

    [Fact]
    public void EachPlayerStandsOnTheSpawnPointOfItsConnection()
    {
        GameScene scene = GameScene.Build("Alice", 3);
        // The imposter is skipped because it stands on the imposter spawn point instead; player i
        // is expected on child i of SpawnPool.
        foreach (GameObject player in scene.Players.Where(p => p.GetComponent<Imposter>() == null))
        {
            Near(scene.SpawnPool.GetChild(scene.Players.IndexOf(player)).position, player.transform.position);
        }
    }

    [Fact]
    public void OneImposterIsPickedAmongAllPlayersAndHeldAtItsSpawnPointForASecond()
    {
        var picked = new HashSet<int>();
        GameObject imposter = null;
        // Ten seeds with three players; picked must end up with more than one index, so the pick
        // has to change with the random state.
        for (int seed = 0; seed < 10; seed++)
        {
            Random.InitState(seed);
            GameScene scene = GameScene.Build("Alice", 3);
            imposter = Assert.Single(scene.Players, p => p.GetComponent<Imposter>() != null);
            Near(scene.ImposterSpawnPoint.position, imposter.transform.position);
            picked.Add(scene.Players.IndexOf(imposter));
        }
        Assert.True(picked.Count > 1);

        // This checks the imposter of the last seed's scene: still frozen after 0.9 s, with both
        // components back on at frame ten (1.0 s).
        Play(9);
        Assert.False(imposter.GetComponent<PlayerMovement>().enabled || imposter.GetComponent<CharacterController>().enabled);
        Play(1);
        Assert.True(imposter.GetComponent<PlayerMovement>().enabled && imposter.GetComponent<CharacterController>().enabled);
    }

    [Fact]
    public void TheTimerCountsDownAndStopsTheServerAtTheEnd()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        // The timer starts at one minute, and seconds are not zero-padded. Trace: 10 frames is 1 s
        // (0:59), plus 540 frames is 55 s (0:5), plus 49 frames is 59.9 s (still running), and the
        // 60th second stops the server.
        Assert.Equal("1:0", scene.TimerText.text);
        Play(10);
        Assert.Equal("0:59", scene.TimerText.text);
        Play(540);
        Assert.Equal("0:5", scene.TimerText.text);
        Play(49);
        Assert.True(NetworkServer.active);
        Play(1);
        Assert.False(NetworkServer.active);

        // At m:1 the next second shows m:0, not (m-1):59.
        scene = GameScene.Build("Alice", 1);
        // Set returns its target, so the private fields are set one after the other to 1 minute
        // and 1 second; two seconds later the text must read 1:0.
        GameScene.Set(GameScene.Set(Object.FindObjectOfType<Timer>(), "_minutes", 1), "_seconds", 1);
        Play(20);
        Assert.Equal("1:0", scene.TimerText.text);
    }

    [Fact]
    public void TheNameTagShowsTheNicknameTypedIn()
    {
        Assert.Equal("Alice", GameScene.Build("Alice", 1).NameTag.text);
    }

    [Fact]
    public void TheNameTagFacesTheWayTheCameraDoes()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        // The camera is turned diagonally, and after one frame the tag's forward must match it.
        Camera.main.transform.forward = new Vector3(1, -1, 1);
        Play(1);
        Near(Camera.main.transform.forward, scene.NameTag.transform.forward);
    }

    [Fact]
    public void ShootingTheWallShakesPlaysAndLeavesAShortLivedProjectileAfterEachCooldown()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        AudioSource sound = scene.Players[0].GetComponent<AudioSource>();
        // A single frame of fire from the start hits the wall. It starts the particles, the sound
        // and the Shoot flag, and puts a projectile at (0, 1.5, 9.5) with a shake amplitude of 5.
        Play(1, "fire1");
        Assert.True(scene.Particles.isPlaying && sound.isPlaying && scene.Players[0].GetComponent<Animator>().GetBool("Shoot"));
        Near(new Vector3(0, 1.5f, 9.5f), Object.FindObjectOfType<CumProjectile>().transform.position);
        Assert.Equal(5, scene.Perlin.m_AmplitudeGain);
        // By the second frame the projectile clone is gone, and by the third the shake is back to
        // zero.
        Play(1, "fire1");
        Assert.Equal(0, GameScene.Clones("Projectile"));
        Play(1, "fire1");
        Assert.Equal(0, scene.Perlin.m_AmplitudeGain);
        // Frames four to six of held fire bring no new shot, so the sound ends; the seventh frame
        // shoots again.
        Play(3, "fire1");
        Assert.False(sound.isPlaying);
        Play(1, "fire1");
        Assert.True(sound.isPlaying);

        // Out past the wall's side nothing is hit within range.
        Play(5);
        // Eight frames of D carry the player past the side of the wall. The shot still plays its
        // sound but makes no particles, projectile or shake.
        Play(8, "d");
        Play(1, "fire1");
        Assert.True(sound.isPlaying);
        Assert.False(scene.Particles.isPlaying);
        Assert.Equal(0, GameScene.Clones("Projectile"));
        Assert.Equal(0, scene.Perlin.m_AmplitudeGain);
    }

    [Fact]
    public void AProjectileOverlappingTheLocalPlayerPushesItAway()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        Transform player = scene.Players[0].transform;
        Play(10);
        // After the hold, 21 frames of W bring the player to where the shot lands; five idle
        // frames later it must be more than one unit farther from that spot.
        Play(21, "w");
        Play(1, "fire1");
        Vector3 projectile = Object.FindObjectOfType<CumProjectile>().transform.position;
        float distance = Vector3.Distance(projectile, player.position);
        Play(5);
        Assert.True(Vector3.Distance(projectile, player.position) > distance + 1);
    }

    [Fact]
    public void SpaceDropsOneCubeTwoUnitsAlongX()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        // The cube must appear two units along +x from the player, and five more frames of held
        // space still leave one clone.
        Play(1, "space");
        Transform cube = Object.FindObjectsOfType<Transform>().Single(t => t.gameObject.name == "Cube(Clone)");
        Near(scene.Players[0].transform.position + new Vector3(2, 0, 0), cube.position);
        Play(5, "space");
        Assert.Equal(1, GameScene.Clones("Cube"));
    }

    [Fact]
    public void TheTrapFiresForItsDurationAndAgainAfterItsCooldown()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        Play(10);
        // Ten frames of D walk onto the trap, which fires red on the next frame. It is off 1 s
        // later, green after 15 s more, and red and active again one frame after that.
        Play(10, "d");
        Play(1);
        Assert.True(scene.Trap.activeSelf);
        Assert.Equal(Color.red, scene.TrapRenderer.material.GetColor("_Color"));
        Play(10);
        Assert.False(scene.Trap.activeSelf);
        Play(150);
        Assert.Equal(Color.green, scene.TrapRenderer.material.GetColor("_Color"));
        Play(1);
        Assert.True(scene.Trap.activeSelf);
        Assert.Equal(Color.red, scene.TrapRenderer.material.GetColor("_Color"));
    }

    [Fact]
    public void TheKillBoxKillsAndRespawnsAtTheStartOrTheImposterSpawnPoint()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        GameObject player = scene.Players[0];
        Play(10);
        // Walking left into the kill box shows the body and the third-person camera and turns off
        // movement. Twenty more frames respawn the lone imposter at its spawn point, still frozen.
        // Twenty after that give movement back and hide the body.
        Play(10, "a");
        Assert.True(scene.Body.activeSelf && scene.ThirdPersonCamera.activeSelf);
        Assert.False(player.GetComponent<PlayerMovement>().enabled);
        Play(20, "a");
        Near(scene.ImposterSpawnPoint.position, player.transform.position);
        Assert.False(scene.ThirdPersonCamera.activeSelf || player.GetComponent<PlayerMovement>().enabled);
        Play(20);
        Assert.True(player.GetComponent<PlayerMovement>().enabled);
        Assert.False(scene.Body.activeSelf);

        // Rebuilds with two players under new seeds until player 0 is not the imposter, so its
        // respawn lands on SpawnPool child 0.
        for (int seed = 0; seed < 10 && scene.Players[0].GetComponent<Imposter>() != null; seed++)
        {
            Random.InitState(seed);
            scene = GameScene.Build("Alice", 2);
        }
        Play(10, "a");
        Play(20);
        Near(scene.SpawnPool.GetChild(0).position, scene.Players[0].transform.position);
    }

    [Fact]
    public void TheFirstAtTheFinishStandsOnTheWinnerPointAndTheCountdownStops()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        Play(10);
        // Six frames of S reach the finish. The timer turns green and leaves the m:s format, and
        // 600 frames (60 s) later the server is still running.
        Play(6, "s");
        Near(scene.WinnerPoint.position, scene.Players[0].transform.position);
        Assert.Equal(Color.green, scene.TimerText.color);
        Assert.DoesNotMatch(@"^\d+:\d+$", scene.TimerText.text);
        Play(600);
        Assert.True(NetworkServer.active);
    }

    [Fact]
    public void TheDropdownSampleShowsBothValuesOrAsksForASelection()
    {
        GameScene scene = GameScene.Build("Alice", 1);
        scene.DropdownWithoutPlaceholder.value = 1;
        scene.DropdownWithPlaceholder.value = 2;
        scene.Dropdown.OnButtonClick();
        Assert.Equal("Selected values:\n1 - 2", scene.DropdownText.text);
        // A value of -1 on the placeholder dropdown counts as no selection and gives the error
        // text.
        scene.DropdownWithPlaceholder.value = -1;
        scene.Dropdown.OnButtonClick();
        Assert.Equal("Error: Please make a selection", scene.DropdownText.text);
    }

    private static void Play(int frames, params string[] keys)
    {
        // Keys are set once before the loop, so they stay held for every frame of this call.
        Input.Hold(keys);
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
        }
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions match within 0.01 units.
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} is not {expected}");
    }
}
