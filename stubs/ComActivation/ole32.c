/* Stand-in for Windows COM activation (ole32.dll) under Mono: CoCreateInstance asks the managed
   class registry that registered itself through SetClassActivator. Mapped for "ole32.dll" by the
   mono config that test.sh and start-ssms.sh write. */
#include <stddef.h>

#define REGDB_E_CLASSNOTREG ((int)0x80040154)

typedef int (*class_activator)(const void *clsid, const void *iid, void **instance);

static class_activator activator;

void SetClassActivator(class_activator callback)
{
    activator = callback;
}

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **instance)
{
    (void)outer;
    (void)context;
    *instance = NULL;
    if (activator == NULL)
        return REGDB_E_CLASSNOTREG;
    return activator(clsid, iid, instance);
}
