/*
 * Stand-in for shell32.dll's ShellExecute, for runs under Mono on Linux (Mono has no shell32).
 * Build: gcc -shared -fPIC -o stubs/Browser/libshell32.so stubs/Browser/shell32.c
 * and start the program with LD_LIBRARY_PATH pointing at stubs/Browser; Mono then finds
 * [DllImport("shell32.dll")] in libshell32.so. Runs <file> <parameters> (file looked up on PATH),
 * detached, and returns a value above 32 (success) or 0.
 */
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters,
                   const char *directory, int show)
{
	pid_t pid = fork();
	if (pid == 0) {
		/* the grandchild runs the file, so no zombie is left behind */
		if (fork() == 0) {
			execlp(file, file, parameters, (char *)0);
			_exit(127);
		}
		_exit(0);
	}
	if (pid < 0)
		return (void *)0;
	waitpid(pid, 0, 0);
	return (void *)42;
}
