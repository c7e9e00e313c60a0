using UnityEngine;

/// <summary>
/// The energy inside a block: shines with its ParticleSystem until the block is broken, jumped
/// over or landed on perfectly.
/// </summary>
public class EnergyBall : MonoBehaviour
{
    public void StopShiningOn()
    {
        GetComponent<ParticleSystem>().Stop();
    }
    public void StopShiningOnPerfect()
    {
        GetComponent<ParticleSystem>().Stop();
    }
    public void StopShiningOnJumpOver()
    {
        GetComponent<ParticleSystem>().Stop();
    }
}
