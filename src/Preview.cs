/*
 * Abstract store preview that is told about selected items and can be cleared or destroyed.
 */
using UnityEngine;

public abstract class Preview : MonoBehaviour
{
	public StoreManager storeManager;
   	public abstract void ItemSelected(StoreItem item);
	public abstract void Clear();
	public abstract void DestroyPreview();
}
