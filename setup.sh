#!/usr/bin/env bash
# Installs what a new machine lacks to build and run the toolkit under Mono; does nothing where it is present.
set -e
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi
