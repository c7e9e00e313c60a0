/*
 * Drives one scripted run through GameScene with Host's frames and taps, printing score, zone,
 * destroyed blocks, ball velocity, field of view and last sound after each step. Blocks are
 * spawned one at a time: perfect spots are landed on, zone-door blocks are broken and the rest are
 * jumped over, until the ball is ready to explode. A super jump, a block reaching the destructor,
 * a death and a continue follow.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

// Plays the Unity player's part for one short run, printing what the scene holds after each event.
GameScene scene = new GameScene();
// A fixed seed makes the spawned blocks, and so the printed run, the same every time.
Random.InitState(1);

void Print(string happened)
{
    Console.WriteLine($"{happened}: score {scene.Control.GetScore()}, zone {scene.Control.GetZone()}, blocks destroyed {scene.Control.GetBlocksDestroyed()}, " +
        $"ball velocity {scene.Ball.GetComponent<Rigidbody2D>().velocity}, field of view {scene.Camera.fieldOfView}, last sound {(scene.Audio.played.Count > 0 ? scene.LastSound : "none")}");
}

Host.Frames(2);
Print("play starts, the first block under the camera");
BlockBehavior first = scene.NewestBlock;
Host.Tap();
Host.Frames(3);
Print("tap: the ball dives");
scene.SpawnNext();
Print("the first block enters the instantiator: the next one spawns ahead");
scene.Land(first);
Print("the ball breaks the first block and bounces");

int perfects = 0;
while (!scene.Ball.GetReadyToExplode())
{
    BlockBehavior block = scene.SpawnNext();
    if (GameScene.ChildWith<PerfectBehavior>(block))
    {
        Host.Tap();
        Host.Frames(2);
        scene.Land(block, true);
        // Twenty-five frames of 0.02 s give the coroutines half a second before the white energy
        // is read.
        Host.Frames(25);
        Print($"perfect landing {++perfects}, white energy {scene.Ball.transform.GetChild(0).localScale.x:F2}");
    }
    else if (GameScene.HasZoneDoor(block))
    {
        scene.Land(block);
        Print("the ball breaks a block with a zone door");
    }
    else
    {
        scene.JumpOver(block);
        Print("jump over");
    }
}

scene.Land(scene.SpawnWithPerfect(), true);
Print("a perfect with the white energy full: super jump");
for (int i = 0; i < 2; i++)
{
    scene.JumpOver(scene.SpawnNext());
    Print("a block passed in the super jump explodes");
}
Host.Tap();
Host.Frames(1);
Print("tap: the super jump ends in a dive");

BlockBehavior lost = scene.SpawnNext();
scene.Destructor.gameObject.SendMessage("OnTriggerEnter2D", lost.GetComponent<Collider2D>());
Host.Frames(1);
Console.WriteLine($"a block reaches the destructor: {(lost ? "still there" : "removed")}");

scene.SpawnNext();
// The camera starts at y 0 and deathDistance defaults to 10, so y -20 is past the limit and
// GameplayControl's next Update calls Death.
scene.Ball.transform.position = new Vector3(0f, -20f);
Host.Frames(1);
Print($"the ball falls out of view: alive {scene.Ball.GetAlive()}");
Host.Frames(60);
scene.Control.Resurrect();
Print("continue: a new ball enters");
Console.WriteLine($"background: _Color {scene.Background.GetColor("_Color")}, _Color2 {scene.Background.GetColor("_Color2")}");
