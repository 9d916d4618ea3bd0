/*
 * Stand-in for the six Kernel32 calls that folder 002's pipe agent (PipeAgent.cs) imports from
 * "Kernel32.dll": CreateFileA, WaitNamedPipeA, SetNamedPipeHandleState, ReadFile, WriteFile and
 * CloseHandle, over a Unix domain socket, for Linux where Kernel32 does not exist.
 *
 * A pipe name \\.\pipe\NAME is the socket $TMPDIR/CoreFxPipe_NAME (/tmp/ without TMPDIR), the
 * path at which .NET's NamedPipeServerStream listens for NAME on Unix, so the service can be a
 * plain NamedPipeServerStream in byte mode. A handle is the socket's file descriptor. Failures
 * set errno to the Win32 error code, which .NET hands on as the last error of a
 * SetLastError=true import (Marshal.GetLastWin32Error).
 *
 * Built by CalsaFen.csproj with gcc as Kernel32.dll.so, the first name that .NET probes for
 * DllImport("Kernel32.dll") on Linux.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <sys/un.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_BROKEN_PIPE 109
#define ERROR_SEM_TIMEOUT 121
#define ERROR_INVALID_NAME 123
#define ERROR_PIPE_BUSY 231
#define ERROR_NO_DATA 232
#define PIPE_NOWAIT 1

typedef int BOOL;
typedef intptr_t HANDLE;
#define INVALID_HANDLE_VALUE ((HANDLE)-1)

/* A connection that WaitNamedPipeA got from a busy server, taken by the next CreateFileA. */
static __thread int waited_fd = -1;
static __thread char waited_path[sizeof(((struct sockaddr_un *)0)->sun_path)];

static BOOL fail(int win32)
{
    errno = win32;
    return 0;
}

static BOOL done(void)
{
    errno = 0;
    return 1;
}

/* The socket address of "\\.\pipe\NAME"; 0 when the name is no pipe name or is too long. */
static int pipe_address(const char *name, struct sockaddr_un *addr)
{
    const char *prefix = "\\\\.\\pipe\\";
    const char *tmp = getenv("TMPDIR");
    size_t n;

    if (name == NULL || strncasecmp(name, prefix, strlen(prefix)) != 0)
        return 0;
    if (tmp == NULL || *tmp == '\0')
        tmp = "/tmp/";
    n = strlen(tmp);
    memset(addr, 0, sizeof(*addr));
    addr->sun_family = AF_UNIX;
    n = snprintf(addr->sun_path, sizeof(addr->sun_path), "%s%sCoreFxPipe_%s", tmp,
                 tmp[n - 1] == '/' ? "" : "/", name + strlen(prefix));
    return n < sizeof(addr->sun_path);
}

/* Connects to the pipe's socket, waiting at most timeout ms while the server's queue is full
   (0: not at all). Returns the descriptor, or -1 with the Win32 error in errno. */
static int connect_pipe(const struct sockaddr_un *addr, uint32_t timeout)
{
    struct timeval tv = { timeout / 1000, (timeout % 1000) * 1000 };
    int fd, err;

    fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC | (timeout ? 0 : SOCK_NONBLOCK), 0);
    if (fd < 0) {
        fail(ERROR_INVALID_HANDLE);
        return -1;
    }
    if (timeout)
        setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof(tv));
    if (connect(fd, (const struct sockaddr *)addr, sizeof(*addr)) != 0) {
        err = errno;
        close(fd);
        /* EAGAIN: the server's queue is full; anything else: no server listens there. */
        fail(err != EAGAIN ? ERROR_FILE_NOT_FOUND : timeout ? ERROR_SEM_TIMEOUT : ERROR_PIPE_BUSY);
        return -1;
    }
    if (!timeout)
        fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) & ~O_NONBLOCK);
    tv.tv_sec = tv.tv_usec = 0;
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof(tv));
    return fd;
}

HANDLE CreateFileA(const char *name, uint32_t access, uint32_t share, void *security,
                   uint32_t creation, uint32_t flags, void *templ)
{
    struct sockaddr_un addr;
    int fd;

    if (!pipe_address(name, &addr)) {
        fail(ERROR_INVALID_NAME);
        return INVALID_HANDLE_VALUE;
    }
    if (waited_fd >= 0 && strcmp(waited_path, addr.sun_path) == 0) {
        fd = waited_fd;
        waited_fd = -1;
        done();
        return fd;
    }
    fd = connect_pipe(&addr, 0);
    if (fd >= 0)
        done();
    return fd;
}

BOOL WaitNamedPipeA(const char *name, uint32_t timeout)
{
    struct sockaddr_un addr;
    int fd;

    if (!pipe_address(name, &addr))
        return fail(ERROR_INVALID_NAME);
    /* A socket's queue can't be watched without joining it, so the connection made here is
       kept for the CreateFileA that follows. */
    fd = connect_pipe(&addr, timeout ? timeout : 50); /* 0: the default wait, 50 ms */
    if (fd < 0)
        return 0;
    if (waited_fd >= 0)
        close(waited_fd);
    waited_fd = fd;
    strcpy(waited_path, addr.sun_path);
    return done();
}

BOOL SetNamedPipeHandleState(HANDLE pipe, uint32_t *mode, uint32_t *count, uint32_t *timeout)
{
    int fl = fcntl((int)pipe, F_GETFL);

    if (fl < 0)
        return fail(ERROR_INVALID_HANDLE);
    /* A stream has no message read mode; the agent reads each frame by its length, so the byte
       stream serves. Only the wait mode is a property of the socket. */
    if (mode != NULL)
        fcntl((int)pipe, F_SETFL, (*mode & PIPE_NOWAIT) ? fl | O_NONBLOCK : fl & ~O_NONBLOCK);
    return done();
}

BOOL ReadFile(HANDLE file, void *buffer, uint32_t size, uint32_t *read, void *overlapped)
{
    ssize_t n;

    *read = 0;
    do
        n = recv((int)file, buffer, size, 0);
    while (n < 0 && errno == EINTR);
    if (n < 0)
        return fail(errno == EBADF || errno == ENOTSOCK ? ERROR_INVALID_HANDLE
                    : errno == EAGAIN ? ERROR_NO_DATA : ERROR_BROKEN_PIPE);
    if (n == 0 && size > 0)
        return fail(ERROR_BROKEN_PIPE);
    *read = (uint32_t)n;
    return done();
}

BOOL WriteFile(HANDLE file, const void *buffer, uint32_t size, uint32_t *written, void *overlapped)
{
    ssize_t n;

    *written = 0;
    do
        n = send((int)file, buffer, size, MSG_NOSIGNAL);
    while (n < 0 && errno == EINTR);
    if (n < 0)
        return fail(errno == EBADF || errno == ENOTSOCK ? ERROR_INVALID_HANDLE
                    : errno == EPIPE ? ERROR_NO_DATA : ERROR_BROKEN_PIPE);
    *written = (uint32_t)n;
    return done();
}

BOOL CloseHandle(HANDLE handle)
{
    if (close((int)handle) != 0 && errno == EBADF)
        return fail(ERROR_INVALID_HANDLE);
    return done();
}
