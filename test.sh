#!/bin/sh
# Builds the stand-ins, both programs and their tests, and runs all tests on the stand-ins under
# an X display of its own. -noreset keeps the display up while no program is connected to it:
# a server that resets drops the connections that come in meanwhile.
set -e
cd "$(dirname "$0")"
make -s -C stubs
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" stubs/run dotnet test WinBio.slnx "$@"
