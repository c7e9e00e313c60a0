/*
 * Controls one block. On spawn it picks a random size and sprite, may place a zone door or a
 * perfect target on top, and picks a drift pattern whose odds depend on the current zone.
 * FixedUpdate applies that drift each physics step. The ball's collisions call DestroyBlockByBall
 * and the jump-over trigger calls JumpOver; both paths report to GameplayControl, release shards
 * and destroy the block two seconds later. alreadyDestroyed stops JumpOver from acting twice and
 * isBlockWasHitted does the same for DestroyBlockByBall.
 */
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine;

public class BlockBehavior : MonoBehaviour
{
    [SerializeField] private GameObject zoneDoor;
    [SerializeField] private GameObject perfectBase;
    [SerializeField] private GameObject perfectParticle;
    [SerializeField] private GameObject perfectWave;
    [SerializeField] private GameObject smallEnergyBall;
    [SerializeField] private GameObject energyBallEscapeExplosion;
    [SerializeField] private GameObject massiveExplosion;
    [SerializeField] private GameObject shard;

    [SerializeField] private Sprite[] blockSprites;
    [SerializeField] private int smallEnergyBallCount = 3;
    [SerializeField] private EnergyBall energyBall;

    [SerializeField] private BallBehavior ball;
    [SerializeField] private GameObject[] shards;
    [SerializeField] private Sprite[] shardSprites;

    private GameObject currentPerfect;
    private GameObject currentZoneSwitcher;

    [SerializeField]
    private GameplayControl gameplayControl;

    /// <summary>
    /// A perfect target spawns only when a random value exceeds this, so on about 40% of blocks
    /// without a zone door.
    /// </summary>
    private float percentOfPerfect = 0.6f;

    private bool perfectExists;
    private bool zoneExists;
    private bool isItPerfect;
    private bool isBlockWasHitted = false;
    /// <summary>
    /// Set by both destruction paths, so a block already broken by the ball is no longer handled as
    /// jumped over.
    /// </summary>
    private bool alreadyDestroyed = false;

    private bool canPerfectMove;
    private float currentPerfectMoveSpeed;

    private bool canMoveY;
    private bool canMoveX;
    private bool canMoveXY;

    private float forceY;
    private float forceX;
    private float baseForceX;
    private float forceXDivider;

    /// <summary>
    /// One-shot flag read by BlockInstatiatorBehavior, so each block spawns at most one next block.
    /// </summary>
    private bool readyToSpawnNew = true;

    /// <summary>
    /// Per-step drift ranges in world units; SwitchZoneBehaviorPatern picks the sign for each axis
    /// at random.
    /// </summary>
    private float rangeMaxX = 0.045f;
    private float rangeMinX = 0.02f;
    private float rangeMaxY = 0.015f;
    private float rangeMinY = 0.005f;
    // Start is called before the first frame update
    void Start()
    {
        // Replaces any serialized ball and controller with the instances found in the scene.
        ball = FindObjectOfType<BallBehavior>();
        gameplayControl = FindObjectOfType<GameplayControl>();

        ChooseApperance();
        ChooseIfPerfectOrZoneDoor();
        SwitchZoneBehaviorPatern();
    }
    /// <summary>
    /// Drift runs per physics step, so its speed per second follows the fixed timestep rather than
    /// the frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        Moving();
    }
    /// <summary>
    /// Rolls drift speeds and signs, then one random value picks the enabled motions by zone. Zone
    /// 0 stays still, and zone 1 moves vertically 70% of the time. Zone 2 splits evenly between
    /// vertical and horizontal, and zone 3 adds a moving perfect target as a third option. Zone 4
    /// adds combined vertical and horizontal motion, and any other zone value adds all three
    /// together as a fifth option.
    /// </summary>
    private void SwitchZoneBehaviorPatern()
    {
        if (Random.value > 0.5)
        {
            forceY = Random.Range(rangeMinY, rangeMaxY);
        }
        else
        {
            forceY = Random.Range(-rangeMinY, -rangeMaxY);
        }
        
        if (Random.value > 0.5)
        {
            baseForceX = Random.Range(rangeMinX, rangeMaxX);
        }
        else
        {
            baseForceX = Random.Range(-rangeMinX, -rangeMaxX);
        }
        
        forceX = baseForceX;

        // A higher divider makes the horizontal drift decay more slowly before it reverses.
        forceXDivider = Random.Range(15f, 30f);
        // Speed of the perfect target's sideways motion, used only when canPerfectMove is set.
        currentPerfectMoveSpeed = Random.Range(0.005f, 0.045f);

        float rand = Random.value;

        switch (gameplayControl.GetZone())
        {
            case (0):
                // Behavior zero zone
                break;
            case (1):
                if (rand < 0.7f)
                {
                    canMoveY = true;
                }
                break;
            case (2):
                if (rand < 0.5f)
                {
                    canMoveY = true;
                }
                else if (rand >= 0.5f)
                {
                    canMoveX = true;
                }
                break;
            case (3):
                if (rand < 0.33f)
                {
                    canMoveY = true;
                }
                else if (rand >= 0.33f && rand < 0.66f)
                {
                    canMoveX = true;
                }
                else
                {
                    canPerfectMove = true;
                }
                break;
            case (4):
                if (rand < 0.25f)
                {
                    canMoveY = true;
                }
                else if (rand >= 0.25f && rand < 0.5f)
                {
                    canMoveX = true;
                }
                else if (rand >= 0.5f && rand < 0.75)
                {
                    canPerfectMove = true;
                }
                else
                {
                    canMoveY = true;
                    canMoveX = true;
                }
                break;
            default:
                if (rand < 0.2f)
                {
                    canMoveY = true;
                }
                else if (rand >= 0.2f && rand < 0.4f)
                {
                    canMoveX = true;
                }
                else if (rand >= 0.4f && rand < 0.6f)
                {
                    canPerfectMove = true;
                }
                else if (rand >= 0.6f && rand < 0.8f)
                {
                    canMoveY = true;
                    canMoveX = true;
                }
                else
                {
                    canMoveY = true;
                    canMoveX = true;
                    canPerfectMove = true;
                }
                break;
        }
    }
    private void Moving()
    {
        if (canMoveY)
        {
            transform.position += Vector3.up * forceY;
        }
        if (canMoveX)
        {
            transform.position += Vector3.right * forceX;
            // Both branches shrink forceX toward zero by forceX / forceXDivider per step. For
            // example, a base of 0.03 with divider 20 falls 5% a step and drops below 0.005 after
            // about 35 steps, then reverses to -0.03.
            if (forceX > 0)
            {
                forceX -= (forceX / forceXDivider);
            }
            else
            {
                forceX += (forceX / forceXDivider) * -1;
            }
            if (Mathf.Abs(forceX) < 0.005)
            {
                baseForceX = -baseForceX;
                forceX = baseForceX;
            }
        }
        // The target bounces within ±0.35 of the block's x, reversing whenever it passes either
        // bound; Unity's bool check skips this once the target is destroyed.
        if (currentPerfect && canPerfectMove)
        {
            float currentPerPosX = currentPerfect.transform.position.x - transform.position.x;
            if (currentPerPosX > 0)
            {
                if (currentPerPosX > 0.35f)
                {
                    currentPerfectMoveSpeed *= -1f;
                }
            }
            else if (currentPerPosX < 0 && currentPerPosX < -0.35f)
            {
                    currentPerfectMoveSpeed *= -1f;
            }
            currentPerfect.transform.position += Vector3.right * currentPerfectMoveSpeed;
        }
    }
    /// <summary>
    /// During a super jump, the block explodes into flying shards and is scored as a perfect jump.
    /// Otherwise it falls apart through DestroyOnJumpOver. If the ball reference is missing, it is
    /// looked up again and the call is retried.
    /// </summary>
    public void JumpOver()
    {
        if (!alreadyDestroyed)
        {
            if (ball)
            {
                if (ball.GetPerfectJump())
                {
                    Instantiate(perfectParticle, transform.position, Quaternion.identity);
                    gameplayControl.IncreaseScoreOnPerfectJump(transform);
                    gameplayControl.IncreaseBlocksDestroyed();
                    energyBall.StopShiningOnPerfect();
                    MassiveExplosion();
                    alreadyDestroyed = true;
                    // The block is removed two seconds later, while its perfect target is
                    // destroyed at once.
                    Destroy(gameObject, 2f);
                    if (currentPerfect)
                    {
                        Destroy(currentPerfect);
                    }
                }
                else
                {
                    alreadyDestroyed = true;
                    DestroyOnJumpOver();
                }
            }
            else
            {
                ball = FindObjectOfType<BallBehavior>();
                JumpOver();
            }
        }
    }
    /// <summary>
    /// Rewards the jump-over: it raises the ball's jump-over multiplier for the next bounce and
    /// adds score and the destroyed count. It then frees the rigidbody constraints and activates
    /// child shards, so the block collapses before its removal two seconds later.
    /// </summary>
    private void DestroyOnJumpOver()
    {
        AudioPlayer.JumpOver();
        energyBall.StopShiningOnJumpOver();
        if (currentPerfect)
        {
            currentPerfect.GetComponent<PerfectBehavior>().DestroyPerfect();
        }

        ball.IncreaseJumpOverMult();
        gameplayControl.IncreaseScoreOnJumpOver(transform);
        gameplayControl.IncreaseBlocksDestroyed();

        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;

        foreach (Transform child in transform)
        {
            if (child.GetComponent<ShardBehavior>())
            {
                child.GetComponent<ShardBehavior>().ActivatePhysics();
            }
        }
        alreadyDestroyed = true;
        Destroy(gameObject, 2f);
    }
    /// <summary>
    /// A pending zone change takes priority, and the door replaces any perfect target. Both sit at
    /// block y + scale.y * 2 minus half the perfect base height; for example, a block at y 0 with
    /// scale 1 and a base height of 0.2 gives 1.9.
    /// </summary>
    private void ChooseIfPerfectOrZoneDoor()
    {
        if (gameplayControl.CheckReadyToChangeZone())
        {
            // The switcher is the door's first child, which DestroyBlockByBall later tells to
            // switch zone.
            currentZoneSwitcher = Instantiate(zoneDoor, new Vector3(transform.position.x, transform.position.y + transform.localScale.y * 2 - perfectBase.transform.localScale.y/2), Quaternion.identity, transform).transform.GetChild(0).gameObject;
            zoneExists = true;
        }
        else if (UnityEngine.Random.Range(0f, 1f) > percentOfPerfect)
        {
            // A moving target starts centred on the block, while a static one is offset by up to
            // 0.35 to either side.
            if (!canPerfectMove)
            {
                currentPerfect = Instantiate(perfectBase, new Vector3(transform.position.x + Random.Range(-0.35f, 0.35f), transform.position.y + transform.localScale.y * 2 - perfectBase.transform.localScale.y / 2), Quaternion.identity);
            }
            else
            {
                currentPerfect = Instantiate(perfectBase, new Vector3(transform.position.x, transform.position.y + transform.localScale.y * 2 - perfectBase.transform.localScale.y / 2), Quaternion.identity);
            }
            // Parented after spawning so the target moves and is destroyed with the block.
            currentPerfect.transform.parent = transform;
            perfectExists = true;

            // Blocks with a perfect target release more small energy balls than the default of 3.
            smallEnergyBallCount = Random.Range(4, 8); //range is up to max not include !!!
        }
    }
    public bool ReadyToSpawnNew()
    {
        return readyToSpawnNew;
    }
    public void BlockSpawned()
    {
        readyToSpawnNew = false;
    }
    private void ChooseApperance()
    {
        // Adds a random 0 to 0.2 to both axes on top of the prefab scale. The integer Random.Range
        // excludes blockSprites.Length, so any non-empty sprite array gives a valid index.
        float randScale = UnityEngine.Random.Range(0f, 0.2f);
        transform.localScale += new Vector3(randScale, randScale);
        GetComponent<SpriteRenderer>().sprite = blockSprites[UnityEngine.Random.Range(0, blockSprites.Length)];
    }
    /// <summary>
    /// Handles the ball landing on the block. The first hit cancels pending Invoke calls, resets
    /// GameplayControl's perfect-jump multiplier, scores and breaks the block; later hits do
    /// nothing. If a perfect target exists, isItPerfect (set by PerfectMove) decides between a
    /// perfect, with energy balls and a possible super jump, and a call to ResetPerfect.
    /// </summary>
    public void DestroyBlockByBall()
    {
        if (!zoneExists)
        {
            if (!isBlockWasHitted)
            {
                alreadyDestroyed = true;

                AudioPlayer.BlockDestuction();

                CancelInvoke();
                gameplayControl.ResetPerfectJumpMultiplier();
                isBlockWasHitted = true;

                if (perfectExists)
                {
                    if (isItPerfect)
                    {
                        AudioPlayer.Perfect();

                        Instantiate(perfectParticle, transform.position, Quaternion.identity);
                        Instantiate(perfectWave, currentPerfect.transform.position, Quaternion.identity);
                        gameplayControl.IncreasePerfect(transform);
                        energyBall.StopShiningOnPerfect();
                        PushEnergyBall();
                        // Only when the ball's energy is full: it launches the super jump,
                        // shatters this block and starts draining the ball's energy.
                        if (ball && ball.GetReadyToExplode())
                        {
                            ball.ExplodeWhiteEnergy();
                            gameplayControl.PerfectJump();
                            MassiveExplosion();
                            ball.StartWhiteEnergyDecreasing();
                        }
                    }
                    else
                    {
                        gameplayControl.ResetPerfect();
                    }
                    currentPerfect.GetComponent<PerfectBehavior>().DestroyPerfect();
                }
                energyBall.StopShiningOn();
                gameplayControl.IncreaseScore(transform);
                gameplayControl.IncreaseBlocksDestroyed();

                GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
                GetComponent<ParticleSystem>().Play();

                foreach (Transform child in transform)
                {
                    if (child.GetComponent<ShardBehavior>())
                    {
                        child.GetComponent<ShardBehavior>().ActivatePhysics();
                    }
                }
                Destroy(gameObject, 2f);
                alreadyDestroyed = true;
            }
        }
        else
        {
            // With a zone door, the hit switches zone and retries; the retry breaks the block only
            // if ZoneSwitched has cleared zoneExists by then.
            currentZoneSwitcher.GetComponent<ZoneSwitcher>().SwitchZone();
            DestroyBlockByBall();
        }
    }
    public void ZoneSwitched()
    {
        zoneExists = false;
    }

    /// <summary>
    /// Hides the block, disables its collider and spawns 4 or 5 shards around it. It then launches
    /// every shard child and unparents it so the shard outlives the block. More pieces mean smaller
    /// shards: with 5, each axis scales between 0.17 and 0.67, and with 4, between 0.23 and 0.73.
    /// </summary>
    private void MassiveExplosion()
    {
        AudioPlayer.BlockExplosion();
        AudioPlayer.SuperJump();
        Instantiate(massiveExplosion, transform.position, Quaternion.identity);
        GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<Collider2D>().enabled = false;

        int size = Random.Range(4, 6);
        for (int i = 0; i < size; i++)
        {
            GameObject currentShard = Instantiate(shard, transform.position + new Vector3(Random.Range(-0.5f,0.5f), Random.Range(-0.5f,0.5f)), Quaternion.identity);
            currentShard.transform.localScale = new Vector3(Random.Range(0.5f - (size/15f), 1f - (size/15f)), Random.Range(0.5f - (size / 15f), 1f - (size / 15f)));
            currentShard.transform.parent = transform;
        }

        // The children are copied to an array first, because unparenting inside the loop changes
        // the hierarchy being iterated.
        foreach (Transform child in transform.Cast<Transform>().ToArray())
        {
            if (child.GetComponent<ShardBehavior>())
            {
                child.GetComponent<ShardBehavior>().ActivatePhysics();
                child.transform.parent = null;
                // A mostly upward kick: x within ±0.5 and y within 0.5 to 1, times 10 to 15.
                child.GetComponent<Rigidbody2D>().velocity += ((new Vector2(Random.Range(-0.5f,0.5f), Random.Range(0.5f, 1f))) * Random.Range(10f, 15f));
                Destroy(child.gameObject, 3f);
            }
        }
    }
    /// <summary>
    /// The explosion is parented to the block so it goes with it, while the small energy balls are
    /// left unparented.
    /// </summary>
    private void PushEnergyBall()
    {
        GameObject explosion = Instantiate(energyBallEscapeExplosion, transform.position, Quaternion.identity);

        explosion.transform.parent = transform;

        for(int i = 0; i < smallEnergyBallCount; i++)
        {
            Instantiate(smallEnergyBall, transform.position, Quaternion.identity);
        }
    }
    /// <summary>
    /// Makes the next DestroyBlockByBall count as a perfect hit; the block itself never clears this
    /// flag.
    /// </summary>
    public void PerfectMove()
    {
        isItPerfect = true;
    }
}
