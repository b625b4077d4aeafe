/*
 * Stand-in for kernel32.dll's LoadLibraryA, reached under Mono through the dllmap in
 * Fiscal.Atol10.Windows.dll.config. Loads the named library with dlopen (a name with a
 * slash resolves against the current directory) and answers 1, or 0 when it cannot be
 * loaded. Appends one line per call to the file named by STUB_JOURNAL when that is set.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>

int LoadLibraryA(const char *name)
{
    void *handle = dlopen(name, RTLD_NOW);
    const char *journal = getenv("STUB_JOURNAL");
    if (journal != NULL && *journal != '\0') {
        FILE *f = fopen(journal, "a");
        if (f != NULL) {
            fprintf(f, "LoadLibraryA %s -> %d\n", name, handle != NULL);
            fclose(f);
        }
    }
    return handle != NULL;
}
