// Stand-in for iTS traffic's TSTrafficAI: marks a traffic car; it drives nowhere.
using UnityEngine;

public class TSTrafficAI : MonoBehaviour
{
}
