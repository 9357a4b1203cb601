/* Stand-in for the Windows library wininet.dll: only InternetGetConnectedState, which answers whether a
   network interface other than loopback is up. Built by Assembly-CSharp.csproj as libwininet.so, which
   Mono loads for "wininet.dll". */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *list, *i;
    int up = 0;
    (void)description;
    (void)reserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (i = list; i != NULL; i = i->ifa_next)
        if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
            up = 1;
    freeifaddrs(list);
    return up;
}
