#!/bin/sh
# Stand-in for the phone's web browser, which can't be had here: it records each URL it is asked
# to open, one line each, in the file named by BROWSER_LOG (else on standard output).
echo "open $*" >> "${BROWSER_LOG:-/dev/stdout}"
