#!/usr/bin/env python3
"""Stand-in for the densitometer: a plain stand-in for the device on a serial line.

It opens a pseudo-terminal pair, prints the port name that DensInput should open, then sends each
line it reads on standard input to that port, as a densitometer sends a reading (formats of
DensInput's Test* methods: paper "C1.69 M1.65 Y1.63", film "c0.11", reversal "R111 G222 B333").
With --pieces N each line goes out in N pieces, --pause seconds apart, as a serial read can split it.

    python3 stubs/densitometer/densitometer.py --pieces 3 --pause 0.2
"""
import argparse
import os
import sys
import termios
import time
import tty

parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
parser.add_argument("--pieces", type=int, default=1)
parser.add_argument("--pause", type=float, default=0.1)
args = parser.parse_args()

master, slave = os.openpty()
tty.setraw(slave, termios.TCSANOW)
print(os.ttyname(slave), flush=True)

for line in sys.stdin:
    data = (line.rstrip("\r\n") + "\r\n").encode()
    size = -(-len(data) // args.pieces)
    for start in range(0, len(data), size):
        os.write(master, data[start:start + size])
        time.sleep(args.pause)
    print("sent", flush=True)
