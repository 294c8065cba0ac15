/*
 * Plays a sprite-sheet animation by moving the material's texture offset across a grid of _uvTieX
 * by _uvTieY frames at _fps frames a second. A random start frame keeps copies of the prop out of
 * step.
 */
using UnityEngine;

public class AnimatedTexture : MonoBehaviour {
	
	//SET THESE EQUAL TO THE NUMBER OF COLUMS AND ROWS YOU HAVE IN YOUR TEXTURE
	public int _uvTieX = 1;
	public int _uvTieY = 1;
	public int randomUV;
	public int randomUV2;

	//THIS IS THE FPS OF THE TEXTURE ANIMATION
	public int _fps = 10;

	private int _lastIndex = -1;

	private Vector2 _size; 

	private Renderer _myRenderer;

	void Start () 
	{
    randomUV = Random.Range(1,8);
    // randomUV is 1 to 7 because Random.Range's integer maximum is exclusive, so the frame offset
    // is 16 to 22.
    randomUV2 = randomUV + 15;
		_size = new Vector2 ( 1.0f / _uvTieX, 1.0f / _uvTieY );
		
		_myRenderer = renderer;

		if (_myRenderer == null) {
			enabled = false;
		}
	}
	
	void Update () 
	{
		// Example with a 4x2 grid at 10 fps and 1.25 s: 12.5 + 16 = 28.5, truncated to 28, and 28
		// % 8 = 4.
		int index = (int) ( Time.timeSinceLevelLoad*_fps + randomUV2  ) % ( _uvTieX * _uvTieY );
		
		// The material is updated only when the frame changes, not every Update.
		if ( index != _lastIndex ) 
		{
			int indexX = index % _uvTieX;
			int indexY = index / _uvTieX;

			// Rows count down from the top of the texture: frame 4 in a 4x2 grid is column 0, row
			// 1, giving offset (0, 1 - 0.5 - 0.5) = (0, 0).
			Vector2 offset = new Vector2 ( indexX * _size.x, 1.0f - _size.y - indexY * _size.y );

			_myRenderer.material.SetTextureOffset ( "_MainTex", offset );
			_myRenderer.material.SetTextureScale ( "_MainTex",  _size );

			_lastIndex = index;
		}
	}
}
