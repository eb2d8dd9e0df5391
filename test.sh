#!/usr/bin/env bash
# Sets up the stand-in server (as root), builds the solution and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/setup.sh
dotnet build MsgToO365Suite.sln -nologo -v q
export MONO_IOMAP=all
runner=$(find "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)
mono "$runner" tests/SuiteTests/bin/Debug/net48/SuiteTests.dll -noshadow "$@"
