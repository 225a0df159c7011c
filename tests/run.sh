#!/usr/bin/env bash
# The README's test command: builds the solution, makes sure MariaDB and the SQL Server stand-in run,
# then runs the xunit tests under Mono inside Xvfb. Extra arguments go to xunit.console
# (for example -class Nexo2PSS.Tests.ProgramTests).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Nexo2PSS.slnx -nologo -v q
bash stubs/start.sh
export LANG=pl_PL.UTF-8 MONO_IOMAP=all
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
timeout 1500 xvfb-run -a mono "$runner" tests/Nexo2PSS.Tests/bin/Debug/net48/Nexo2PSS.Tests.dll -noshadow "$@"
