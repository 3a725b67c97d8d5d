// Stand-in for Edy's Vehicle Physics' EVP.SurfaceType: the kind of ground a wheel is on.
namespace EVP
{
    public enum SurfaceType
    {
        Default,
    }
}
