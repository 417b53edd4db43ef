#!/usr/bin/env bash
# Builds Program.sln and runs the tests under Mono; exits non-zero on a build error or a failed test.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Program.sln -c Debug -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none
