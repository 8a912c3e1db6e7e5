#!/usr/bin/env bash
# Builds every part, the stand-ins and the example, then runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
# RabbitMQ stands in for MSMQ: Mono's System.Messaging sends through its default provider to a RabbitMQ server on
# localhost:5672 (guest account, nothing to configure). Start it when it is not running and wait until it answers.
if ! (exec 3<>/dev/tcp/127.0.0.1/5672) 2>/dev/null; then
    sudo=""
    [ "$(id -u)" = 0 ] || sudo=sudo
    # The node is named after localhost, so the machine's own host name need not resolve.
    $sudo env RABBITMQ_NODENAME=rabbit@localhost rabbitmq-server -detached
    timeout 120 bash -c 'until (exec 3<>/dev/tcp/127.0.0.1/5672) 2>/dev/null; do sleep 1; done'
fi
# stubs/win32 stands in for kernel32/advapi32/user32 (ShutDownWindows): Mono finds it as libuser32.so and
# libadvapi32.so on LD_LIBRARY_PATH, and kernel32's GetCurrentProcess and CloseHandle through LD_PRELOAD.
win32="$PWD/stubs/win32/bin"
mkdir -p "$win32"
gcc -shared -fPIC -o "$win32/libuser32.so" stubs/win32/win32.c
cp "$win32/libuser32.so" "$win32/libadvapi32.so"
export LD_LIBRARY_PATH="$win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export LD_PRELOAD="$win32/libuser32.so"
# Application.DoEvents (the scene runner) needs a display: xvfb-run gives one.
xvfb-run -a dotnet test GartaTia.slnx
