#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under Mono; last line: "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build BelvaTro.sln -nologo -v q -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
# No app domain: Mono may hang unloading it when it aborts its timer thread mid-sort (mono/mono#15418).
mono "$runner" tests/BelvaTro.Tests/bin/Debug/BelvaTro.Tests.dll -noshadow -noappdomain -xml /tmp/belvatro-tests.xml "$@"
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('/tmp/belvatro-tests.xml').getroot().find('assembly')
total, failed, skipped = int(a.get('total')), int(a.get('failed')) + int(a.get('errors', 0)), int(a.get('skipped'))
print(f"{total - failed - skipped} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
PY
exit $rc
