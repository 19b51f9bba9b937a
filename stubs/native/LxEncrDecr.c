/* Stand-in for LxEncrDecr, the maker's password library, which can't be had here. Its own reversible scheme:
   "LX" followed by the bytes of the plain text in reverse order, as upper-case hex digits. */
#include <stdio.h>
#include <string.h>

static __thread char plain[1024];

char *Decrypt(const char *input, int length, int *errorCode, int version)
{
    int n = (length - 2) / 2, i;
    unsigned int byte;
    (void)version;
    *errorCode = -1;
    if (length < 2 || length % 2 != 0 || n >= (int)sizeof plain || strncmp(input, "LX", 2) != 0)
        return NULL;
    for (i = 0; i < n; i++) {
        if (sscanf(input + 2 + 2 * i, "%2X", &byte) != 1)
            return NULL;
        plain[n - 1 - i] = (char)byte;
    }
    plain[n] = '\0';
    *errorCode = 0;
    return plain;
}

char *DecryptFromFile(const char *fileName, int *errorCode)
{
    char content[sizeof plain * 2 + 4];
    FILE *file = fopen(fileName, "r");
    *errorCode = -2;
    if (file == NULL)
        return NULL;
    if (fgets(content, sizeof content, file) == NULL)
        content[0] = '\0';
    fclose(file);
    content[strcspn(content, "\r\n")] = '\0';
    return Decrypt(content, (int)strlen(content), errorCode, -1);
}
