using UnityEngine;

/// <summary>
/// The perfect spot on top of its block: the ball entering it makes the landing perfect.
/// </summary>
public class PerfectBehavior : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.GetComponent<BallBehavior>())
        {
            transform.parent.GetComponent<BlockBehavior>().PerfectMove();
        }
    }
    public void DestroyPerfect()
    {
        Destroy(gameObject);
    }
}
