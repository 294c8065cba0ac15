/*
 * Plays sounds in response to named events on the player's animations, through the SoundManager
 * cached in Start. Each handler sends one Resources path with fixed or randomised arguments.
 */
using UnityEngine;

public class PlayerAnimationEvents : MonoBehaviour
{
	SoundManager soundManager;
	
	private void Start()
	{
		soundManager = SoundManager.GetInstance;
	}
	
	private void PelicanEvent()
	{
		soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_PelicanLoop", SoundManager.SoundType.GameSounds, 1, 1, 0 );
	}
	
	private void PogoStart()
	{
		soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_Pogostick", SoundManager.SoundType.GameSounds, 1, 1, 0 );
	}
	
	
	private void Footstep()
	{
		// Picks footstep clip 1, 2 or 3, and randomises two of the numeric arguments between 0.8
		// and 1.2 so repeated steps sound different.
		soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_Footstep" + UnityEngine.Random.Range( 1, 4 ), SoundManager.SoundType.GameSounds, UnityEngine.Random.Range( 0.8f, 1.2f ), UnityEngine.Random.Range( 0.8f, 1.2f ), 0 );
	}
	
	private void PaintRun()
	{
		soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_PaintCanStep" + UnityEngine.Random.Range( 1, 3 ), SoundManager.SoundType.GameSounds, 1, 1, 0 );
	}
	
	
}
