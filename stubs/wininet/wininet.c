/*
 * Stand-in for Windows' wininet.dll, built as libwininet.so beside RBackup.dll so that
 * RBackup.Classes.Net.Network's [DllImport("wininet.dll")] resolves under Mono.
 * InternetGetConnectedState reports this machine's real state in wininet's flag values:
 * INTERNET_CONNECTION_LAN when an interface other than loopback is up and running with an
 * address, INTERNET_CONNECTION_OFFLINE when none is.
 */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/socket.h>

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20

int InternetGetConnectedState(unsigned int *flags, int reserved)
{
    struct ifaddrs *list, *ifa;
    int connected = 0;

    if (getifaddrs(&list) == 0) {
        for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
            if (ifa->ifa_addr != NULL
                && (ifa->ifa_addr->sa_family == AF_INET || ifa->ifa_addr->sa_family == AF_INET6)
                && (ifa->ifa_flags & IFF_UP) && (ifa->ifa_flags & IFF_RUNNING)
                && !(ifa->ifa_flags & IFF_LOOPBACK))
                connected = 1;
        freeifaddrs(list);
    }

    *flags = connected ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
    return connected;
}
