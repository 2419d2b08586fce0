/* Stand-in for a serial port's modem lines on a pty (preloaded into the test host, see Tests.csproj):
   Mono's SerialPort sets DTR/RTS with TIOCM* ioctls, which a pty refuses; here they succeed and do nothing.
   Mono's SerialPort closes its descriptor while its reader thread still polls that number; a closed tty's
   number is kept on /dev/null, so that thread reads nothing rather than the first bytes of a file opened since. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int close(int fd)
{
    static int (*real)(int);
    if (!real)
        real = (int (*)(int))dlsym(RTLD_NEXT, "close");
    int saved = errno;
    if (isatty(fd))
    {
        int null = open("/dev/null", O_RDWR);
        if (null >= 0 && dup2(null, fd) == fd)
        {
            real(null);
            errno = saved;
            return 0;
        }
        if (null >= 0)
            real(null);
    }
    errno = saved;
    return real(fd);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
