using UnityEngine;

/// <summary>
/// Plays each game sound once through the AudioSource beside the scene's AudioPlayer.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    [SerializeField] private AudioClip superJumpClip;
    [SerializeField] private AudioClip deathClip;
    [SerializeField] private AudioClip jumpOverClip;
    [SerializeField] private AudioClip blockDestructionClip;
    [SerializeField] private AudioClip perfectClip;
    [SerializeField] private AudioClip blockExplosionClip;

    public static void SuperJump()
    {
        PlayOnce(FindObjectOfType<AudioPlayer>().superJumpClip);
    }
    public static void Death()
    {
        PlayOnce(FindObjectOfType<AudioPlayer>().deathClip);
    }
    public static void JumpOver()
    {
        PlayOnce(FindObjectOfType<AudioPlayer>().jumpOverClip);
    }
    public static void BlockDestuction()
    {
        PlayOnce(FindObjectOfType<AudioPlayer>().blockDestructionClip);
    }
    public static void Perfect()
    {
        PlayOnce(FindObjectOfType<AudioPlayer>().perfectClip);
    }
    public static void BlockExplosion()
    {
        PlayOnce(FindObjectOfType<AudioPlayer>().blockExplosionClip);
    }
    private static void PlayOnce(AudioClip clip)
    {
        FindObjectOfType<AudioPlayer>().GetComponent<AudioSource>().PlayOneShot(clip);
    }
}
