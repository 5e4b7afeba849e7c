/*
 * Lists the GPS hardware kinds a device can be, with Unknown as the zero default.
 */
namespace calviVik.Support
{
    public enum GPSType
    {
        Unknown = 0,
        Gobi2000,
        Gobi3000,
        GobiLTE,
        Ericsson,
        Wranger,
        Pathfinder,
        Tahoe,
        Acadia,
        Amstel,
        Flex
    };
}
