using System;

namespace BusSimulator.Core
{
    /// <summary>
    /// One steering option of the settings: its id (also the control switch name) and its mode. A
    /// struct, so Database.GetSteer can give a usable default for an unknown id.
    /// </summary>
    [Serializable]
    public struct Steer
    {
        public string id;
        public SteerMode mode;
    }
}
