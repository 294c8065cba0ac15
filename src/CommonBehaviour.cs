/*
 * Base behaviour giving subclasses a debug log that is compiled in only for editor or global-debug
 * builds and can be switched off per instance.
 */
using UnityEngine;
using System.Diagnostics;

public class CommonBehaviour : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private bool debugThis = true;

    #endregion

    #region Public Methods

    [Conditional("GLOBAL_DEBUGGING_ENABLED"), Conditional("UNITY_EDITOR")]
    public void PrintDebug(string message)
    {
        if (debugThis)
        {
            // Frame 1 skips PrintDebug itself, so the trace shows the caller's file and line.
            var stackTrace = new StackTrace(new StackFrame(1, true));
            UnityEngine.Debug.Log(Time.frameCount.ToString() + '/' + GetType().ToString() + '[' + name + "]: " + message + "\n" + stackTrace);
        }
    }
    #endregion
}
