/*
 * Fills one collection cell. Unlocked collectables show their texture and caption; locked ones
 * show the inactive texture and "???". The cell is bound to the given panel so that dragging it
 * scrolls that panel.
 */
using UnityEngine;

public class CollectionListItem : MonoBehaviour
{
	public UITexture icon;
	public UILabel caption;
	public int displayOrder;
	public void UpdateWithCollectable( Collectable collectable, UIDraggablePanel parent )
	{
		if( CollectionManager.instance.IsCollectionUnlocked( collectable ) == true )
		{
			icon.mainTexture = collectable.collectionTexture;
			caption.text = collectable.caption;
		}
		else
		{
			icon.mainTexture = collectable.inactiveCollectionTexture;
			caption.text = "???";
		}
			
		GetComponent<UIDragPanelContents>().draggablePanel = parent;
	}
}
