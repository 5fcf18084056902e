#!/usr/bin/env bash
# Check4Trick: ./run.sh test builds everything and runs the tests; ./run.sh build only builds;
# ./run.sh start brings up the back end, keeping its database, and starts the program.
set -euo pipefail
cd "$(dirname "$0")"
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')

build() {
    make -s -C native
    dotnet build Check4Trick.sln -nologo -v q
}

case "${1:-test}" in
    build) build ;;
    test)
        build
        stubs/backend.sh reset
        # the Windows Forms tests need a display: without one they run under Xvfb; the program's
        # paths are built with backslashes, as under its start command
        display=(); [ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
        MONO_IOMAP=all "${display[@]}" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Check4Trick.Tests.dll
        ;;
    start)
        [ -f bin/Check4TrickClient.exe ] || build
        stubs/backend.sh
        cd bin && MONO_IOMAP=all exec mono Check4TrickClient.exe
        ;;
    *) echo "usage: ./run.sh [build|test|start]" >&2; exit 2 ;;
esac
