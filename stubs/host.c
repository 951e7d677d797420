/* Stand-in for the Windows loader of TouchKeySvr.exe: a native host that runs TouchKeySvr.exe from its
 * own folder through Mono's driver, as `mono TouchKeySvr.exe` does, but in a process named TouchKeySvr.
 * Main's single-instance check counts the processes of that name; under plain mono every other
 * instance shows as mono-sgen. */
#include <libgen.h>
#include <limits.h>
#include <stdio.h>
#include <unistd.h>

/* Mono's driver and its reading of MONO_ENV_OPTIONS, exported by libmono-2.0 */
int mono_main(int argc, char *argv[]);
void mono_parse_env_options(int *ref_argc, char **ref_argv[]);

int main(int argc, char *argv[])
{
    char self[PATH_MAX], exe[PATH_MAX + 32];
    char *args[argc + 2];
    ssize_t n = readlink("/proc/self/exe", self, sizeof self - 1);
    int i;

    if (n < 0)
        return 1;
    self[n] = 0;
    snprintf(exe, sizeof exe, "%s/TouchKeySvr.exe", dirname(self));
    args[0] = argv[0];
    args[1] = exe;
    for (i = 1; i <= argc; i++)
        args[i + 1] = argv[i];
    argc++;
    argv = args;
    mono_parse_env_options(&argc, &argv);
    return mono_main(argc, argv);
}
