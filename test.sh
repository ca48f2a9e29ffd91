#!/usr/bin/env bash
# Builds and runs every test: the net10 tests, then the designer-side (net48) tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet test Security.sln
if [ -f tests/Design.Tests/Design.Tests.csproj ]; then
  dotnet build tests/Design.Tests/Design.Tests.csproj -nologo -v:q
  export MONO_IOMAP=all
  mono "$(find ~/.nuget/packages/xunit.runner.console -name xunit.console.exe -path '*net48*' | head -1)" tests/Design.Tests/bin/Debug/net48/Design.Tests.dll
fi
