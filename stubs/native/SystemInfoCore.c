/*
 * Stand-in for the maker's SystemInfoCore library: whether this computer is on a network (a net
 * record of the world, world.h).
 */
#include "world.h"

EXPORT BOOL checkNetIsConnected(void)
{
    rec r;
    return w_next(0, "net", w_gen, &r) >= 0;
}
