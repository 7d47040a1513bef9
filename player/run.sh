#!/usr/bin/env bash
# Starts the catalogue stand-in on stubs/wallpapers and the player against it; the server stops when
# the player ends. Commands come from standard input. PORT chooses the loopback port (8765).
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PORT:-8765}
dotnet build -v q -nologo stubs/WallpaperServer >&2
dotnet build -v q -nologo player >&2
dotnet stubs/WallpaperServer/bin/Debug/net10.0/WallpaperServer.dll stubs/wallpapers "$port" >&2 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
dotnet player/bin/Debug/net10.0/Player.dll "http://127.0.0.1:$port/wallpaper3D/getCategoryImage.do"
