/*
 * Stand-in helper for the bench tool, not part of any real device: an LD_PRELOAD shim that
 * lets Mono 6.8's System.IO.Ports.SerialPort open a pseudo-terminal.
 *
 * SerialPort.Open() reads and sets the modem-control lines with ioctl(TIOCMGET/TIOCMSET/
 * TIOCMBIS/TIOCMBIC). A pty has no modem lines, so the kernel answers ENOTTY (or EINVAL) and
 * Mono throws "Inappropriate ioctl for device". This shim wraps ioctl: for those four requests
 * only, when the real call fails with ENOTTY or EINVAL, it reports success instead. TIOCMGET
 * then returns DSR, CTS and CD set. Every other request, and every other outcome, is passed
 * through unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o libptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/libptyshim.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

static ioctl_fn real_ioctl_fn(void)
{
    static ioctl_fn real = 0;
    if (!real)
        real = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    return real;
}

static int is_modem_request(unsigned long request)
{
    return request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
}

/* glibc declares ioctl(int, unsigned long, ...); the third argument is always one pointer or
 * integer wide, so it is forwarded as a pointer-sized value. */
int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    ioctl_fn real = real_ioctl_fn();
    if (!real) {
        errno = ENOSYS;
        return -1;
    }

    int saved_errno = errno;
    int rc = real(fd, request, arg);
    if (rc == -1 && is_modem_request(request) && (errno == ENOTTY || errno == EINVAL)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        errno = saved_errno;
        return 0;
    }
    return rc;
}
