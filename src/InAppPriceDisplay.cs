/*
 * Shows a product's store price in a UILabel. Update polls InAppPurchaseManager for the price, and
 * the component disables itself once a non-empty price string is shown.
 */
using UnityEngine;

public class InAppPriceDisplay : MonoBehaviour
{
	private const float TextUpdateInterval = 0.25f;

	public UILabel Target;

	private string productIdentifier;

	public string ProductIdentifier
	{
		get { return productIdentifier; }
		// Re-enables the component so that Update polls again for the new identifier.
		set
		{
			productIdentifier = value;

			loading = true;
			enabled = true;
		}
	}

	private int loadingStage;
	private readonly string[] LoadingStages = { ".", "..", "...", ".." };
	private bool loading = true;

	/// <summary>
	/// Starts at the interval, so with the &gt; test the first loading frame with a nonzero
	/// deltaTime switches the text at once.
	/// </summary>
	private float timeSinceTextSwitch = TextUpdateInterval;

	void Start()
	{
		Target.text = string.Empty;
	}

	void Update()
	{
		if (!loading)
		{
			return;
		}

		if (!string.IsNullOrEmpty(productIdentifier))
		{
			loading = false;

			string priceString = InAppPurchaseManager.instance.GetPriceForProductID(productIdentifier);
			if (priceString.Length > 0)
			{
				loading = false;
				Target.text = priceString;
				enabled = false;
			}
		}

		if (loading)
		{
			timeSinceTextSwitch += Time.deltaTime;
			if (timeSinceTextSwitch > TextUpdateInterval)
			{
				timeSinceTextSwitch = 0;

				if (string.IsNullOrEmpty(productIdentifier))
				{
					Target.text = string.Empty;
				}
				else
				{
					// The stage is incremented before use, so starting from stage 0 the label
					// shows ".." first and wraps back to index 0 after index 3.
					++loadingStage;
					if (loadingStage >= LoadingStages.Length)
					{
						loadingStage = 0;
					}

					Target.text = LoadingStages[loadingStage];
				}
			}
		}
	}
}
