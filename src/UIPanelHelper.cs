// Marks a panel that its UIWidgetHelpers belong to.
using UnityEngine;

public class UIPanelHelper : MonoBehaviour
{
}
