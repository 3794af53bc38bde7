/*
 * STAND-IN for the pager transmitter's serial line. Runs and tests use a pseudo-terminal pair
 * (socat) as the device; a pseudo-terminal has no modem-control lines, and Mono's SerialPort sets
 * DTR and RTS when it opens a port, which a pseudo-terminal refuses. Loaded with LD_PRELOAD, this
 * answers the modem-line ioctls for a terminal that refuses them, keeping the lines' state itself,
 * and hands every other call to the C library.
 * Build: gcc -shared -fPIC -o stubs/pager/ptyserial.so stubs/pager/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int modem_lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd)) {
        switch (request) {
        case TIOCMGET: *(int *)arg = modem_lines; return 0;
        case TIOCMSET: modem_lines = *(int *)arg; return 0;
        case TIOCMBIS: modem_lines |= *(int *)arg; return 0;
        case TIOCMBIC: modem_lines &= ~*(int *)arg; return 0;
        }
    }
    return result;
}
