/*
 * Fills one payout row from a SpinPrize: the description label, then up to three symbol slots that
 * each show the prize's reel symbol sprite. The slot count comes from symbolCountRequrement, and
 * slots beyond it have their parent backdrop deactivated and detached. Each slot that is shown has
 * its scale multiplied by a factor taken from the source sprite's on-screen size.
 */
using UnityEngine;

public class PayoutButton : MonoBehaviour
{
	public UILabel payoutDescription;
	public UISprite sprite1;
	public UISprite sprite2;
	public UISprite sprite3;

	public void InitWith(SpinPrize spinPrize)
	{
		payoutDescription.text = spinPrize.description;
		UISprite spriteData = spinPrize.reelSymbol.sprite;
		// With no sprite, the description is already set but every slot is left untouched.
		if( spriteData == null )
		{
			UtilScript.LogError("PayoutButton ("+ spinPrize.name +") null sprite");
			return;
		}

		// rescale sprite to make it square if needed
		Vector2 spriteDims = new Vector2( spriteData.relativeSize.x * spriteData.cachedTransform.localScale.x,
				 						   spriteData.relativeSize.y * spriteData.cachedTransform.localScale.y);

		// The longer side keeps factor 1 and the shorter side gets the ratio: a 60 by 30 sprite
		// gives (1, 0.5, 1), and a square one gives (1, 1, 1).
		Vector3 squareScaleVec;
		if(spriteDims.x > spriteDims.y)
		{
			float scale = spriteDims.y/spriteDims.x;
			squareScaleVec = new Vector3(1,scale,1);
		}
		else
		{
			float scale = spriteDims.x/spriteDims.y;
			squareScaleVec = new Vector3(scale,1,1);
		}
		// The factor multiplies the slot's current scale, so a second InitWith on the same button
		// compounds it. A requirement of 2 fills sprite1 and sprite2 and removes sprite3's
		// backdrop.
		if(spinPrize.symbolCountRequrement >= 1)
		{
			sprite1.spriteName = spriteData.spriteName;
			sprite1.cachedTransform.localScale = new Vector3(sprite1.cachedTransform.localScale.x*squareScaleVec.x,sprite1.cachedTransform.localScale.y*squareScaleVec.y,sprite1.cachedTransform.localScale.z*squareScaleVec.z);
		}
		else
		{
			Transform toDestroy = sprite1.transform.parent;  	// Get rid of the extra backdrop too
			NGUITools.SetActive(toDestroy.gameObject, false);
			toDestroy.gameObject.transform.parent = null;
		}
		if(spinPrize.symbolCountRequrement >= 2)
		{
			sprite2.spriteName = spriteData.spriteName;
			sprite2.cachedTransform.localScale = new Vector3(sprite2.cachedTransform.localScale.x*squareScaleVec.x,sprite2.cachedTransform.localScale.y*squareScaleVec.y,sprite2.cachedTransform.localScale.z*squareScaleVec.z);
		}
		else
		{
			Transform toDestroy = sprite2.transform.parent;  	// Get rid of the extra backdrop too
			NGUITools.SetActive(toDestroy.gameObject, false);
			toDestroy.gameObject.transform.parent = null;
		}
		if(spinPrize.symbolCountRequrement >= 3)
		{
			sprite3.spriteName = spriteData.spriteName;
			sprite3.cachedTransform.localScale = new Vector3(sprite3.cachedTransform.localScale.x*squareScaleVec.x,sprite3.cachedTransform.localScale.y*squareScaleVec.y,sprite3.cachedTransform.localScale.z*squareScaleVec.z);
		}
		else
		{
			Transform toDestroy = sprite3.transform.parent;  	// Get rid of the extra backdrop too
			NGUITools.SetActive(toDestroy.gameObject, false);
			toDestroy.gameObject.transform.parent = null;
		}
	}
}
