/*
 * Pushes world-bend settings to global shader properties, so every shader reading _XBend, _YBend,
 * _BendPoint or _CamDirection sees the same values. Other scripts reach it through instance, set
 * the public fields and call an Update method, or updateOnUpdate pushes all four values every
 * frame.
 */
using UnityEngine;

public class BendyManger : MonoBehaviour {
    
    public static BendyManger instance;
    
    public float xBend = 0;
    public float yBend = 0;
    public float bendPoint = 0;
    public Vector4 CamDefaultDirection;
    
    public bool updateOnUpdate = false;
    
    void Awake () {
        instance = this;
    }
    
    [System.Serializable]
    public class QuadrantSetup
    {
        public Vector4 qudrant1_4_dir;
        public Vector4 qudrant1_2_dir;
        public Vector4 qudrant2_3_dir;
        public Vector4 qudrant3_4_dir;
    }
    
    // Update is called once per frame
    void Update () {
        if (updateOnUpdate)
        {
            UpdateAll();
                         
        }
    }    
    
    public void UpdateBend()
    {
        Shader.SetGlobalFloat("_XBend", xBend);
        Shader.SetGlobalFloat("_YBend", yBend);
    }
    
    public void UpdateBendPoint()
    {
        Shader.SetGlobalFloat("_BendPoint", bendPoint);
    }
    
    public void UpdateDirection()
    {
        Shader.SetGlobalVector("_CamDirection", CamDefaultDirection);
    }
    
    /// <summary>
    /// Sends the same values as UpdateBend, UpdateBendPoint and UpdateDirection combined.
    /// </summary>
    public void UpdateAll()
    {
        Shader.SetGlobalFloat("_XBend", xBend);
        Shader.SetGlobalFloat("_YBend", yBend);
        Shader.SetGlobalFloat("_BendPoint", bendPoint);
        Shader.SetGlobalVector("_CamDirection", CamDefaultDirection);
    }
}
