/*
 * Drives random bends during unpaused play: DoBend picks targets within xInterval and yInterval,
 * eases the bend there through BendyManger, waits a random time drawn from WaitTime, eases back to
 * zero, and waits again before letting Update start the next cycle. canExecute keeps only one
 * cycle running at a time.
 */
using UnityEngine;
using System.Collections;

public class BendyUpdate : MonoBehaviour 
{
	
    public float rate;
    public Vector2 xInterval, yInterval;
    public Vector2 WaitTime;
	
	public float xTurnPoint;
	public float xTurnPointRate;
	
    internal bool done = false;
    
    internal bool canExecute = true;
    
    public void Update()
    {
        if(GameHud.GetInstance.startGame && !PauseHandler.GetInstance.IsPaused)
        {
            if(canExecute)
            {
                StartCoroutine(DoBend());
            }
        }
    }
    
    public IEnumerator DoBend()
    {
        canExecute = false;
        
        float newX = Random.Range(xInterval.x, xInterval.y);
        float newY = Random.Range(yInterval.x, yInterval.y);
        
        yield return StartCoroutine(SetBend(newX, newY));
        
        yield return new WaitForSeconds(Random.Range(WaitTime.x, WaitTime.y));
        
        yield return StartCoroutine(SetBend(0, 0));
        
        yield return new WaitForSeconds(Random.Range(WaitTime.x, WaitTime.y));
        
        canExecute = true;
    }
    
    /// <summary>
    /// Resets bendPoint to xTurnPoint, then on each unpaused frame moves x and y toward their
    /// targets by rate per second and bendPoint toward zero by xTurnPointRate. It ends only when
    /// all three arrive in the same frame, and paused frames just wait. MoveTowards lands exactly
    /// on the target, so the inequality checks can end the loop; e.g. a rate of 2 takes xBend from
    /// 0 to 1 in 0.5 s.
    /// </summary>
    public IEnumerator SetBend(float toValueX, float toValueY)
    {
        done = false;
        
        BendyManger.instance.bendPoint = xTurnPoint;
        
        while(!done)
        {
            if(GameHud.GetInstance.startGame && !PauseHandler.GetInstance.IsPaused)
            {
                done = true;
                
                if(toValueX != BendyManger.instance.xBend)
                {
                    BendyManger.instance.xBend = Mathf.MoveTowards(BendyManger.instance.xBend, toValueX, rate * Time.deltaTime);
                    
                    done = false;
                }
                
                if(toValueY != BendyManger.instance.yBend)
                {
                    BendyManger.instance.yBend = Mathf.MoveTowards(BendyManger.instance.yBend, toValueY, rate * Time.deltaTime);
                    
                    done = false;
                }
                
                
                if(BendyManger.instance.bendPoint != 0)
                {
                    BendyManger.instance.bendPoint = Mathf.MoveTowards(BendyManger.instance.bendPoint, 0f, xTurnPointRate * Time.deltaTime);
                    
                    done = false;
                }
            }
            
            yield return null;
        }
    }
}
