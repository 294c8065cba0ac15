/*
 * Shows debug text in the TextMesh of the DebugWidget that woke last, reached through the static
 * instance set in Awake.
 */
using UnityEngine;

public class DebugWidget : MonoBehaviour
{
    public static DebugWidget instance;
    // Use this for initialization
    void Awake()
    {
        instance = this;
    }

    public static void UpdateText(string s)
    {
        TextMesh textMesh = instance.gameObject.GetComponent<TextMesh>();
        textMesh.text = s;
    }
}
