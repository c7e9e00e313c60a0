/*
 * Gives the scripts static calls for six sounds. Each call passes PlayOnce a selector for one clip
 * field, and PlayOnce finds the first AudioPlayer in the scene and plays that clip on the
 * AudioSource of the same object.
 */
using System;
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
        PlayOnce(player => player.superJumpClip);
    }
    public static void Death()
    {
        PlayOnce(player => player.deathClip);
    }
    public static void JumpOver()
    {
        PlayOnce(player => player.jumpOverClip);
    }
    public static void BlockDestuction()
    {
        PlayOnce(player => player.blockDestructionClip);
    }
    public static void Perfect()
    {
        PlayOnce(player => player.perfectClip);
    }
    public static void BlockExplosion()
    {
        PlayOnce(player => player.blockExplosionClip);
    }
    private static void PlayOnce(Func<AudioPlayer, AudioClip> clip)
    {
        // Needs an AudioPlayer in the scene with an AudioSource beside it; if either is missing,
        // the call throws NullReferenceException.
        AudioPlayer player = FindObjectOfType<AudioPlayer>();
        player.GetComponent<AudioSource>().PlayOneShot(clip(player));
    }
}
