/*
 * Holds the label of one section header row in a list.
 */
using UnityEngine;

public class HeaderItem : MonoBehaviour {
	public UILabel headerText;
}
