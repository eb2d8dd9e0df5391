#!/usr/bin/env bash
# Sets up the stand-in server (as root), builds the solution and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/setup.sh
dotnet build MsgToO365Suite.sln -nologo -v q
export MONO_IOMAP=all
runner=$(find "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)
set +e
mono "$runner" tests/SuiteTests/bin/Debug/net48/SuiteTests.dll -noshadow "$@" | tee /tmp/suitetests.out
rc=${PIPESTATUS[0]}
# The runner's summary as the plain closing line.
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/suitetests.out | tail -1 |
    awk -F'[:,] *' '{ printf "%d passed, %d failed, %d skipped\n", $2 - $4 - $6 - $8, $4 + $6, $8 }'
exit $rc
