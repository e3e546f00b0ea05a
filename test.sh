#!/usr/bin/env bash
# Build the solution, then run the tests under Mono (in Xvfb, for the WinForms parts).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build EnterpriseApplications.sln -nologo -v q -clp:NoSummary
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
export MONO_IOMAP=all
rc=0
timeout -k 10 1800 xvfb-run -a mono "$runner" out/Tests.dll -noshadow -parallel none -xml out/test-results.xml || rc=$?
python3 - <<'PY'
import re
t = open("out/test-results.xml").read()
a = lambda k: sum(int(x) for x in re.findall(r'<assembly [^>]*\b%s="(\d+)"' % k, t))
print("%d passed, %d failed, %d skipped" % (a("passed"), a("failed"), a("skipped")))
PY
exit $rc
