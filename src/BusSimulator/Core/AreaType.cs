namespace BusSimulator.Core
{
    /// <summary>
    /// Kind of area a city or track lies in. TOLL and PORT decide how TollGate charges, and
    /// INBETWEEN, the first and default value, is any other stretch.
    /// </summary>
    public enum AreaType
    {
        INBETWEEN,
        TOLL,
        PORT,
    }
}
