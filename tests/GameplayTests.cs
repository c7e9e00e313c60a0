/*
 * Plays the game's scene through simulated frames and taps and checks the numbers it reaches:
 * velocities, score, camera field of view, particle sizes and counts, sounds, and block lifetimes.
 * xUnit builds a new instance for each test, so every test starts from its own freshly built scene
 * seeded with the same random state. Helpers read state off the ball and its child particle
 * systems, and AssertBroken shares the checks for a block that has been destroyed. Parallel runs
 * are disabled because lookups like FindObjectsOfType search every loaded object and would count
 * other tests' objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each part of the game, played through the example's scene as the Unity player would.
/// </summary>
public class GameplayTests
{
    private readonly GameScene scene;
    /// <summary>
    /// The only block present once startup frames have run; it is captured before any test spawns
    /// more.
    /// </summary>
    private readonly BlockBehavior first;

    public GameplayTests()
    {
        // A fixed seed keeps spawning reproducible, so fixed facts like zone doors on the blocks
        // at indices 9 and 19 hold on every run.
        Random.InitState(5);
        scene = new GameScene();
        // Two frames let the scene finish starting up before the newest block is read.
        Host.Frames(2);
        first = scene.NewestBlock;
    }

    private Rigidbody2D BallBody => scene.Ball.GetComponent<Rigidbody2D>();

    private int Score => scene.Control.GetScore();

    /// <summary>
    /// Counts every particle system in the loaded scene whose object has this name, so the count
    /// includes effects created on earlier frames that still exist.
    /// </summary>
    private int Count(string name) => Object.FindObjectsOfType<ParticleSystem>().Count(p => p.gameObject.name == name);

    /// <summary>
    /// Child 0 of the ball holds the white energy, so the black particle stages are read from
    /// children 1 and 2.
    /// </summary>
    private ParticleSystem Black(int stage) => scene.Ball.transform.GetChild(stage).GetComponent<ParticleSystem>();

    private float WhiteEnergy => scene.Ball.transform.GetChild(0).localScale.x;

    private static float PerfectOffset(BlockBehavior block)
    {
        // Horizontal offset of the block's perfect marker from the block's centre, so the check is
        // unaffected when the block itself moves.
        return GameScene.ChildWith<PerfectBehavior>(block).transform.position.x - block.transform.position.x;
    }

    private static void AssertBroken(BlockBehavior block)
    {
        Assert.Equal(RigidbodyConstraints2D.None, block.GetComponent<Rigidbody2D>().constraints);
        // Where(s => s) uses Unity's bool conversion to drop children that have no ShardBehavior.
        Assert.All(block.transform.Cast<Transform>().Select(t => t.GetComponent<ShardBehavior>()).Where(s => s),
            shard => Assert.Equal(RigidbodyConstraints2D.None, shard.GetComponent<Rigidbody2D>().constraints));
        Assert.False(GameScene.ChildWith<EnergyBall>(block).GetComponent<ParticleSystem>().isPlaying);
        Host.Frames(105);
        // Unity's bool conversion is false once the object has been destroyed, which 105 frames
        // must be enough for.
        Assert.False(block);
    }

    [Fact]
    public void PlayStartsWithTheBallLaunchedAndABlockUnderTheCamera()
    {
        Assert.Equal(new Vector2(4f, 4f), BallBody.velocity);
        Assert.Equal(Vector3.zero, Assert.Single(Object.FindObjectsOfType<BlockBehavior>()).transform.position);
    }

    [Fact]
    public void TapDivesFasterEachFrameAndASecondTapChangesNothing()
    {
        Host.Tap();
        Host.Frames(1);
        Vector2 dive = BallBody.velocity;
        // One tapped frame gives x = 3.6 + 0.12 = 3.72 and y = -15 - 0.5 = -15.5, compared to 4
        // decimals.
        Assert.Equal(3.6f + 0.12f, dive.x, 4);
        Assert.Equal(-15f - 0.5f, dive.y, 4);
        Assert.Equal(1f, BallBody.drag);
        Assert.True(scene.Ball.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(1, Count("Tap Particle"));

        Host.Tap();
        Host.Frames(1);
        // The second tap only lets y fall a further 0.5 and creates no second tap particle.
        Assert.Equal(dive.y - 0.5f, BallBody.velocity.y, 4);
        Assert.Equal(1, Count("Tap Particle"));
    }

    [Fact]
    public void LandingBouncesKeepingTheJumpOverAndBlocksBonusAndResetsTheCamera()
    {
        scene.JumpOver(scene.SpawnNext());
        Host.Tap();
        Host.Frames(1);
        Vector2 dive = BallBody.velocity;
        scene.Land(first);

        // The expected divisor is 1.7 - (0.125 + 0.00333) = 1.57167; x is divided by it and raised
        // by 0.01, and y is reflected.
        float divisor = 1.7f - (1f / 8 + 2 / 600f);
        Assert.Equal(dive.x / divisor + 2 / 200f, BallBody.velocity.x, 4);
        Assert.Equal(-dive.y / divisor, BallBody.velocity.y, 4);
        Assert.Equal(0f, BallBody.drag);
        Assert.Equal(60f, scene.Camera.fieldOfView);
        Assert.Equal(1, Count("Shock Wave"));
        Assert.Equal(RigidbodyConstraints2D.None, first.GetComponent<Rigidbody2D>().constraints);

        // After 1000 destroyed blocks the divisor has shrunk to 1, so the bounce returns exactly
        // the dive's speed upward.
        for (int i = 0; i < 1000; i++)
        {
            scene.Control.IncreaseBlocksDestroyed();
        }
        BlockBehavior next = scene.SpawnNext();
        Host.Tap();
        Host.Frames(1);
        dive = BallBody.velocity;
        scene.Land(next);
        Assert.Equal(-dive.y, BallBody.velocity.y, 4);
    }

    [Fact]
    public void BreakingABlockScoresOnceFreesItsShardsAndRemovesIt()
    {
        // Two landings and a jump over the same block must still score 1 and count one destroyed
        // block.
        scene.Land(first);
        scene.Land(first);
        scene.JumpOver(first);

        Assert.Equal("blockDestructionClip", scene.LastSound);
        Assert.Equal(1, Score);
        Assert.Equal(1, scene.Control.GetBlocksDestroyed());
        Assert.True(first.GetComponent<ParticleSystem>().isPlaying);
        AssertBroken(first);
    }

    [Fact]
    public void PerfectLandingBuildsTheStreakAndAMissedPerfectEndsIt()
    {
        BlockBehavior block = scene.SpawnWithPerfect();
        // Passing true lands on the perfect marker; the 20 frames let the energy effects play out.
        scene.Land(block, true);
        Host.Frames(20);

        Assert.Equal(new[] { "blockDestructionClip", "perfectClip" }, scene.Audio.played.Select(c => c.name));
        Assert.Equal(3, Score);
        Assert.False(scene.Ball.GetPerfectJump());
        // One perfect landing gives the first black stage a size of 1/15 and the white energy a
        // scale of 2/15.
        Assert.Equal(1f / 15f, Black(1).main.startSize);
        Assert.Equal(2f / 15f, WhiteEnergy, 4);
        Assert.InRange(Count("smallEnergyBall"), 4, 7);
        Assert.False(GameScene.ChildWith<PerfectBehavior>(block));

        // Landing without the perfect flag clears the black stage while the white energy stays at
        // 2/15.
        scene.Land(scene.SpawnWithPerfect());
        Assert.Equal(0f, Black(1).main.startSize);
        Assert.Equal(2f / 15f, WhiteEnergy, 4);
    }

    [Fact]
    public void FullWhiteEnergyLaunchesASuperJumpWhosePassedBlocksExplodeInAChain()
    {
        // Fifteen perfect landings, each followed by 25 frames, fill the white energy before the
        // sixteenth.
        for (int i = 0; i < 15; i++)
        {
            scene.Land(scene.SpawnWithPerfect(), true);
            Host.Frames(25);
        }
        scene.Land(scene.SpawnWithPerfect(), true);
        int score = Score;

        Assert.True(scene.Ball.GetPerfectJump());
        // Expected upward speed is 15 / (1.7 - 16/600) = 15 / 1.67333, about 8.964.
        Assert.Equal(15f / (1.7f - 16 / 600f), BallBody.velocity.y, 4);
        Assert.Equal("superJumpClip", scene.LastSound);
        Assert.Equal(1, Count("massiveExplosion"));
        BlockBehavior passed = scene.SpawnNext();
        scene.JumpOver(passed);
        scene.JumpOver(scene.SpawnNext());
        // The two blocks passed during the super jump add 3 and then 6.
        Assert.Equal(score + 3 + 6, Score);
        Assert.False(passed.GetComponent<SpriteRenderer>().enabled);
        Assert.DoesNotContain(passed.transform.Cast<Transform>(), t => t.GetComponent<ShardBehavior>());
        Host.Frames(15);
        Assert.Equal(0f, WhiteEnergy);

        // A tap after the super jump ends it and the ball dives again.
        Host.Tap();
        Host.Frames(1);
        Assert.False(scene.Ball.GetPerfectJump());
        Assert.True(BallBody.velocity.y < 0);
    }

    [Fact]
    public void JumpOverScoresOnceAndDropsTheBlock()
    {
        scene.JumpOver(first);
        // Two passes over the same block must leave the score at 2 and the field of view at 62.
        scene.JumpOver(first);

        Assert.Equal("jumpOverClip", scene.LastSound);
        Assert.Equal(2, Score);
        Assert.Equal(62f, scene.Camera.fieldOfView);
        AssertBroken(first);
    }

    [Fact]
    public void ABlockEnteringTheInstantiatorSpawnsOneAheadOnce()
    {
        // SendMessage calls the trigger handler directly; entering twice with the same collider
        // must add only one block, placed beyond x = 4.3 * 0.8 = 3.44.
        scene.Instantiator.gameObject.SendMessage("OnTriggerEnter2D", first.GetComponent<Collider2D>());
        scene.Instantiator.gameObject.SendMessage("OnTriggerEnter2D", first.GetComponent<Collider2D>());
        Assert.Equal(2, Object.FindObjectsOfType<BlockBehavior>().Length);
        Assert.True(scene.NewestBlock.transform.position.x > 4.3f * 0.8f);

        scene.Instantiator.StartBlockSpawning();
        Assert.Equal(3, Object.FindObjectsOfType<BlockBehavior>().Length);
    }

    [Fact]
    public void BlocksMoveByTheirZoneAndAMovingPerfectStaysNearTheCentre()
    {
        // These three blocks are spawned in zone 0 and must not move.
        BlockBehavior[] still = { first, scene.SpawnNext(), scene.SpawnNext() };
        Vector3[] stillBefore = still.Select(b => b.transform.position).ToArray();
        for (int zone = 0; zone < 5; zone++)
        {
            scene.Control.SwitchToNextZone();
        }
        // After five zone switches, blocks with perfect markers move, and over 100 frames each
        // marker stays within 0.35 + 0.045 = 0.395 of its block's centre.
        BlockBehavior[] moving = Enumerable.Range(0, 8).Select(i => scene.SpawnWithPerfect()).ToArray();
        Vector3[] movingBefore = moving.Select(b => b.transform.position).ToArray();
        float[] perfectsBefore = moving.Select(PerfectOffset).ToArray();
        Host.Frames(100);

        Assert.Equal(stillBefore, still.Select(b => b.transform.position));
        Assert.NotEqual(movingBefore, moving.Select(b => b.transform.position));
        float[] perfects = moving.Select(PerfectOffset).ToArray();
        Assert.All(perfects, offset => Assert.InRange(offset, -0.35f - 0.045f, 0.35f + 0.045f));
        Assert.NotEqual(perfectsBefore, perfects);
    }

    [Fact]
    public void HittingTheTenthBlocksZoneDoorSwitchesTheZoneAndBreaksIt()
    {
        // Nineteen spawned blocks plus the first make twenty; with seed 5 only indices 9 and 19
        // carry a zone door.
        BlockBehavior[] blocks = Enumerable.Range(0, 19).Select(i => scene.SpawnNext()).Prepend(first).ToArray();
        Assert.Equal(new[] { 9, 19 }, Enumerable.Range(0, 20).Where(i => GameScene.HasZoneDoor(blocks[i])));

        scene.Land(blocks[9]);
        Assert.Equal(1, scene.Control.GetZone());
        Assert.Equal(1, Score);
        Assert.Equal(RigidbodyConstraints2D.None, blocks[9].GetComponent<Rigidbody2D>().constraints);
    }

    [Fact]
    public void TheDestructorRemovesWhatEntersIt()
    {
        scene.Destructor.gameObject.SendMessage("OnTriggerEnter2D", first.GetComponent<Collider2D>());
        Host.Frames(1);
        Assert.False(first);
    }

    [Fact]
    public void FallingOutOfViewKillsTheBallAndTapsAreIgnored()
    {
        BallBehavior ball = scene.Ball;
        // Placing the ball at y = -10.5 for one frame kills it; a later tap must not change drag,
        // and 50 frames remove the ball.
        ball.transform.position = new Vector3(0f, -10.5f);
        Host.Frames(1);

        Assert.False(ball.GetAlive());
        Assert.Equal("deathClip", scene.LastSound);
        Assert.Equal(50f, scene.Camera.fieldOfView);
        Host.Tap();
        Host.Frames(1);
        Assert.Equal(0f, BallBody.drag);
        Host.Frames(50);
        Assert.False(ball);
    }

    [Fact]
    public void ContinueAfterADeathBringsANewBallThatBlocksFind()
    {
        // Resurrecting a live ball must not add a second one.
        scene.Control.Resurrect();
        Assert.Single(Object.FindObjectsOfType<BallBehavior>());

        // A ball at y = -20 dies; after 55 frames the new ball starts at the camera with velocity
        // (6, 9).
        scene.Ball.transform.position = new Vector3(0f, -20f);
        Host.Frames(55);
        scene.Control.Resurrect();
        Assert.Equal(new Vector2(6f, 9f), BallBody.velocity);
        Assert.Equal(scene.Camera.transform.position, scene.Ball.transform.position);
        Assert.Equal(2, Object.FindObjectsOfType<BlockBehavior>().Length);

        // One frame lets the blocks pick up the new ball before the jump over is scored.
        Host.Frames(1);
        scene.JumpOver(first);
        Assert.Equal(2, Score);
        Assert.Equal(52f, scene.Camera.fieldOfView);
    }

    [Fact]
    public void TheBackgroundFadesToItsColoursAndHolds()
    {
        // At frame 73 the green channel lies near 0.3; 80 frames later the second colour's red is
        // near 1, and it then holds for 50 frames.
        Host.Frames(73);
        Assert.InRange(scene.Background.GetColor("_Color").g, 0.29f, 0.31f);
        Host.Frames(80);
        Color faded = scene.Background.GetColor("_Color2");
        Assert.InRange(faded.r, 0.99f, 1f);
        Host.Frames(50);
        Assert.Equal(faded, scene.Background.GetColor("_Color2"));
    }

    // The rules that the game rests on.

    [Fact]
    public void TheJumpOverBonusStopsAtThree()
    {
        // Four jump overs widen the field of view to 66, but the bounce below still expects the
        // terms for three: 1.7 - (0.375 + 0.00833) = 1.31667.
        for (int i = 0; i < 4; i++)
        {
            scene.JumpOver(scene.SpawnNext());
        }
        Assert.Equal(66f, scene.Camera.fieldOfView);

        Host.Tap();
        Host.Frames(1);
        Vector2 dive = BallBody.velocity;
        scene.Land(first);
        Assert.Equal(-dive.y / (1.7f - (3f / 8 + 5 / 600f)), BallBody.velocity.y, 4);
    }

    [Fact]
    public void TheBlackParticlesGrowInTwoStages()
    {
        BallBehavior ball = scene.Ball;
        // Values 10 and 11 set stage one to 10/15 and start stage two at 1/15; 21 leaves stage two
        // at 1/15, and reset zeroes both.
        ball.IncreasePerfectBlack(10);
        ball.IncreasePerfectBlack(11);
        Assert.Equal(10f / 15f, Black(1).main.startSize);
        Assert.Equal(1f / 15f, Black(2).main.startSize);

        ball.IncreasePerfectBlack(21);
        Assert.Equal(1f / 15f, Black(2).main.startSize);
        ball.ResetPerfectBlack();
        Assert.Equal(0f, Black(1).main.startSize + Black(2).main.startSize);
    }

    [Fact]
    public void TheWhiteEnergyIsCappedAndOffersASuperJumpOnlyWhenFull()
    {
        BallBehavior ball = scene.Ball;
        // Fourteen increases are not enough; the fifteenth makes a super jump ready and a
        // sixteenth leaves the scale unchanged.
        for (int i = 0; i < 14; i++)
        {
            ball.IncreasePerfectWhiteEnergy();
            Host.Frames(25);
        }
        Assert.False(ball.GetReadyToExplode());

        ball.IncreasePerfectWhiteEnergy();
        Host.Frames(25);
        Assert.True(ball.GetReadyToExplode());
        float full = WhiteEnergy;
        ball.IncreasePerfectWhiteEnergy();
        Host.Frames(25);
        Assert.Equal(full, WhiteEnergy);
    }

    [Fact]
    public void ThePerfectJumpChainGrowsUntilBroken()
    {
        // The chain scores 3 then 6; after the reset it restarts at 3, giving 12.
        scene.Control.PerfectJump();
        scene.Control.IncreaseScoreOnPerfectJump(first.transform);
        scene.Control.IncreaseScoreOnPerfectJump(first.transform);
        scene.Control.ResetPerfectJumpMultiplier();
        scene.Control.IncreaseScoreOnPerfectJump(first.transform);
        Assert.Equal(3 + 6 + 3, Score);
    }

    [Fact]
    public void AtMostOneBlockInARowIsPlacedLower()
    {
        // The first block's height of 0 is prepended so that lower[k] compares block k + 1 with
        // block k across all 41 blocks.
        float[] heights = Enumerable.Range(0, 40).Select(i => scene.SpawnNext().transform.position.y).Prepend(0f).ToArray();
        bool[] lower = Enumerable.Range(1, 40).Select(i => heights[i] < heights[i - 1]).ToArray();

        Assert.Contains(true, lower);
        // No two neighbouring entries may both be true, so two lower placements never come in a
        // row.
        Assert.DoesNotContain(Enumerable.Range(1, 39), i => lower[i] && lower[i - 1]);
    }
}
