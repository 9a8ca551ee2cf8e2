#!/bin/sh
# Builds the stand-ins, both programs and their tests, and runs all tests on the stand-ins under
# an X display of its own.
set -e
cd "$(dirname "$0")"
make -s -C stubs
xvfb-run -a stubs/run dotnet test WinBio.slnx "$@"
