/*
 * Defines four named choices for how a singleton request is handled.
 */
namespace MEC
{
    public enum SingletonBehavior
    {
        Abort,
        Overwrite,
        Wait,
        AbortAndUnpause,
    }
}
