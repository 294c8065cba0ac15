/*
 * Lets scripts reach scene objects they hold no reference to: an ObjectFinder on an object
 * registers it under its objectName on Awake (before the Start of those that look it up) and
 * leaves the mapping when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectFinder : MonoBehaviour
{
	public enum ObjectName { RingDestination, HouseAnimation, WindowNotSmash }

	public static Dictionary<ObjectName, GameObject> mapping = new Dictionary<ObjectName, GameObject>();

	public ObjectName objectName;

	void Awake()
	{
		mapping[objectName] = gameObject;
	}

	void OnDestroy()
	{
		GameObject registered;
		if (mapping.TryGetValue(objectName, out registered) && ReferenceEquals(registered, gameObject))
		{
			mapping.Remove(objectName);
		}
	}
}
