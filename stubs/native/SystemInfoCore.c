/*
 * Stand-in for the maker's SystemInfoCore library: whether this computer is on a network (a net
 * record of the world, world.h) and the milliseconds since an unspecified start.
 */
#include "world.h"
#include <time.h>

EXPORT BOOL checkNetIsConnected(void)
{
    rec r;
    return w_next(0, "net", w_gen, &r) >= 0;
}

EXPORT uint64_t GetTickCount64(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}
