/* Stand-in for the device's coredll.dll: the phone's power call can't be had here.
   It reports each call (to the file named by COREDLL_LOG, else to stderr) and returns success. */
#include <stdio.h>
#include <stdlib.h>

int SetSystemPowerState(const char *psState, int StateFlags, int Options)
{
    const char *log = getenv("COREDLL_LOG");
    FILE *out = log ? fopen(log, "a") : stderr;
    if (out == NULL)
        return 0;
    fprintf(out, "SetSystemPowerState(%s, 0x%x, %d)\n", psState ? psState : "null", StateFlags, Options);
    if (out == stderr)
        fflush(out);
    else
        fclose(out);
    return 0;
}
