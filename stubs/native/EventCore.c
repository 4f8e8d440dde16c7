/*
 * Stand-in for the maker's EventCore library: the events that a running search polls to know it
 * has to stop (world.h says why they are never freed).
 */
#include "world.h"
#include <stdlib.h>

EXPORT void *CreateEventX(void *attributes)
{
    (void)attributes;
    return calloc(1, sizeof(event));
}

EXPORT void SetEventX(void *hevent)
{
    if (hevent)
    {
        __atomic_store_n(&((event *)hevent)->set, 1, __ATOMIC_SEQ_CST);
    }
}

EXPORT void CloseEventX(void *hevent)
{
    if (hevent)
    {
        __atomic_store_n(&((event *)hevent)->closed, 1, __ATOMIC_SEQ_CST);
    }
}
