/*
 * Flashes a white panel: Fade, run as a coroutine, shows it and lowers the material alpha by 0.05
 * every 0.1 seconds, then hides it and restores the starting color for the next flash.
 */
using UnityEngine;
using System.Collections;

public class ChaserPanel : MonoBehaviour {

	public UISprite whiteBackground;

	public IEnumerator Fade()
	{
		Color originalColor = whiteBackground.renderer.material.color;

		gameObject.SetActiveRecursively(true);
		Material fadeMaterial = whiteBackground.renderer.material;
		Color fadeColor = fadeMaterial.color;

		while(true)
		{
			fadeColor = fadeMaterial.color;
			fadeColor.a -= 0.05f;
			fadeMaterial.color = fadeColor;

			yield return new WaitForSeconds(0.1f);

			if(fadeMaterial.color.a <= 0)
			{
				gameObject.SetActiveRecursively(false);
				fadeMaterial.color = originalColor;
				break;
			}
		}
	}
}
