#!/usr/bin/env bash
# Prepares this machine for the game on MonoGame's desktop framework (Debian packages, the
# content builder's ffmpeg, the dotnet tool, an 800x480 Xvfb screen with a multisample visual,
# OpenAL's null output), then runs the command given to it there, e.g. `bash desktop.sh dotnet test`.
set -eu
cd "$(dirname "$0")"

packages="xvfb xauth mesa-utils libgl1-mesa-dri libsdl2-2.0-0 libopenal-dev ffmpeg libfreeimage-dev fonts-dejavu-core xdotool imagemagick"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

mkdir -p .tools
ln -sf /usr/bin/ffmpeg .tools/mgcb-ffmpeg
ln -sf /usr/bin/ffprobe .tools/mgcb-ffprobe
export PATH="$PWD/.tools:$PATH"
dotnet tool restore >/dev/null

export DISPLAY="${DISPLAY:-:99}"
if ! glxinfo >/dev/null 2>&1; then
  Xvfb "$DISPLAY" -screen 0 800x480x24 -nolisten tcp >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb' EXIT
  for i in $(seq 50); do glxinfo >/dev/null 2>&1 && break; sleep 0.2; done
fi

export SDL_VIDEO_X11_VISUALID=$(glxinfo | awk '/GLX Visuals/,/GLXFBConfigs/' | awk 'NF>20 && $24=="1" && $8=="y" && $17=="24" {print $1; exit}')
export ALSOFT_DRIVERS=null
"$@"
