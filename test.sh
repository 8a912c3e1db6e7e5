#!/usr/bin/env bash
# Builds every part, the stand-ins and the example, then runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet test GartaTia.slnx
