#!/bin/bash
# Links the stand-ins for the macOS tools to the paths where a Mac has them. Run it as root; it can
# be run again. blueutil is not linked here: `brew install blueutil` does that, as on a Mac.
set -e
stubs="$(cd "$(dirname "$0")" && pwd)"
for link in /usr/sbin/system_profiler:system_profiler /usr/sbin/nvram:nvram \
            /usr/local/bin/brew:brew /opt/homebrew/bin/brew:brew; do
    mkdir -p "$(dirname "${link%%:*}")"
    ln -sfn "$stubs/${link#*:}" "${link%%:*}"
done
