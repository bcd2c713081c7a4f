#!/usr/bin/env bash
# Installs, as root on Debian 12 (arm64 or x86-64), what the build, the tests and the game need:
# the native libraries MonoGame and its content tool load, a font, ffmpeg for the audio content,
# Xvfb for running without a display, and the local content tool.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y libsdl2-2.0-0 libopenal-dev libfreeimage-dev libfreetype-dev \
    libgl1 libgl1-mesa-dri fontconfig fonts-dejavu-core ffmpeg xvfb xauth
# mgcb converts audio through these two names, looked up on PATH.
ln -sf /usr/bin/ffprobe /usr/local/bin/mgcb-ffprobe
ln -sf /usr/bin/ffmpeg /usr/local/bin/mgcb-ffmpeg
cd "$(dirname "$0")"
dotnet tool restore
