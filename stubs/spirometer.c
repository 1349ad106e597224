/* Stand-in for the spirometer, a device that can't be had here: a flow head with two pressure
   sensors on a serial port. It opens a pseudo-terminal, links its slave at PORT, and each time
   the port is opened sends 300 frames a second as SRecordForm.Start_Click reads them: byte 253,
   then four 3-byte groups, each a 12-bit A and a 12-bit B reading. The flow comes from PROFILE,
   lines of "seconds from to" (L/s, linear over that many seconds, negative for breathing out;
   other lines are skipped), then zero flow; an empty profile sends nothing.
   Usage: spirometer PORT PROFILE */
#define _GNU_SOURCE
#include <fcntl.h>
#include <math.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define ZERO 2048
#define UNITS_PER_LITRE (352000.0 / 300)	/* AFlow units per sample for 1 L/s */

static double seconds[1000], from[1000], to[1000];
static int segments;

static double flow(double t)
{
	for (int i = 0; i < segments; t -= seconds[i++])
		if (t < seconds[i])
			return from[i] + (to[i] - from[i]) * t / seconds[i];
	return 0;
}

/* Sum of the four readings' rise over ZERO giving AFlow nearest to want. Start_Click takes
   ct = 4 * rise, halved to 2 * rise while 4 * rise < 1600, and AFlow = ct * 30 / 20. */
static int rise(double want, int *aflow)
{
	int low = lround(want / 3), high = lround(want / 6);
	if (low > 399) low = 399;
	if (high < 400) high = 400;
	if (fabs(want - 3 * low) <= fabs(6 * high - want))
	{
		*aflow = 3 * low;
		return low;
	}
	*aflow = 6 * high;
	return high;
}

static int hungup(int fd)
{
	struct pollfd p = { fd, POLLOUT, 0 };
	poll(&p, 1, 1000);
	return p.revents & POLLHUP;
}

int main(int argc, char **argv)
{
	if (argc != 3)
	{
		fprintf(stderr, "usage: %s PORT PROFILE\n", argv[0]);
		return 2;
	}
	FILE *f = fopen(argv[2], "r");
	if (!f)
	{
		perror(argv[2]);
		return 1;
	}
	char line[256];
	while (segments < 1000 && fgets(line, sizeof line, f))
		if (sscanf(line, "%lf %lf %lf", &seconds[segments], &from[segments], &to[segments]) == 3)
			segments++;
	fclose(f);

	int master = posix_openpt(O_RDWR | O_NOCTTY);
	struct termios tio;
	if (master < 0 || grantpt(master) || unlockpt(master) || tcgetattr(master, &tio))
	{
		perror("pty");
		return 1;
	}
	cfmakeraw(&tio);
	tcsetattr(master, TCSANOW, &tio);
	/* Opening and closing the slave once makes the master report a hang-up until the
	   program opens the port. */
	close(open(ptsname(master), O_RDWR | O_NOCTTY));
	unlink(argv[1]);
	if (symlink(ptsname(master), argv[1]))
	{
		perror(argv[1]);
		return 1;
	}
	printf("port: %s\n", argv[1]);
	fflush(stdout);

	for (;;)
	{
		while (hungup(master))
			usleep(10000);
		if (!segments)
		{
			usleep(10000);
			continue;
		}
		struct timespec next;
		clock_gettime(CLOCK_MONOTONIC, &next);
		double carry = 0;
		for (long n = 0; !hungup(master); n++)
		{
			/* Breathing out raises A, breathing in raises B. What a frame can't give of the
			   flow is carried to the next one, so the volumes add up. */
			double want = flow(n / 300.0) * UNITS_PER_LITRE + carry;
			int aflow, r = rise(fabs(want), &aflow);
			carry = fabs(want) - aflow;
			if (want < 0)
				carry = -carry;
			unsigned char frame[13] = { 253 };
			for (int k = 0; k < 4; k++)
			{
				int step = r / 4 + (k < r % 4);
				int a = ZERO + (want < 0 ? step : 0), b = ZERO + (want < 0 ? 0 : step);
				frame[1 + 3 * k] = a >> 4;
				frame[2 + 3 * k] = (a & 15) << 4 | b >> 8;
				frame[3 + 3 * k] = b & 255;
			}
			for (int done = 0, w; done < 13; done += w > 0 ? w : 0)
				if ((w = write(master, frame + done, 13 - done)) < 0 && hungup(master))
					break;
			next.tv_nsec += 1000000000 / 300;
			if (next.tv_nsec >= 1000000000)
			{
				next.tv_nsec -= 1000000000;
				next.tv_sec++;
			}
			clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
		}
	}
}
