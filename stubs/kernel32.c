/* Stand-in for the Windows kernel32 call GetLastError that the server's Win32 class declares,
 * with SetLastError for the user32 stand-in. */
#include <stdint.h>

static uint32_t last_error;

void SetLastError(uint32_t code) { last_error = code; }

uint32_t GetLastError(void) { return last_error; }
