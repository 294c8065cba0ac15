using UnityEngine;

public class AchievementBackButton : MonoBehaviour {
	
	public void OnEnable()
	{
        //Only activate if the parent is active
        if(!this.transform.parent.gameObject.active)
        {
            this.gameObject.SetActiveRecursively(false);
        }
	}
}
