/* Stand-in for the phone's shell opening a URL. Process.Start(url) under this Mono finds xdg-open
   but does not run it; it only looks for the URL as a program file. Preloaded into the run
   (LD_PRELOAD), this lets that lookup find the browser stand-in named by CETWIT_BROWSER, and
   starts it with the URL. Any other path is left alone. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *url_in(const char *path)
{
    const char *url;
    if (path == NULL || getenv("CETWIT_BROWSER") == NULL)
        return NULL;
    url = strstr(path, "http://");
    return url != NULL ? url : strstr(path, "https://");
}

static const char *mapped(const char *path)
{
    return url_in(path) != NULL ? getenv("CETWIT_BROWSER") : path;
}

int access(const char *path, int mode)
{
    int (*real)(const char *, int) = dlsym(RTLD_NEXT, "access");
    return real(mapped(path), mode);
}

int stat(const char *path, struct stat *buf)
{
    int (*real)(const char *, struct stat *) = dlsym(RTLD_NEXT, "stat");
    return real(mapped(path), buf);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    int (*real)(const char *, char *const[], char *const[]) = dlsym(RTLD_NEXT, "execve");
    const char *url = url_in(path);
    if (url != NULL)
    {
        char *browser[] = { getenv("CETWIT_BROWSER"), (char *)url, NULL };
        return real(browser[0], browser, envp);
    }
    return real(path, argv, envp);
}
