/* Stand-in for a serial GPS receiver's modem-control lines, loaded with LD_PRELOAD. A pty (the
 * stand-in for the receiver's port) refuses the modem-control ioctls that SerialPort issues for
 * DtrEnable and RtsEnable; on a pty this library answers them from a per-process copy of the modem
 * bits, and hands every other ioctl on to the C library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Linux numbers the pty slaves (/dev/pts/N) from major 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

static int modem_bits = 0;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd))
    {
        int *bits = (int *)arg;
        if (request == TIOCMGET)
            *bits = modem_bits;
        else if (request == TIOCMSET)
            modem_bits = *bits;
        else if (request == TIOCMBIS)
            modem_bits |= *bits;
        else
            modem_bits &= ~*bits;
        return 0;
    }

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
