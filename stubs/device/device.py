#!/usr/bin/env python3
# Stand-in for the pneumatonometer (the device is not rebuilt here): a pseudo-terminal that the
# program opens as its serial port.
#
#   python3 stubs/device/device.py LINK [--version V]
#
# LINK becomes a symbolic link to the serial end. Each "getswver" line received is answered with V
# (default 1.6) and CR. Each line read on standard input is written to the line, ended with CR. Each
# line received (ended by CR or LF) is printed on standard output, escaped, with its ending, e.g.
# getswver\r. At the end of standard input the line is closed and the stand-in exits.
import argparse
import os
import re
import sys
import threading
import tty


def answer(master, version):
    pending = b""
    while True:
        try:
            data = os.read(master, 4096)
        except OSError:
            return
        if not data:
            return
        pending += data
        for line in re.findall(rb"[^\r\n]*[\r\n]", pending):
            pending = pending[len(line):]
            print(line.decode("latin-1").encode("unicode_escape").decode("ascii"), flush=True)
            if line.rstrip(b"\r\n") == b"getswver":
                os.write(master, version.encode("ascii") + b"\r")


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the pneumatonometer on a pseudo-terminal.")
    parser.add_argument("link", help="symbolic link to make to the serial end")
    parser.add_argument("--version", default="1.6", help="software version to answer getswver with")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    os.symlink(os.ttyname(slave), args.link)
    threading.Thread(target=answer, args=(master, args.version), daemon=True).start()

    for line in sys.stdin:
        os.write(master, line.rstrip("\r\n").encode("latin-1") + b"\r")

    os.unlink(args.link)
    os.close(slave)
    os.close(master)


if __name__ == "__main__":
    main()
