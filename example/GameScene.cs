using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the game's scene and prefabs from code, as the Unity editor's scene would hold them,
/// and plays the physics' part: contacts and triggers reach the scripts through SendMessage.
/// </summary>
public class GameScene
{
    public readonly Camera Camera;
    public readonly GameplayControl Control;
    public readonly AudioSource Audio;
    public readonly GameObject BallPrefab;
    public readonly GameObject BlockPrefab;
    public readonly BlockInstatiatorBehavior Instantiator;
    public readonly BlockDestructorBehavior Destructor;
    public readonly Material Background;

    public GameScene()
    {
        // Has to come first: every new GameObject adds itself to Host's static scene, and objects
        // left from an earlier GameScene would otherwise still be found and updated.
        Host.NewScene();
        Camera = new GameObject("Main Camera").AddComponent<Camera>();
        Camera.transform.position = new Vector3(0f, 0f, -10f);
        Camera.gameObject.AddComponent<CameraBehavior>();

        GameObject audio = new GameObject("Audio Player");
        Audio = audio.AddComponent<AudioSource>();
        AudioPlayer audioPlayer = audio.AddComponent<AudioPlayer>();
        foreach (string clip in new[] { "superJumpClip", "deathClip", "jumpOverClip", "blockDestructionClip", "perfectClip", "blockExplosionClip" })
        {
            // Each clip is named after the field it fills, so LastSound gives that field's name,
            // for example perfectClip.
            Set(audioPlayer, clip, new AudioClip { name = clip });
        }

        BallPrefab = new GameObject("Ball");
        BallPrefab.AddComponent<Rigidbody2D>();
        BallPrefab.AddComponent<Collider2D>();
        BallPrefab.AddComponent<TrailRenderer>().widthCurve.AddKey(0f, 0.5f);
        BallPrefab.AddComponent<ParticleSystem>();
        // The inner trail is the ball's first child, which Program reads with GetChild(0) as the
        // white energy; it starts at zero scale.
        TrailRenderer innerTrail = Child(BallPrefab, "Perfect Ball In Ball").AddComponent<TrailRenderer>();
        innerTrail.widthCurve.AddKey(0f, 0f);
        innerTrail.time = 0.5f;
        innerTrail.transform.localScale = Vector3.zero;
        GameObject black = Child(BallPrefab, "Black Shining");
        GameObject blackTwo = Child(BallPrefab, "Black Shining Stage Two");
        GameObject trigger = Child(BallPrefab, "Jump Over Trigger");
        trigger.AddComponent<Collider2D>();
        trigger.AddComponent<BallBlockJumpOverTrigger>();
        BallBehavior ball = BallPrefab.AddComponent<BallBehavior>();
        Set(ball, "tapParticle", Particle("Tap Particle"));
        Set(ball, "shockWaveParticle", Particle("Shock Wave"));
        Set(ball, "energyEscapingParticle", Particle("Energy Escaping"));
        Set(ball, "ballsPerfectBlackShining", black);
        Set(ball, "ballsPerfectBlackShiningStageTwo", blackTwo);
        // Instantiate points references into the ball's own hierarchy at the copy's own objects,
        // so each ball gets its own black particle systems, while the prefabs made by Particle
        // stay shared by every copy.
        Set(ball, "ballsBlackParticle", black.AddComponent<ParticleSystem>());
        Set(ball, "ballsBlackParticleStageTwo", blackTwo.AddComponent<ParticleSystem>());
        Set(ball, "perfectBallInBall", innerTrail.gameObject);
        Set(ball, "movingSpeed", 3f);
        Set(ball, "divider", 20f);
        Set(ball, "multiplier", 1.5f);
        Set(ball, "shockWaveDownDistance", 0.5f);
        // Takes the ball and all its children out of the scene; the control's ball below is a
        // copy.
        Host.Prefab(BallPrefab);

        BlockPrefab = new GameObject("Block");
        BlockPrefab.AddComponent<SpriteRenderer>();
        BlockPrefab.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
        BlockPrefab.AddComponent<Collider2D>();
        BlockPrefab.AddComponent<ParticleSystem>();
        GameObject energyBall = Child(BlockPrefab, "Energy Ball");
        energyBall.AddComponent<ParticleSystem>().Play();
        // Both shards become children of the block prefab, so every block copy carries its own
        // pair.
        Shard(BlockPrefab);
        Shard(BlockPrefab);
        BlockBehavior block = BlockPrefab.AddComponent<BlockBehavior>();
        Set(block, "energyBall", energyBall.AddComponent<EnergyBall>());
        Set(block, "blockSprites", new[] { new Sprite(), new Sprite() });
        GameObject zoneDoor = new GameObject("Zone Door");
        Child(zoneDoor, "Zone Switcher").AddComponent<ZoneSwitcher>();
        // The door prefab is built at the scene root and then pulled out of the scene; HasZoneDoor
        // expects a copy's switcher to have the block as its grandparent.
        Set(block, "zoneDoor", Host.Prefab(zoneDoor));
        GameObject perfect = new GameObject("Perfect");
        perfect.transform.localScale = new Vector3(0.3f, 0.1f);
        perfect.AddComponent<Collider2D>();
        perfect.AddComponent<PerfectBehavior>();
        Set(block, "perfectBase", Host.Prefab(perfect));
        Set(block, "shard", Host.Prefab(Shard(null)));
        foreach (string particle in new[] { "perfectParticle", "perfectWave", "smallEnergyBall", "energyBallEscapeExplosion", "massiveExplosion" })
        {
            Set(block, particle, Particle(particle));
        }
        Host.Prefab(BlockPrefab);

        GameObject control = new GameObject("Gameplay Control");
        Control = control.AddComponent<GameplayControl>();
        Set(Control, "ballPrefab", BallPrefab);
        // The only ball in the scene at first; GameplayControl.Start looks it up in the first
        // frame, so it has to exist before Host.Frames runs.
        Object.Instantiate(BallPrefab, new Vector3(0f, 2f), Quaternion.identity);

        GameObject instantiator = new GameObject("Block Instantiator");
        instantiator.transform.position = new Vector3(8f, 0f);
        instantiator.AddComponent<Collider2D>();
        Instantiator = instantiator.AddComponent<BlockInstatiatorBehavior>();
        Set(Instantiator, "blockBase", BlockPrefab);
        GameObject destructor = new GameObject("Block Destructor");
        destructor.transform.position = new Vector3(-12f, 0f);
        destructor.AddComponent<Collider2D>();
        Destructor = destructor.AddComponent<BlockDestructorBehavior>();

        SpriteRenderer background = new GameObject("Background").AddComponent<SpriteRenderer>();
        Background = background.material = new Material();
        Background.SetColor("_Color", new Color(0.1f, 0.1f, 0.3f));
        Background.SetColor("_Color2", new Color(0.3f, 0.1f, 0.1f));
        BlinkColor blink = background.gameObject.AddComponent<BlinkColor>();
        Set(blink, "colorFinTop", new Color(1f, 0.5f, 0f));
        Set(blink, "colotFinBottom", new Color(0f, 0.5f, 1f));
    }

    /// <summary>
    /// Sets a serialized field, as the inspector would.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // Only non-public instance fields are searched, so a public field or a misspelt name makes
        // GetField return null and the SetValue call throws NullReferenceException while the scene
        // is being built.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static GameObject Particle(string name)
    {
        GameObject particle = new GameObject(name);
        particle.AddComponent<ParticleSystem>();
        return Host.Prefab(particle);
    }

    private static GameObject Shard(GameObject block)
    {
        // A null block tests false through Object's bool conversion, which gives the free shard
        // prefab a root-level object.
        GameObject shard = block ? Child(block, "Shard") : new GameObject("Shard");
        shard.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
        shard.AddComponent<ShardBehavior>();
        return shard;
    }

    public static T ChildWith<T>(Component parent) where T : Component
    {
        // Looks at direct children only, in child order, and returns the first T found; the bool
        // test skips children that lack T and destroyed ones, and null comes back when nothing
        // matches.
        return parent.transform.Cast<Transform>().Select(child => child.GetComponent<T>()).FirstOrDefault(found => found);
    }

    public static bool HasZoneDoor(BlockBehavior block)
    {
        // A switcher's grandparent is the block that carries its door; prefabs are outside the
        // scene and are never counted.
        return Object.FindObjectsOfType<ZoneSwitcher>().Any(door => door.transform.parent.parent == block.transform);
    }

    public BallBehavior Ball => Object.FindObjectOfType<BallBehavior>();

    /// <summary>
    /// New objects are appended to Host's scene, so the last BlockBehavior belongs to the most
    /// recently made block; with no block in the scene, Last throws.
    /// </summary>
    public BlockBehavior NewestBlock => Object.FindObjectsOfType<BlockBehavior>().Last();

    /// <summary>
    /// The newest block enters the instantiator's trigger; a frame passes so the new block starts.
    /// </summary>
    public BlockBehavior SpawnNext()
    {
        // The single frame lets Start run on the block that was just spawned, before NewestBlock
        // is read again.
        Instantiator.gameObject.SendMessage("OnTriggerEnter2D", NewestBlock.GetComponent<Collider2D>());
        Host.Frames(1);
        return NewestBlock;
    }

    public BlockBehavior SpawnWithPerfect()
    {
        BlockBehavior block = SpawnNext();
        // Each block without a perfect spot stays in the scene and the next one is spawned from
        // it, so the chain keeps growing until one has a spot.
        while (!ChildWith<PerfectBehavior>(block))
        {
            block = SpawnNext();
        }
        return block;
    }

    /// <summary>
    /// The ball comes down on the block, through its perfect spot when asked, and bounces off it:
    /// physics reverses the fall before the scripts hear of the contact.
    /// </summary>
    public void Land(BlockBehavior block, bool onPerfect = false)
    {
        BallBehavior ball = Ball;
        ball.transform.position = block.transform.position + Vector3.up;
        if (onPerfect)
        {
            // The block needs a perfect spot, such as SpawnWithPerfect returns; without one,
            // ChildWith gives null and this line throws. The trigger goes first, so PerfectMove
            // has run before the ball hears of the contact.
            ChildWith<PerfectBehavior>(block).gameObject.SendMessage("OnTriggerEnter2D", ball.GetComponent<Collider2D>());
        }
        Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
        // Example: a falling velocity of (3, -4) becomes (3, 4); a rising one is kept as it is.
        body.velocity = new Vector2(body.velocity.x, Mathf.Abs(body.velocity.y));
        ball.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(block.gameObject));
    }

    /// <summary>
    /// The block leaves the trigger under the ball as the ball passes over it.
    /// </summary>
    public void JumpOver(BlockBehavior block)
    {
        // The ball's Jump Over Trigger child is its only direct child with
        // BallBlockJumpOverTrigger.
        ChildWith<BallBlockJumpOverTrigger>(Ball).gameObject.SendMessage("OnTriggerExit2D", block.GetComponent<Collider2D>());
    }

    /// <summary>
    /// Throws when nothing has been played yet, which is why Program checks played.Count first.
    /// </summary>
    public string LastSound => Audio.played.Last().name;
}
