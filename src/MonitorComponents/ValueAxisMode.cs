/*
 * Three axis scaling modes, with Fixed as the zero default.
 */
namespace MonitorComponents
{
    public enum ValueAxisMode
    {
        Fixed,
        Expansive,
        Adaptive
    }
}
