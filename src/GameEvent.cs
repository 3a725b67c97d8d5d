/*
 * Empty base class that AddListener and RemoveListener require of every event type.
 */
using UnityEngine;

public class GameEvent
{
}
