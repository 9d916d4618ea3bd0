#!/usr/bin/env bash
# Builds the library, the stand-ins and the tests, and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet test tests/CalsaFen.Tests.csproj
