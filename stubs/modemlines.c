/*
 * Stand-in for a serial port's modem lines, loaded with LD_PRELOAD.
 * A pseudo-terminal has no modem lines, and Mono's SerialPort.Open reads and sets
 * RTS and DTR (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC), which the pseudo-terminal
 * refuses. Where the real call fails, these ioctls are answered from a kept state,
 * as a real port would answer; every other call goes to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int *bits;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc != -1 || !isatty(fd))
        return rc;
    bits = (int *)arg;
    switch (request) {
    case TIOCMGET: *bits = modem_lines; return 0;
    case TIOCMSET: modem_lines = *bits; return 0;
    case TIOCMBIS: modem_lines |= *bits; return 0;
    case TIOCMBIC: modem_lines &= ~*bits; return 0;
    }
    return rc;
}
