/*
 * Registers one persistent component per type T: SingletonFailure adds the first matching instance
 * to a static dictionary and marks it DontDestroyOnLoad, and GetInstance reads it back or returns
 * null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public abstract class Singleton<T> : CommonBehaviour where T:CommonBehaviour
{


    protected static Dictionary<Type, T> instances = new Dictionary<Type, T>();


    protected Singleton() 
    {
        
    }

    #region Properties

    public static T GetInstance
    {
        get 
        {
            Type t = typeof(T);
            if(instances.ContainsKey(t))
                return instances[t];
            return null;
        }
    }

    #endregion

    protected bool SingletonFailure()
    {
		Type t = typeof(T);
		// A subclass that declares the wrong T fails here. For example, class A : Singleton<B>
		// reports failure and is never registered.
		if(t !=  GetType())
		{
			PrintDebug("Singleton type (" + t + ") is wrong... try extending Singlton<" + GetType() + "> instead");
			return true;
		}
		
        PrintDebug("setting instances[" + GetType() + "] to" + name +">");
        if (instances.ContainsKey(GetType()))
        {
			if(this == instances[GetType()])
				return false;
			
            Destroy(gameObject);
            return true;
        }


        DontDestroyOnLoad(gameObject);
        instances.Add(GetType(), GetComponent<T>());
		
        return false;
    }
}
