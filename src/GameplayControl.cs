using UnityEngine;

/// <summary>
/// The run's state: score, zone, blocks, the perfect streak and the perfect-jump chain. Passes the
/// player's taps to the ball and notices when it falls out of view.
/// </summary>
public class GameplayControl : MonoBehaviour
{
    [SerializeField] private GameObject ballPrefab;
    [SerializeField] private float deathDistance = 10f;
    [SerializeField] private int blocksPerZone = 10;
    [SerializeField] private int scorePerBlock = 1;
    [SerializeField] private int scorePerJumpOver = 2;
    [SerializeField] private int scorePerPerfect = 2;
    [SerializeField] private int scorePerPerfectJump = 3;

    private BallBehavior ball;
    private int score;
    private int zone;
    private int blocksCreated;
    private int blocksDestroyed;
    private int perfectCount;
    private int perfectJumpMultiplier = 1;
    private bool ballDied;

    void Start()
    {
        ball = FindObjectOfType<BallBehavior>();
    }

    void Update()
    {
        if (ball && ball.GetAlive())
        {
            if (Input.GetMouseButtonDown(0))
            {
                ball.StartPushingDown();
            }
            if (ball.transform.position.y < Camera.main.transform.position.y - deathDistance)
            {
                ball.Death();
            }
        }
    }
    public int GetScore()
    {
        return score;
    }
    public int GetZone()
    {
        return zone;
    }
    public void SwitchToNextZone()
    {
        zone++;
    }
    /// <summary>
    /// True while the newest block is the N-th created since the last door, N being blocksPerZone.
    /// </summary>
    public bool CheckReadyToChangeZone()
    {
        return blocksCreated % blocksPerZone == 0;
    }
    public void IncreaseBlocksCreated()
    {
        blocksCreated++;
    }
    public int GetBlocksDestroyed()
    {
        return blocksDestroyed;
    }
    public void IncreaseBlocksDestroyed()
    {
        blocksDestroyed++;
    }
    public void IncreaseScore(Transform block)
    {
        score += scorePerBlock;
    }
    public void IncreaseScoreOnJumpOver(Transform block)
    {
        score += scorePerJumpOver;
    }
    /// <summary>
    /// Each block passed in one perfect jump is worth one step more than the one before.
    /// </summary>
    public void IncreaseScoreOnPerfectJump(Transform block)
    {
        score += scorePerPerfectJump * perfectJumpMultiplier;
        perfectJumpMultiplier++;
    }
    public void IncreasePerfect(Transform block)
    {
        perfectCount++;
        score += scorePerPerfect;
        ball.IncreasePerfectBlack(perfectCount);
        ball.IncreasePerfectWhiteEnergy();
    }
    public void ResetPerfect()
    {
        perfectCount = 0;
        ball.ResetPerfectBlack();
    }
    public void PerfectJump()
    {
        perfectJumpMultiplier = 1;
    }
    public void ResetPerfectJumpMultiplier()
    {
        perfectJumpMultiplier = 1;
    }
    public void ResetPerfectJump()
    {
        ResetPerfectJumpMultiplier();
        ball.ResetPerfectJump();
    }
    public void BallDied()
    {
        ballDied = true;
    }
    /// <summary>
    /// The continue button: after a death, a new ball enters at the camera and blocks spawn ahead.
    /// </summary>
    public void Resurrect()
    {
        if (ballDied)
        {
            ballDied = false;
            ball = Instantiate(ballPrefab, Camera.main.transform.position, Quaternion.identity).GetComponent<BallBehavior>();
            ball.ResurrectPush();
            FindObjectOfType<BlockInstatiatorBehavior>().StartBlockSpawning();
        }
    }
}
