namespace EVDEVAN.Core
{
    /// <summary>
    /// A setting that is on, off, or not set at all (a bool? in enum form).
    /// </summary>
    public enum TriStateEnum
    {
        NotSet,
        On,
        Off
    }
}
