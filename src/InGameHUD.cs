/*
 * The in-run HUD on the first child of Prefabs/HudFull: score, gem count, the gem meter bar with
 * its multiplier level icons (x1 to x5), the pause button and the distance pop-up panel whose
 * bonusText GameHud fills. UpdateGemText shows a gem count and keeps it in GemTextNumber, which
 * GameHud counts up from. MeterFill shows the icon for a meter level (0 = x1, 1 = x2 ... 4 = x5);
 * ResetGemWidgets goes back to x1.
 */
using UnityEngine;

public class InGameHUD : MonoBehaviour
{
	public UIPanel distancePanel;
	public UILabel bonusText;
	public UIButton pauseButton;
	public UIFilledSprite scoreProgBar;
	public UILabel scoreText;
	public UISprite scoreBox;
	public UILabel gemText;
	public UISprite x1;
	public UISprite x2;
	public UISprite x3;
	public UISprite x4;
	public UISprite x5;

	int gemTextNumber;

	public int GemTextNumber
	{
		get { return gemTextNumber; }
	}

	public void UpdateGemText(int gems)
	{
		gemTextNumber = gems;
		if (gemText != null)
		{
			gemText.text = gems.ToString();
		}
	}

	public void ResetGemWidgets()
	{
		MeterFill(0);
	}

	public void MeterFill(int level)
	{
		UISprite[] icons = { x1, x2, x3, x4, x5 };
		for (int i = 0; i < icons.Length; i++)
		{
			if (icons[i] != null)
			{
				NGUITools.SetActive(icons[i].gameObject, i == level);
			}
		}
	}
}
