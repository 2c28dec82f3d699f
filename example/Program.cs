// Plays the game from typed input, one line a frame: the keys and buttons held ("w", "a d", "space",
// "fire1"), an empty line for an idle frame, a leading number to repeat the line ("20 d"), or
// "dropdown A B" to choose the sample's two values and press its button. After each frame it prints
// what a player sees whenever that has changed.
using System.Linq;
using Mirror;
using UnityEngine;

GameScene scene = GameScene.Build(args.Length > 0 ? args[0] : "Player", args.Length > 1 ? int.Parse(args[1]) : 1);
string seen = null;
string line;
while (NetworkServer.active && (line = System.Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 3 && words[0] == "dropdown")
    {
        scene.DropdownWithoutPlaceholder.value = int.Parse(words[1]);
        scene.DropdownWithPlaceholder.value = int.Parse(words[2]);
        scene.Dropdown.OnButtonClick();
        System.Console.WriteLine(scene.DropdownText.text);
        continue;
    }
    int frames = 1;
    if (words.Length > 0 && int.TryParse(words[0], out int count))
    {
        (frames, words) = (count, words[1..]);
    }
    Input.Hold(words);
    for (int i = 0; i < frames && NetworkServer.active; i++)
    {
        Engine.Step();
        GameObject local = scene.Players[0];
        string now = string.Join(" | ",
            "players " + string.Join(" ", scene.Players.Select(p => p.transform.position)),
            "tag " + scene.NameTag.text,
            $"timer {scene.TimerText.text} {scene.TimerText.color}",
            "imposter " + string.Join(" ", scene.Players.Where(p => p.GetComponent<Imposter>() != null).Select(p => p.name)),
            $"dead {scene.Body.activeSelf} third camera {scene.ThirdPersonCamera.activeSelf}",
            $"shake {scene.Perlin.m_AmplitudeGain}",
            $"shot: sound {local.GetComponent<AudioSource>().isPlaying} particles {scene.Particles.isPlaying} Shoot {local.GetComponent<Animator>().GetBool("Shoot")}",
            $"trap {scene.TrapRenderer.material.GetColor("_Color")} on {scene.Trap.activeSelf}",
            $"cubes {GameScene.Clones("Cube")} projectiles {GameScene.Clones("Projectile")}");
        if (now != seen)
        {
            System.Console.WriteLine($"{Time.time:F1}s {now}");
        }
        seen = now;
    }
}
System.Console.WriteLine(NetworkServer.active ? "input ended" : "the server stopped");
