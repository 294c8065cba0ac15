/*
 * Holds an inspector-assigned reference to the in-app purchase manager, with no behaviour of its
 * own.
 */
using UnityEngine;

public class ITunesEventListener : MonoBehaviour
{
    public InAppPurchaseManager inAppManager;
}
