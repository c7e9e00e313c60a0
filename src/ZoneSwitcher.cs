using UnityEngine;

/// <summary>
/// First child of a zone door, which stands on its block: hitting that block opens the next zone.
/// </summary>
public class ZoneSwitcher : MonoBehaviour
{
    public void SwitchZone()
    {
        FindObjectOfType<GameplayControl>().SwitchToNextZone();
        transform.parent.parent.GetComponent<BlockBehavior>().ZoneSwitched();
    }
}
