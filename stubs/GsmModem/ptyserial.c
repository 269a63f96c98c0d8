/* Part of the stand-in GSM modem: lets a program open the modem's pseudo-terminal as a serial port.
 *
 * A pseudo-terminal has no modem control lines, so the ioctls that read and set them (TIOCMGET,
 * TIOCMSET, TIOCMBIS, TIOCMBIC) fail there with ENOTTY, and Mono's SerialPort.Open fails with them
 * ("Inappropriate ioctl for device"). Loaded with LD_PRELOAD into the program that opens the port,
 * this answers those ioctls for a pseudo-terminal as a serial port with DSR, CTS and CD up would,
 * keeping the DTR and RTS the program sets; every other call goes to the C library unchanged.
 *
 *   gcc -shared -fPIC -o ptyserial.so ptyserial.c -ldl
 *   LD_PRELOAD=$PWD/ptyserial.so mono-service ... Pelvotra.M1.Gateway.Service.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) && arg != NULL && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        int *bits = (int *)arg;
        switch (request) {
        case TIOCMGET: *bits = lines | TIOCM_DSR | TIOCM_CTS | TIOCM_CD; break;
        case TIOCMSET: lines = *bits & (TIOCM_DTR | TIOCM_RTS); break;
        case TIOCMBIS: lines |= *bits & (TIOCM_DTR | TIOCM_RTS); break;
        case TIOCMBIC: lines &= ~*bits; break;
        }
        errno = 0;
        return 0;
    }
    return rc;
}
