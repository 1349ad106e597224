/* Stand-in for a serial port's modem lines, preloaded (LD_PRELOAD) into mono so that
   SerialPort can open the pseudo-terminal of stubs/spirometer.c. A pty refuses the
   modem-line requests with ENOTTY; on a terminal that does, they are answered here from a
   kept copy of the line bits. Every other ioctl goes to the real one. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	va_start(ap, request);
	int *arg = va_arg(ap, int *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int r = real(fd, request, arg);
	if (r == -1 && errno == ENOTTY && fd >= 0 && fd < 1024 && isatty(fd))
	{
		switch (request)
		{
		case TIOCMGET: *arg = lines[fd]; return 0;
		case TIOCMSET: lines[fd] = *arg; return 0;
		case TIOCMBIS: lines[fd] |= *arg; return 0;
		case TIOCMBIC: lines[fd] &= ~*arg; return 0;
		}
		errno = ENOTTY;
	}
	return r;
}
