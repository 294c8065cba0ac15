/*
 * Once a StoreManager exists, each enable shows the icon only if its section has a sale.
 */
using UnityEngine;

public class SaleIcon : MonoBehaviour {
	public string saleSectionName;
	
	void OnEnable()
	{
		if(StoreManager.instance != null)
			gameObject.active = FetchPrices.SectionHasSale(saleSectionName);
	}
}
