#!/usr/bin/env bash
# Stand-in for the controller, a device: its FTP server, played by Debian's python3-pyftpdlib.
# Serves stubs/controller/ on 127.0.0.1, port 21 (the window's URL names no port), to the user
# name and password of Constants, as they stand. Enter 127.0.0.1 in the window's Host box.
cd "$(dirname "$0")" || exit 1
exec /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -d controller -u '<FTP_USER>' -P '<FTP_PASSWORD>' "$@"
