/* Stand-in for the Windows kernel32 library loading calls the program uses (LoadLibrary,
 * GetProcAddress, FreeLibrary), over dlopen/dlsym/dlclose. Mapped from kernel32.dll by a
 * <dllmap> in SimulatorCore.dll.config. */
#include <dlfcn.h>
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void *LoadLibrary(const char *name)
{
    void *h = dlopen(name, RTLD_NOW | RTLD_LOCAL);
    if (!h) fprintf(stderr, "LoadLibrary: %s\n", dlerror());
    return h;
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

EXPORT int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
