#!/usr/bin/env python3
"""Stand-in for a device on a serial line, for trying FirmwareApp where no device is attached.

It makes a pseudo-terminal and links its slave side at --link (default /dev/ttyUSB0, which
Mono lists as a port). In normal mode it answers the switch command {0x07, address} for its
own address with 0x0d and enters bootloader mode; there it answers the commands of the chosen
protocol as bootloader/ frames them, checks each page's sum and the final checksum, and writes
the image to --out when the final checksum matches. Each command it handles is printed.
--refuse-type refuses the type query; --hang-up-after COMMAND leaves the line after answering
that command, as a pulled-out adapter does.
"""
import argparse
import atexit
import fcntl
import os
import signal
import struct
import sys
import termios
import time
import tty

OK = 0x0D
REFUSE = 0x00


def check_byte(frame):
    """The check byte both framed protocols end with: the XOR of the frame's bytes, XOR 0x01."""
    check = 0x01
    for byte in frame:
        check ^= byte
    return check


class Device:
    def __init__(self, args, fd, slave):
        self.args = args
        self.fd = fd
        self.slave = slave
        self.last = None
        self.page_size = 16 << (args.size_code - 4)
        self.pages = {}
        self.page = None
        self.block = []
        self.bootloader = False

    def read(self, count=1):
        data = b""
        while len(data) < count:
            data += os.read(self.fd, count - len(data))
        return data

    def write(self, data):
        os.write(self.fd, bytes(data))

    def log(self, text):
        print(("bootloader " if self.bootloader else "normal ") + text, flush=True)

    def run(self):
        while self.last is None or self.last != self.args.hang_up_after:
            if not self.bootloader:
                self.normal()
            elif self.args.protocol == "raw":
                self.raw()
            elif self.args.protocol == "172":
                self.frame172()
            else:
                self.scales()
        # Once the last reply has reached the line and the program has read it, the line goes
        # away under it.
        time.sleep(0.005)
        while struct.unpack("i", fcntl.ioctl(self.slave, termios.FIONREAD, b"\0" * 4))[0]:
            time.sleep(0.001)
        os.close(self.fd)
        self.log("hang up")
        signal.pause()

    def normal(self):
        if self.read()[0] != 0x07:
            return
        address = self.read()[0]
        self.log("switch 0x%02X" % address)
        if address == self.args.address:
            self.write([OK])
            self.bootloader = True
            self.pages = {}

    def handle(self, command, payload):
        """Answers one bootloader command; returns (accepted, value)."""
        self.last = command
        if command in ("ping", "type", "size"):
            self.log(command)
        if command == "ping":
            return True, 0
        if command == "type":
            return not self.args.refuse_type, self.args.type
        if command == "size":
            return True, self.args.size_code
        if command == "address":
            self.log("address 0x%02X" % payload[0] if payload else "address")
            return True, 0
        if command == "page":
            self.page = payload[0] | payload[1] << 8
            self.block = []
            self.log("page %d" % self.page)
            return True, 0
        if command == "data":
            data, page_sum = payload[:-2], payload[-2] | payload[-1] << 8
            if self.page == self.args.refuse_page:
                self.log("data refused for page %d" % self.page)
                return False, 0
            self.block += data
            if len(self.block) < self.page_size:
                return True, 0
            accepted = len(self.block) == self.page_size and sum(self.block) & 0xFFFF == page_sum
            self.log("data page %d %s" % (self.page, "ok" if accepted else "bad sum"))
            if accepted:
                self.pages[self.page] = bytes(self.block)
            return accepted, 0
        if command == "crc":
            crc = payload[0] | payload[1] << 8 | payload[2] << 16 | payload[3] << 24
            image = b"".join(self.pages[i] for i in sorted(self.pages))
            accepted = sum(image) & 0xFFFFFFFF == crc
            self.log("crc 0x%08X %s" % (crc, "ok" if accepted else "bad"))
            if accepted:
                with open(self.args.out, "wb") as out:
                    out.write(image)
                self.bootloader = False
            return accepted, 0
        return False, 0

    def raw(self):
        command = self.read()[0]
        names = {0x55: ("ping", 0), 0x06: ("type", 0), 0x04: ("size", 0), 0x05: ("address", 1),
                 0x01: ("page", 2), 0x02: ("data", self.page_size + 2), 0x03: ("crc", 4)}
        if command not in names:
            return
        name, length = names[command]
        accepted, value = self.handle(name, list(self.read(length)))
        self.write([OK, value] if accepted and name in ("type", "size") else [OK if accepted else REFUSE])

    def frame172(self):
        frame = self.read(23)
        if frame[0] != 0x01 or frame[4] != 0x02 or frame[21] != 0x03 or frame[22] != check_byte(frame[:22]):
            self.log("bad frame")
            return
        price, volume, error = frame[5:11], frame[11:17], frame[17:19]
        command = price[0]
        if command == 0x55:
            accepted, value = self.handle("ping", [])
        elif command == 0x06:
            accepted, value = self.handle("type", [])
        elif command == 0x04:
            accepted, value = self.handle("size", [])
        elif command == 0x05:
            accepted, value = self.handle("address", [price[1]])
        elif command == 0x01:
            accepted, value = self.handle("page", list(price[2:4]))
        elif command == 0x02:
            accepted, value = self.handle("data", list(price[4:6] + volume + error))
        elif command == 0x03:
            accepted, value = self.handle("crc", list(price[2:6]))
        else:
            return
        reply = [0x01, 0x30, 0x30, 0x34, 0x02, OK if accepted else REFUSE, value] + [0x30] * 14 + [0x03]
        self.write(reply + [check_byte(reply)])

    def scales(self):
        if self.read()[0] != 0x01:
            return
        frame = [0x01]
        while frame[-1] != 0x03:
            frame.append(self.read()[0])
        if self.read()[0] != check_byte(frame) or len(frame) % 2 == 0:
            self.log("bad frame")
            return
        command = frame[1]
        nibbles = frame[2:-1]
        payload = [(nibbles[i] - 0x30) << 4 | (nibbles[i + 1] - 0x30) for i in range(0, len(nibbles), 2)]
        names = {0xAA: "ping", 0x56: "type", 0x54: "size", 0x55: "address", 0x51: "page", 0x52: "data", 0x53: "crc"}
        if command not in names:
            return
        accepted, value = self.handle(names[command], payload)
        reply = [0x01, OK if accepted else REFUSE, value, 0x03]
        self.write(reply + [check_byte(reply)])


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--link", default="/dev/ttyUSB0")
    parser.add_argument("--type", type=lambda v: int(v, 0), default=0x11, help="DeviceEnum code")
    parser.add_argument("--address", type=lambda v: int(v, 0), default=0)
    parser.add_argument("--size-code", type=int, choices=range(4, 9), default=7)
    parser.add_argument("--protocol", choices=("raw", "172", "scales"), default="raw")
    parser.add_argument("--out", default="device.bin")
    parser.add_argument("--refuse-page", type=int, default=-1)
    parser.add_argument("--refuse-type", action="store_true")
    parser.add_argument("--hang-up-after", choices=("ping", "type", "size", "address", "page", "data", "crc"))
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.islink(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    atexit.register(lambda: os.path.islink(args.link) and os.remove(args.link))
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("device on %s (%s)" % (args.link, os.ttyname(slave)), flush=True)
    Device(args, master, slave).run()


if __name__ == "__main__":
    main()
