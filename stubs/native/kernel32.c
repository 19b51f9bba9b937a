/* Stand-in for Windows' kernel32 CloseHandle: the sign-in stand-in's tokens hold nothing to close. */
int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}
