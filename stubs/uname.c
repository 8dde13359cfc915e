/* Stands in for the host OS: reports kernel release 6.2.9200 so Mono's Environment.OSVersion reads 6.2. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *buf)
{
    int (*real)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    int ret = real(buf);
    if (ret == 0)
        strcpy(buf->release, "6.2.9200");
    return ret;
}
