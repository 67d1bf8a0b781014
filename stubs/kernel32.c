/*
 * Stand-in for kernel32.dll's GetDriveType on machines without Windows.
 * LocalMachine.GetDiskType calls it through DllImport("kernel32.dll"); built as
 * libkernel32.dll.so beside the program (stubs/kernel32.targets), it answers from
 * the file system: DRIVE_FIXED for a root path that is an existing directory,
 * DRIVE_NO_ROOT_DIR for one that is not. The runtime passes the string as UTF-8.
 */
#include <sys/stat.h>

#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_FIXED 3

int GetDriveType(const char *lpRootPathName)
{
	struct stat st;

	if (stat(lpRootPathName, &st) == 0 && S_ISDIR(st.st_mode))
		return DRIVE_FIXED;
	return DRIVE_NO_ROOT_DIR;
}//GetDriveType
