// Stand-in for the PUN tutorial's Com.MyCompany.MyGame.PlayerUI: the name tag that follows a player; it holds its target.
using UnityEngine;

namespace Com.MyCompany.MyGame
{
    public class PlayerUI : MonoBehaviour
    {
        public Transform target;

        public void SetTarget(Transform target)
        {
            this.target = target;
        }
    }
}
