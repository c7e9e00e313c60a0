/*
 * Spawns blocks in a continuing line. Start places the first block at the camera, and when a block
 * first enters this trigger, a new block is placed to its right. The height spread grows as more
 * blocks are destroyed.
 */
using UnityEngine;

public class BlockInstatiatorBehavior : MonoBehaviour
{

    [SerializeField] private float step;
    [SerializeField] private GameObject blockBase;
    private int blocksSpawnedDown = 0;

    private GameplayControl gameplayControl;

    // Start is called before the first frame update
    void Start()
    {
        // Overrides any step set in the inspector with 4.3 world units.
        step = 4.3f;
        gameplayControl = FindObjectOfType<GameplayControl>();
        Instantiate(blockBase, new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y), Quaternion.identity);
        gameplayControl.IncreaseBlocksCreated();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.GetComponent<BlockBehavior>())
        {
            BlockBehavior currentBlock = collision.gameObject.GetComponent<BlockBehavior>();
            if (currentBlock.ReadyToSpawnNew())
            {
                InstantiateBlock(collision.gameObject);
                currentBlock.BlockSpawned();
            }
        }
    }

    public void StartBlockSpawning()
    {
        InstantiateBlock(FindObjectOfType<BlockBehavior>().gameObject);
    }

    private void InstantiateBlock(GameObject block)
    {
        // The height spread grows with progress up to a cap; for example, 25 destroyed blocks give
        // 0.5, and 75 or more give 1.5.
        float maxHeightMultiplier = Mathf.Clamp(gameplayControl.GetBlocksDestroyed() / 50f, 0f, 1.5f);

        float xMultiplier = UnityEngine.Random.Range(0.8f, 1.5f);
        float randDownMovement = UnityEngine.Random.Range(-2f, 0f);
        float randMiddleMovement = UnityEngine.Random.Range(0f, 1f);
        float randHeightMultiplier = UnityEngine.Random.Range(0.5f, maxHeightMultiplier);

        // For example, a block at x 0 with xMultiplier 1 and randHeightMultiplier 0.5 puts the
        // next block at 4.3 + 0.5 = 4.8.
        float xPos = block.transform.position.x + step * xMultiplier + randHeightMultiplier;
        float yPos;
        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
        {
            // A drop of up to 2 units is allowed only once in a row; the next coin flip that picks
            // down becomes a rise and resets the counter.
            if(blocksSpawnedDown < 1)
            {
                yPos = block.transform.position.y + randDownMovement;
                blocksSpawnedDown++;
            }
            else
            {
                yPos = block.transform.position.y + randHeightMultiplier + randMiddleMovement;
                blocksSpawnedDown = 0;
            }
        }
        else
        {
            yPos = block.transform.position.y + randHeightMultiplier + randMiddleMovement;
            blocksSpawnedDown = 0;
        }

        Instantiate(blockBase, new Vector3(xPos, yPos), Quaternion.identity);
        gameplayControl.IncreaseBlocksCreated();
    }
}
