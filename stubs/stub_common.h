/*
 * Helpers shared by the two stand-ins, MFS100R0.c (the scanner) and mBroker.c (the broker): the
 * environment variables that set the simulated scanner, and the stand-ins' folder.
 */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static const char *env_or(const char *name, const char *def)
{
    const char *v = getenv(name);
    return v && *v ? v : def;
}

static int env_is_zero(const char *name)
{
    const char *v = getenv(name);
    return v != NULL && strcmp(v, "0") == 0;
}

static int connected(void) { return !env_is_zero("MFS100_CONNECTED"); }

/* The digits of MFS100_SERIAL, default 2216123; out holds at most n - 1 of them. */
static void serial_digits(char *out, size_t n)
{
    size_t k = 0;
    for (const char *p = env_or("MFS100_SERIAL", ""); *p && k < n - 1; p++)
        if (isdigit((unsigned char)*p)) out[k++] = *p;
    out[k] = '\0';
    if (k == 0) snprintf(out, n, "%s", "2216123");
}

/* "<MFS100_STUB_DIR>/<name>" (default folder $HOME/.mfs100-stub), creating the folder like
   mkdir -p. Returns 0, or -1 if the folder can't be made. */
static int stub_file(char *out, size_t n, const char *name)
{
    char dir[3072];
    const char *d = getenv("MFS100_STUB_DIR");
    if (d && *d) snprintf(dir, sizeof dir, "%s", d);
    else snprintf(dir, sizeof dir, "%s/.mfs100-stub", env_or("HOME", "/tmp"));
    for (char *p = dir + 1; *p; p++) {
        if (*p != '/') continue;
        *p = '\0';
        if (mkdir(dir, 0700) != 0 && errno != EEXIST) return -1;
        *p = '/';
    }
    if (mkdir(dir, 0700) != 0 && errno != EEXIST) return -1;
    snprintf(out, n, "%s/%s", dir, name);
    return 0;
}
