/*
 * A static, type-keyed event bus. Handlers for each GameEvent subclass are combined into one
 * multicast delegate per type. TriggerEvent calls the delegate stored under its exact type
 * argument.
 */
using System;
using System.Collections.Generic;

public class EventManager
{
	
	public delegate void DelegateEvent<T> (T evt);

	private static Dictionary<Type, Delegate> delegates = new Dictionary<Type, Delegate> ();

	public static void AddListener<T> (DelegateEvent<T> del) where T : GameEvent
	{
		Delegate d;
		if (delegates.TryGetValue (typeof(T), out d)) {
			var converted = d as DelegateEvent<T>;
			// Delegate.Combine appends, so registering the same handler twice makes it run twice
			// per trigger.
			delegates [typeof(T)] = converted = (DelegateEvent<T>)Delegate.Combine (converted, del);
		} else
			delegates [typeof(T)] = del;
	}


	public static void TriggerEvent<T> (T evt)
    {
		Delegate d;
		if (delegates.TryGetValue (typeof(T), out d)) {
			var converted = d as DelegateEvent<T>;
			converted (evt);
		}
	}

    public static void RemoveListener<T>(DelegateEvent<T> del) where T : GameEvent
    {
		Delegate d;
		if (delegates.TryGetValue (typeof(T), out d)) {
			var converted = d as DelegateEvent<T>;
			converted -= del;
			// A null result means the last handler was removed, so the type's entry is deleted
			// instead of being kept as null.
			if (converted != null)
				delegates [typeof(T)] = converted;
			else
				delegates.Remove (typeof(T));
		}
	}

	public static void RemoveAllListeners ()
	{
		delegates.Clear (); 
	}

}
