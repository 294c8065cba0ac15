/*
 * Reel symbol component that exposes its UISprite and orders by GameObject name, which Reel's
 * symbols.Sort relies on.
 */
using System;
using UnityEngine;

public class ReelSymbol : MonoBehaviour, IComparable<ReelSymbol>
{
	public bool isFiller = false;
    public UISprite sprite
    {
        get
        {
            return GetComponent<UISprite>();
        }
    }
	
	public int CompareTo(ReelSymbol other)
	{
		return this.name.CompareTo(other.name);
	}
}
