/*
 * Stand-in for the maker's InstallCore library: the global set-up and clean-up of the native
 * side. Here HGlobalInit reads the world (world.h) from the file that NATIVE_WORLD names.
 */
#include "world.h"

EXPORT void HGlobalInit(void *parameter)
{
    (void)parameter;
    w_load();
}

EXPORT void HGlobalClean(void)
{
    w_clear();
}
