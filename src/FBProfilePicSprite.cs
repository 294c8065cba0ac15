/*
 * Shows a picture loaded from a URL on this object's UITexture, destroying each texture it
 * replaces so that old textures don't pile up.
 */
using System.Collections;
using UnityEngine;

public class FBProfilePicSprite : MonoBehaviour {
	private UITexture texture;
	private Texture2D _currentTexture;
	/// <summary>
	/// Destroys the previous texture before the swap; a null value also disables the UITexture.
	/// </summary>
	private Texture2D currentTexture {
		get { return _currentTexture; }
		set {
			if(_currentTexture != null) {
				Destroy(_currentTexture);
			}
			_currentTexture = value;
			texture.mainTexture = _currentTexture;
			texture.enabled = (_currentTexture != null); // the object stays active, so a later load can start
		}
	}
	
	protected void Awake() {
		texture = GetComponent<UITexture>();
	}

	protected void OnDestroy() {
		currentTexture = null;
	}
	
	public void LoadImage(string url) {
		// Stops any earlier load so that a slower, older request can't overwrite a newer picture.
		StopAllCoroutines();
		if(url == null) {
			currentTexture = null;
		} else {
			StartCoroutine(LoadImageInternal(url));
		}
	}
	
	private IEnumerator LoadImageInternal(string url) {
		WWW request = new WWW(url);
		yield return request;
		if(request.error == null) {
			currentTexture = request.textureNonReadable;
		} else {
			currentTexture = null;
		}
	}	
}
