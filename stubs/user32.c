/* Stand-in for the Windows user32 call RegisterDeviceNotification that the server's Win32 class
 * declares. No device notifications reach a window here: it checks its arguments, prints one line
 * and hands back a handle. */
#include <stdint.h>
#include <stdio.h>

void SetLastError(uint32_t code);

typedef struct { uint32_t dbcc_size, dbcc_devicetype, dbcc_reserved; } DEV_BROADCAST_HDR;

void *RegisterDeviceNotification(void *hRecipient, DEV_BROADCAST_HDR *NotificationFilter, uint32_t Flags)
{
    static intptr_t handles;

    if (hRecipient == NULL || NotificationFilter == NULL) {
        SetLastError(87); /* ERROR_INVALID_PARAMETER */
        return NULL;
    }
    SetLastError(0);
    printf("RegisterDeviceNotification size=%u devicetype=%u flags=%u -> %ld\n", NotificationFilter->dbcc_size,
           NotificationFilter->dbcc_devicetype, Flags, (long)(handles + 1));
    fflush(stdout);
    return (void *)++handles;
}
