namespace calviVik.Support
{
    /// <summary>
    /// GPS streaming states as the vendor APIs report them (tracking off is 0, on is 1), and the
    /// results of a state change, where success is 0.
    /// </summary>
    public enum gpsStreamingStatus
    {
        unknown = 2,
        disable = 0,
        enable = 1,
        success = 0,
        failure = 1
    };
}
