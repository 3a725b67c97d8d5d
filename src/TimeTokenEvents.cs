/*
 * Defines an event that carries parameterless completion and error callbacks for a time-token info
 * request.
 */
using System;
using UnityEngine;

public class TimeTokenEvents
{
	public class GetTimeTokenInfo : GameEvent
	{
		public Action OnComplete;
		public Action OnError;

		public GetTimeTokenInfo(Action onComplete, Action onError)
		{
			OnComplete = onComplete;
			OnError = onError;
		}
	}
}
