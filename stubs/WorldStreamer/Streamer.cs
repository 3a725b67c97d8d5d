// Stand-in for World Streamer's Streamer: a scene-streaming component the game only holds references to; streams nothing.
using UnityEngine;

public class Streamer : MonoBehaviour
{
}
