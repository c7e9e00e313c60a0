/*
 * When a collider leaves this trigger, its BlockBehavior is told it was jumped over.
 */
using UnityEngine;

public class BallBlockJumpOverTrigger : MonoBehaviour
{
    private void OnTriggerExit2D(Collider2D collision)
    {
        collision.gameObject.GetComponent<BlockBehavior>().JumpOver();
    }
}
