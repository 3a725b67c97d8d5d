// Stand-in for Edy's Vehicle Physics' EVP.VehicleViewConfig: the vehicle's camera anchors.
using UnityEngine;

namespace EVP
{
    public class VehicleViewConfig : MonoBehaviour
    {
        public Transform driverView;
    }
}
