/*
 * Drives the ball: it gets a starting push, a downward slam when StartPushingDown is called, and a
 * bounce on every collision. It also grows and drains an inner glowing ball of "white energy".
 * Blocks and the gameplay controller use the public methods: IncreasePerfectWhiteEnergy feeds the
 * energy, GetReadyToExplode and ExplodeWhiteEnergy fire a super jump, StartWhiteEnergyDecreasing
 * drains the energy, and ResetPerfectJump clears the jump state. Coroutines change scale, trail
 * width and trail time frame by frame, using the per-stage amounts that Start computes. The flags
 * canPush, pushing, perfectJump, readyToExplode and exploded decide which push and energy
 * responses are allowed at a given moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallBehavior : MonoBehaviour
{
    [SerializeField] private GameObject tapParticle;
    [SerializeField] private GameObject shockWaveParticle;

    [SerializeField] private GameObject ballsPerfectBlackShining;
    [SerializeField] private GameObject ballsPerfectBlackShiningStageTwo;
    /// <summary>
    /// Perfect counts up to this value size the first black particle system; counts above it, up to
    /// maxPerfectBlackStageTwo, size the second.
    /// </summary>
    [SerializeField] private int maxPerfectBlackStage = 10;
    [SerializeField] private int maxPerfectBlackStageTwo = 20;
    /// <summary>
    /// Number of perfect hits needed to fill the white energy. Start divides the full scale of 2,
    /// the trail width and the trail time by this value to get per-hit steps.
    /// </summary>
    [SerializeField] private float maxPerfectWhiteStage = 15f;
    [SerializeField] private GameObject energyEscapingParticle;
    private GameObject currentEnergyEscapingParticle;

    [SerializeField] private float perfectEnergyStage;
    /// <summary>
    /// Jump-overs since the last bounce, 0 to 3. PushUp lowers its velocity divisor by an eighth
    /// for each one, then resets this.
    /// </summary>
    private float jumpOverForceMult;
    [SerializeField] private ParticleSystem ballsBlackParticle;
    [SerializeField] private ParticleSystem ballsBlackParticleStageTwo;

    [SerializeField] private GameObject perfectBallInBall;

    [SerializeField] private float energyStageScaleSpeedIncreaser = 20f;
    [SerializeField] private float energyStageScaleSpeedDecreaser = 1f;
    [SerializeField] private float energyStageScalePerOne;
    /// <summary>
    /// Target scale that the inner ball grows toward. It rises by energyStageScalePerOne per
    /// perfect hit until it reaches 2, and ResetPerfectWhiteEnergy zeroes it.
    /// </summary>
    [SerializeField] private float currentEnergyStage;
    [SerializeField] private float widthCurve;
    [SerializeField] private float widthCurvePerOne;
    [SerializeField] private float trailLength;
    [SerializeField] private float trailLengthPerOne;


    /// <summary>
    /// Set once the inner ball reaches scale 2; a perfect block hit then calls ExplodeWhiteEnergy.
    /// </summary>
    [SerializeField] private bool readyToExplode;
    /// <summary>
    /// True while the energy drains after an explosion; DecreaseWhiteEnergyIfCan runs its loop only
    /// if this is set when it starts.
    /// </summary>
    [SerializeField] private bool exploded;
    private bool perfectJump;

    [SerializeField] private float movingSpeed;
    /// <summary>
    /// Each frame, PushDownIfCan adds pushForce / divider downward, so a larger divider gives a
    /// gentler slam.
    /// </summary>
    [SerializeField] private float divider;
    [SerializeField] private float multiplier;

    [SerializeField] private float pushForce = 10f;
    private float startPushForce = 4f;
    private float resurrectPushForce = 6f;
    /// <summary>
    /// canPush allows one downward push per bounce; pushing keeps PushDownIfCan running until the
    /// next collision clears it.
    /// </summary>
    private bool pushing;
    private bool canPush = true;
    private bool alive = true;

    [SerializeField] private float shockWaveDownDistance;

    private CameraBehavior myCam;
    private Rigidbody2D myRb;
    private GameplayControl gameplayControl;
    // Start is called before the first frame update
    void Start()
    {
        myRb = GetComponent<Rigidbody2D>();
        gameplayControl = FindObjectOfType<GameplayControl>();
        myCam = FindObjectOfType<CameraBehavior>();

        // With the default maxPerfectWhiteStage of 15, each perfect adds 2 / 15 ≈ 0.133 to the
        // target scale, so 15 perfects reach the full scale of 2.
        energyStageScalePerOne = 2f / maxPerfectWhiteStage;

        // The full trail width is twice the ball trail's starting width; for example, a start key
        // of 0.3 gives 0.6, or 0.04 per stage over 15 stages.
        widthCurve = GetComponent<TrailRenderer>().widthCurve.keys[0].value * 2;
        widthCurvePerOne = widthCurve / maxPerfectWhiteStage;

        // The inner ball's configured trail time is read as the full length before it is zeroed
        // below, so that trail starts hidden and grows with energy.
        trailLength = perfectBallInBall.GetComponent<TrailRenderer>().time;
        trailLengthPerOne = trailLength / maxPerfectWhiteStage;

        perfectBallInBall.GetComponent<TrailRenderer>().time = 0;

        // Needs myRb from above; it adds (4, 4) to the current velocity.
        StartPush();
    }

    /// <summary>
    /// Each frame, shrinks the inner ball's scale, trail width and trail time by one stage divided
    /// by energyStageScaleSpeedDecreaser. With the default of 1, a full scale of 2 drains in about
    /// 15 frames. At zero it clears exploded and calls ResetPerfectWhiteEnergy, which also stops
    /// the escaping particle.
    /// </summary>
    private IEnumerator DecreaseWhiteEnergyIfCan()
    {
        if (exploded)
        {
            while (perfectBallInBall.transform.localScale.x > 0)
            {
                float incr = energyStageScalePerOne / energyStageScaleSpeedDecreaser;
                perfectBallInBall.transform.localScale -= new Vector3(incr, incr);

                float widthIncr = widthCurvePerOne / energyStageScaleSpeedDecreaser;
                // The width curve is rebuilt and reassigned every frame: the start key is the
                // current start width minus one step, and the end key stays 0.
                AnimationCurve curve = new AnimationCurve();
                curve.AddKey(0f, perfectBallInBall.GetComponent<TrailRenderer>().widthCurve.keys[0].value - widthIncr);
                curve.AddKey(1f, 0f);
                perfectBallInBall.GetComponent<TrailRenderer>().widthCurve = curve;

                float incrLength = trailLengthPerOne / energyStageScaleSpeedDecreaser;
                perfectBallInBall.GetComponent<TrailRenderer>().time -= incrLength;

                if (perfectBallInBall.transform.localScale.x <= 0)
                {
                    exploded = false;
                    ResetPerfectWhiteEnergy();
                }
                yield return 0;
            }
        }
        
    }
    /// <summary>
    /// The escaping-energy particle is a child so it follows the ball; ResetPerfectWhiteEnergy
    /// stops and removes it. exploded must be set before the coroutine starts, or its loop is
    /// skipped.
    /// </summary>
    public void StartWhiteEnergyDecreasing()
    {
        currentEnergyEscapingParticle = Instantiate(energyEscapingParticle, transform.position, Quaternion.identity, transform);
        exploded = true;
        StartCoroutine(DecreaseWhiteEnergyIfCan());
    }

    public bool GetPerfectJump()
    {
        return perfectJump;
    }
    /// <summary>
    /// Clears the super-jump state and restores canPush, so the next StartPushingDown takes the
    /// normal branch; any remaining white energy is dropped at once.
    /// </summary>
    public void ResetPerfectJump()
    {
        perfectJump = false;
        canPush = true;
        exploded = false;
        ResetPerfectWhiteEnergy();
    }

    /// <summary>
    /// Each frame, grows the inner ball by a twentieth of a stage (with defaults, 0.133 / 20 ≈
    /// 0.0067), with matching trail width and time, until its scale reaches currentEnergyStage. One
    /// stage takes about 20 frames. Once readyToExplode is set, new calls do nothing.
    /// </summary>
    private IEnumerator IncreaseWhiteEnergyIfCan()
    {
        if(!readyToExplode)
        {
            while (perfectBallInBall.transform.localScale.x < currentEnergyStage)
            {
                float incr = energyStageScalePerOne / energyStageScaleSpeedIncreaser;
                perfectBallInBall.transform.localScale += new Vector3(incr, incr);

                float widthIncr = widthCurvePerOne / energyStageScaleSpeedIncreaser;
                AnimationCurve curve = new AnimationCurve();
                curve.AddKey(0f, perfectBallInBall.GetComponent<TrailRenderer>().widthCurve.keys[0].value + widthIncr);
                curve.AddKey(1f, 0f);
                perfectBallInBall.GetComponent<TrailRenderer>().widthCurve = curve;

                float incrLength = trailLengthPerOne / energyStageScaleSpeedIncreaser;
                perfectBallInBall.GetComponent<TrailRenderer>().time += incrLength;

                if (perfectBallInBall.transform.localScale.x >= 2)
                {
                    readyToExplode = true;
                }
                yield return 0;
            }
        }
       
    }
    public bool GetReadyToExplode()
    {
        return readyToExplode;
    }
    /// <summary>
    /// Replaces the velocity with an upward launch plus movingSpeed * 2 forward. Because canPush is
    /// set to false, the perfectJump branch of StartPushingDown is the only way to slam down during
    /// this jump.
    /// </summary>
    public void ExplodeWhiteEnergy()
    {
        AudioPlayer.SuperJump();
        myRb.velocity = (Vector2.up * pushForce * multiplier) + (Vector2.right * movingSpeed * 2f);
        readyToExplode = false;
        perfectJump = true;
        canPush = false;
    }
    /// <summary>
    /// Counts above maxPerfectBlackStageTwo change neither system.
    /// </summary>
    public void IncreasePerfectBlack(int perfectCount)
    {
        if (perfectCount <= maxPerfectBlackStage)
        {
            ChangePerfectBlack(perfectCount);
        }
        else if (perfectCount <= maxPerfectBlackStageTwo)
        {
            ChangePerfectBlackStageTwo(perfectCount);
        }
        
    }
    /// <summary>
    /// Raises the target by one stage while it is under 2, then starts a growth coroutine toward
    /// it.
    /// </summary>
    public void IncreasePerfectWhiteEnergy()
    {
        if(currentEnergyStage < 2)
        {
            currentEnergyStage += energyStageScalePerOne;
            StartCoroutine(IncreaseWhiteEnergyIfCan());
        }        
    }
    /// <summary>
    /// Zeroes both systems; the stage-two size works out to (maxPerfectBlackStage -
    /// maxPerfectBlackStage) / 15 = 0.
    /// </summary>
    public void ResetPerfectBlack()
    {
        ChangePerfectBlack(0);
        ChangePerfectBlackStageTwo(maxPerfectBlackStage);
    }
    public void ResetPerfectWhiteEnergy()
    {
        readyToExplode = false;
        // The particle is stopped first and destroyed half a second later, so its live particles
        // can fade out.
        if (currentEnergyEscapingParticle)
        {
            currentEnergyEscapingParticle.GetComponent<ParticleSystem>().Stop();
            Destroy(currentEnergyEscapingParticle.gameObject, 0.5f);
        }
        perfectBallInBall.transform.localScale = Vector3.zero;

        AnimationCurve curve = new AnimationCurve();
        curve.AddKey(0f, 0f);
        curve.AddKey(1f, 0f);
        perfectBallInBall.GetComponent<TrailRenderer>().widthCurve = curve;

        perfectBallInBall.GetComponent<TrailRenderer>().time = 0;
        currentEnergyStage = 0;
    }
    private void ChangePerfectBlack(int numb)
    {
        var main = ballsBlackParticle.main;
        // Size grows linearly; for example, 10 perfects give 10 / 15 ≈ 0.67.
        main.startSize = numb / 15f;
    }
    private void ChangePerfectBlackStageTwo(int numb)
    {
        var main = ballsBlackParticleStageTwo.main;
        // Offset by maxPerfectBlackStage so this system starts from 0; with defaults, 20 perfects
        // give (20 - 10) / 15 ≈ 0.67.
        main.startSize = (numb - maxPerfectBlackStage) / 15f;
    }
    private void StartPush()
    {
        myRb.velocity += new Vector2(1f, 1f) * startPushForce;
    }
    public void ResurrectPush()
    {
        // Adds (6, 9) to the current velocity, a steeper push than the starting (4, 4).
        GetComponent<Rigidbody2D>().velocity += new Vector2(1f, 1.5f) * resurrectPushForce;
    }
    public bool GetAlive()
    {
        return alive;
    }
    /// <summary>
    /// Any collision counts as a landing: it spawns a shock wave, re-arms the downward push, breaks
    /// the other object if it has a BlockBehavior, then bounces through PushUp.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        ShockWaveEffect();
        canPush = true;

        if (collision.gameObject.GetComponent<BlockBehavior>())
        {
            collision.gameObject.GetComponent<BlockBehavior>().DestroyBlockByBall();
        }

        PushUp();
    }
    /// <summary>
    /// alive turns false immediately but the object is removed one second later, so GetAlive
    /// callers see the death before the ball disappears.
    /// </summary>
    public void Death()
    {
        AudioPlayer.Death();

        alive = false;
        Destroy(gameObject, 1f);
        gameplayControl.BallDied();
        myCam.BallDiedFOV();
    }
    private void TapParticleEffect()
    {
        Instantiate(tapParticle, transform.position, Quaternion.identity);
    }
    private void ShockWaveEffect()
    {
        // Offset downward by shockWaveDownDistance so the wave appears below the ball's centre.
        Instantiate(shockWaveParticle, transform.position + (Vector3.down * shockWaveDownDistance), Quaternion.identity);
    }
    /// <summary>
    /// One push per bounce: canPush is cleared here and restored on the next collision. During a
    /// super jump canPush is false, so the second branch lets one push through and asks
    /// GameplayControl to reset the perfect jump. Both branches replace the velocity, set drag to 1
    /// and start PushDownIfCan.
    /// </summary>
    public void StartPushingDown()
    {
        if (canPush)
        {
            myRb.velocity = (Vector2.down * pushForce * multiplier) + (Vector2.right * movingSpeed * (multiplier/1.25f));
            TapParticleEffect();
            GetComponent<ParticleSystem>().Play();
            myRb.drag = 1f;
            canPush = false;
            pushing = true;
            StartCoroutine(PushDownIfCan());
        }
        else if(perfectJump)
        {
            gameplayControl.ResetPerfectJump();
            myRb.velocity = (Vector2.down * pushForce * multiplier) + (Vector2.right * movingSpeed * (multiplier/1.25f));
            TapParticleEffect();
            GetComponent<ParticleSystem>().Play();
            myRb.drag = 1f;
            canPush = false;
            pushing = true;
            StartCoroutine(PushDownIfCan());
        }
    }
    /// <summary>
    /// Keeps speeding the ball down and forward each frame until PushUp clears pushing; for
    /// example, pushForce 10 with divider 20 adds 0.5 downward per frame.
    /// </summary>
    private IEnumerator PushDownIfCan()
    {
        while (pushing)
        {
            myRb.velocity += ((Vector2.down * pushForce) / divider);
            myRb.velocity += ((Vector2.right * movingSpeed) / (divider * (1.25f)));
            yield return 0;
        }
    }
    private void PushUp()
    {
        // Divides the landing velocity by 1.7 less the bonuses, but never by less than 1; e.g. with
        // 3 jump-overs and 0 blocks the divisor is 1.7-0.375=1.325, so the bounce keeps more speed.
        myRb.velocity = myRb.velocity / Mathf.Max(1f, 1.7f - ((jumpOverForceMult / 8) + (gameplayControl.GetBlocksDestroyed() / 600f)));
        // Adds forward speed as progress grows; for example, 100 destroyed blocks add 100 / 200 =
        // 0.5 to x.
        myRb.velocity = new Vector3(myRb.velocity.x + (gameplayControl.GetBlocksDestroyed() / 200f), myRb.velocity.y);
        // Removing drag and clearing pushing ends PushDownIfCan's loop; the jump-over bonus is
        // used up on this bounce.
        myRb.drag = 0f;
        pushing = false;
        ResetJumpOverMult();
    }
    public void IncreaseJumpOverMult()
    {
        // The cap of 3 means jump-overs can lower PushUp's divisor by at most 3 / 8 = 0.375.
        if(jumpOverForceMult < 3)
        {
            jumpOverForceMult += 1;
            myCam.JumpOverCamIncrease();
        }
    }
    public void ResetJumpOverMult()
    {
        jumpOverForceMult = 0;
        myCam.ResetPerfectFOV();
    }
}
