/*
 * Plays battle sounds through one shared AudioSource and sets the battle volume. Each Play method
 * swaps playSource's clip and then starts it, so starting one clip cuts off whatever that source
 * was playing.
 */
using UnityEngine;

public class BattleSoundController : MonoBehaviour
{
    [SerializeField]
    public AudioSource playSource;
    [SerializeField]
    public AudioClip turnPlayer;
    [SerializeField]
    public AudioClip tigger1;
    [SerializeField]
    public AudioClip turnPlayer3;
    [SerializeField]
    public AudioClip tigger3;
    [SerializeField]
    public AudioSource[] effectSource;

    public void PlayTurnPlayer()
    {
        playSource.clip = turnPlayer;
        playSource.Play();
    }
    
    public void PlayTigger1()
    {
        playSource.clip = tigger1;
        playSource.Play();
    }
    
    public void PlayTurnPlayer3()
    {
        playSource.clip = turnPlayer3;
        playSource.Play();
    }
    
    public void PlayTigger3()
    {
        playSource.clip = tigger3;
        playSource.Play();
    }
	
    /// <summary>
    /// The same volume goes to playSource and to every entry in effectSource, so music and effects
    /// change together; an empty effectSource array changes only playSource.
    /// </summary>
    public void OnBattleSoundValueChanged(float val)
    {
        playSource.volume = val;
        foreach (var source in effectSource)
        {
            source.volume = val;
        }
    }
}
