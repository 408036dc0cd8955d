/*
 * Plays button sounds, with each method putting its own clip on the single playSource and starting
 * it. Because every button shares that source, a new press replaces any button sound still playing
 * instead of layering over it. The source and clips are serialized fields, so they can be assigned
 * in the Unity inspector.
 */
using UnityEngine;

public class ButtonSoundController : MonoBehaviour
{
	[SerializeField]
	public AudioSource playSource;
	[SerializeField]
	public AudioClip btnOK;
	[SerializeField]
	public AudioClip btnOK2;
	[SerializeField]
	public AudioClip btnOK3;
	[SerializeField]
	public AudioClip btnBack;
	[SerializeField]
	public AudioClip btnPurchase;
	[SerializeField]
	public AudioClip btnTurnPlayer;
	[SerializeField]
	public AudioClip btnTurnPlayer2;
	[SerializeField]
	public AudioClip btnPush;

	public void PlayBtnOK()
	{
		playSource.clip = btnOK;
		playSource.Play();
	}
	
	public void PlayBtnOK2()
	{
		playSource.clip = btnOK2;
		playSource.Play();
	}
	
	public void PlayBtnOK3()
	{
		playSource.clip = btnOK3;
		playSource.Play();
	}
	
	public void PlayBtnBack()
	{
		playSource.clip = btnBack;
		playSource.Play();
	}

	public void PlayBtnTurnPlayer()
	{
		playSource.clip = btnTurnPlayer;
		playSource.Play();
	}

	public void PlayBtnTurnPlayer2()
	{
		playSource.clip = btnTurnPlayer2;
		playSource.Play();
	}
	   
	public void PlayBtnPush()
	{
		playSource.clip = btnPush;
		playSource.Play();
	}
	
	public void PlayBtnPurchase()
	{
		playSource.clip = btnPurchase;
		playSource.Play();
	}

}
