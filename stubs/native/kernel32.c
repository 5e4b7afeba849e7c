/* Stand-in for kernel32.dll's AttachConsole, which Mono maps to its own runtime. A Linux process
 * already shares its parent's terminal, so attaching succeeds when one of the standard streams is
 * a terminal and fails (returns FALSE) otherwise. */
#include <unistd.h>

int AttachConsole(int dwProcessId)
{
    (void)dwProcessId;
    return isatty(STDIN_FILENO) || isatty(STDOUT_FILENO) || isatty(STDERR_FILENO);
}
