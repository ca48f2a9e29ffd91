#!/usr/bin/env bash
# Builds and runs every test: the net10 tests, then the designer-side (net48) tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
# The phone stand-in keeps the app's isolated storage under the user's data folder: a fresh one for each run.
export XDG_DATA_HOME="$(mktemp -d)"
dotnet test Security.sln
if [ -f tests/Design.Tests/Design.Tests.csproj ]; then
  dotnet build tests/Design.Tests/Design.Tests.csproj -nologo -v:q
  # Windows Forms' MessageBox needs an X display under Mono: a virtual one (xvfb) when there is none.
  runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
  if [ -n "${DISPLAY:-}" ]; then
    mono "$runner" tests/Design.Tests/bin/Debug/net48/Design.Tests.dll
  else
    xvfb-run -a mono "$runner" tests/Design.Tests/bin/Debug/net48/Design.Tests.dll
  fi
fi
