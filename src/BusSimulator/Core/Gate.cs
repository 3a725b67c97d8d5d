/*
 * Holds a road gate's settings and switches its portal collider between blocking and pass-through.
 */
using UnityEngine;

namespace BusSimulator.Core
{
    [System.Serializable]
    public class Gate
    {
        public string id;
        public float roadWidth;
        public float deadZone;
        [HideInInspector] public Vector3 position;
        [HideInInspector] public Vector3 eulerAngles;

        public GameObject portal;
        public bool isEntry;
        public string isEntryDestScene;
        public string departureMapID;

        [HideInInspector] public Vector3 activeEulerAngles;

        public Gate()
        {
            id = string.Empty;
            roadWidth = 0;
            deadZone = 0;
            position = Vector3.zero;
            eulerAngles = Vector3.zero;
            activeEulerAngles = Vector3.zero;
        }
       /// <summary>
       /// Making the portal's BoxCollider a non-trigger lets it physically block vehicles. The
       /// portal must carry a BoxCollider, since the GetComponent result is used without a check.
       /// </summary>
       public void Close()
        {
            if (portal != null)
            {
                BoxCollider boxCollider = portal.GetComponent<BoxCollider>();
                boxCollider.isTrigger = false;
            }
        }
        /// <summary>
        /// As a trigger, the collider stops blocking and instead reports objects that enter it.
        /// </summary>
        public void Open()
        {
            if (portal != null)
            {
                BoxCollider boxCollider = portal.GetComponent<BoxCollider>();
                boxCollider.isTrigger = true;
            }
        }
    }

}
