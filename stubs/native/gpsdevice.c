/* Stand-in for the GPS modules' connection-management libraries (drivers of a device that isn't
 * here). It keeps the module's tracking state for the process; the build compiles it once under
 * each library name that a wrapper in calviVik.Support imports, so each module has its own state. */

static unsigned int connections = 0;
static unsigned int pdsState = 0;
static unsigned int automaticTracking = 0;

#define ERROR_NOT_CONNECTED 1

unsigned int QCWWANConnect(void)
{
    connections++;
    return 0;
}

unsigned int QCWWANDisconnect(void)
{
    if (connections == 0)
        return ERROR_NOT_CONNECTED;
    connections--;
    return 0;
}

unsigned int SetPDSState(unsigned int enable)
{
    if (connections == 0)
        return ERROR_NOT_CONNECTED;
    pdsState = enable;
    return 0;
}

unsigned int GetPortAutomaticTracking(unsigned int *pbAuto)
{
    if (connections == 0)
        return ERROR_NOT_CONNECTED;
    *pbAuto = automaticTracking;
    return 0;
}

unsigned int SetPortAutomaticTracking(unsigned int bAuto)
{
    if (connections == 0)
        return ERROR_NOT_CONNECTED;
    automaticTracking = bAuto;
    return 0;
}
