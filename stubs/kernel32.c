/* Replacement for the two Kernel32.dll functions that GTimer imports, which Mono on Linux lacks:
   a monotonic clock counted in nanoseconds. The build makes it libKernel32.so beside gex3.exe, and
   gex3.exe.config maps Kernel32.dll to it. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}
