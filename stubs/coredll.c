/* Stand-in for the handheld's CoreDll.dll: only the calls that frmQ's image button makes.
   CreateProcess starts imageName, found on PATH, with cmdLine as its one argument;
   WaitForSingleObject waits until that process has ended; CloseHandle has nothing left to release. */
#include <spawn.h>
#include <stdint.h>
#include <sys/types.h>
#include <sys/wait.h>

extern char **environ;

/* frmQ.ProcessInfo, field for field */
typedef struct {
	intptr_t hProcess;
	intptr_t hThread;
	int ProcessId;
	int ThreadId;
} ProcessInfo;

int CreateProcess(char *imageName, char *cmdLine, void *processAttributes, void *threadAttributes,
	int inheritHandles, int creationFlags, void *environment, void *currentDir, unsigned char *si, ProcessInfo *pi)
{
	pid_t pid;
	char *argv[] = { imageName, cmdLine, 0 };
	if (posix_spawnp(&pid, imageName, 0, 0, argv, environ) != 0)
		return 0;
	pi->hProcess = pid;
	pi->ProcessId = pid;
	return 1;
}

/* The program only waits forever (-1), so the time given is not used. */
int WaitForSingleObject(intptr_t handle, int wait)
{
	int status;
	waitpid((pid_t)handle, &status, 0);
	return 0;
}

/* A handle here is a process id, and waitpid has already released the process, so nothing is left to free. */
int CloseHandle(intptr_t handle)
{
	return 1;
}
