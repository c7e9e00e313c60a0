using UnityEngine;

public class BlockDestructorBehavior : MonoBehaviour
{
    private GameplayControl gameplayControl;
    // Start is called before the first frame update
    void Start()
    {
        gameplayControl = FindObjectOfType<GameplayControl>();
    }

    /// <summary>
    /// Removes anything reaching this trigger, blocks and the ball alike.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Destroy(collision.gameObject);
    }
}
