using UnityEngine;

/// <summary>
/// A piece of a block, frozen until the block breaks.
/// </summary>
public class ShardBehavior : MonoBehaviour
{
    public void ActivatePhysics()
    {
        GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
    }
}
