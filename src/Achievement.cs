/*
 * Holds one achievement's data, reports completion from a stored progress value, and orders
 * achievements by displayOrder when sorted.
 */
using UnityEngine;

public class Achievement : MonoBehaviour, System.IComparable
{
    public string code;

    public string achievementName;
    public int displayOrder;

    public string newDesc;

    public string oldDesc;

    public float targetEventCount;

    public StoreItem rewardItem;

    /// <summary>
    /// Indicates whether they've accomplished this attribute
    /// </summary>
    /// <returns></returns>
    public bool IsCompleted()
    {
        // Progress is stored under code and counts as completed only at 100 or more, so 99.5 is
        // not; a missing key gives false.
        if (KeychainPrefs.HasKey(code))
        {
            return KeychainPrefs.GetFloat(code) >= 100;
        }

        return false;
    }

    public string AmazonCode
    {
        get
        {
            // Dots become underscores, e.g. "a.b" gives "a_b".
            return code.Replace('.', '_');
        }
    }

    #region IComparable Members

    public int CompareTo(object otherObj)
    {
        // An argument of any other type makes this cast throw InvalidCastException.
        Achievement other = (Achievement)otherObj;

        if (displayOrder > other.displayOrder)
        {
            return 1;
        }
        else if (displayOrder < other.displayOrder)
        {
            return -1;
        }
        return 0;
    }

    #endregion
}
