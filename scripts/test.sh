#!/bin/bash
# Builds the whole solution and runs every test project (xunit, net48 under Mono) against the local MariaDB.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
bash scripts/db-up.sh
dotnet build AS3.sln
# one test project at a time: the app tests start servers on fixed stand-in ports and share the portal folder;
# and one test class at a time within a project: Mono 6.8's test host now and then crashes when xunit starts
# test methods on several threads at once (about 1 run in 4 of SelvaLix.Tests, none in 24 serial runs)
dotnet test AS3.sln --no-build -m:1 -- xUnit.ParallelizeTestCollections=false
