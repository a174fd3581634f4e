/* Stand-in for the native adapter library AdaptFileSystem.dll (see vc.h): the one call the
   library makes, which waits until the virtual controller has left its INIT state. */
#include "vc.h"
#include <chrono>
#include <thread>

API void RobAPI_IsUpAndRunning(const char16_t *url, uint32_t ccid)
{
    for (int i = 0; i < 100; i++)
    {
        {
            Lock l(vc.m);
            if (vc.state != "INIT")
                return;
        }
        std::this_thread::sleep_for(std::chrono::milliseconds(100));
    }
}
