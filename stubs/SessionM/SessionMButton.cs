// Stand-in for the SessionM plugin's SessionMButton component: keeps whether the game lets it show.
using UnityEngine;

public class SessionMButton : MonoBehaviour
{
	public bool CanShow = true;
}
