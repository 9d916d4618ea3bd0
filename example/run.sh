#!/usr/bin/env bash
# Runs the library's example against the two stand-ins on this machine: starts the SMTP stand-in
# (stubs/SmtpStandIn) and the mail-service stand-in (stubs/MailServiceStandIn), runs
# example/Program.cs, prints what each stand-in received, and stops them.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${SMTP_STANDIN_PORT:-2525}
instance=example
work=$(mktemp -d)

for p in example/Example.csproj stubs/SmtpStandIn/SmtpStandIn.csproj stubs/MailServiceStandIn/MailServiceStandIn.csproj; do
    dotnet build "$p" -nologo -v q >/dev/null
done

# The SMTP stand-in runs until its input ends; a sleep holds that input open through a FIFO.
mkfifo "$work/input"
sleep infinity > "$work/input" &
sleeper=$!
dotnet stubs/SmtpStandIn/bin/Debug/net10.0/SmtpStandIn.dll --port "$port" --folder "$work/smtp" < "$work/input" > "$work/smtp.log" &
smtp=$!
dotnet stubs/MailServiceStandIn/bin/Debug/net10.0/MailServiceStandIn.dll "$work/service" "$instance" > "$work/service.log" &
service=$!
trap 'kill $service $smtp $sleeper 2>/dev/null; rm -rf "$work"' EXIT
for i in $(seq 50); do
    grep -q listening "$work/smtp.log" && grep -q listening "$work/service.log" && break
    sleep 0.2
done

dotnet example/bin/Debug/net10.0/Example.dll localhost "$port" "$instance"

echo "== delivered to the SMTP stand-in"
cat "$work"/smtp/*
echo
echo "== delivered to the mail-service stand-in"
cat "$work"/service/*
