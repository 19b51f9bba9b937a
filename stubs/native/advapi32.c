/* Stand-in for Windows' sign-in (advapi32 LogonUser): the accounts are the lines "DOMAIN user password" of the file
   that the environment variable TALLATIX_WINDOWS_USERS names. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

int LogonUser(const char *user, const char *domain, const char *password, int logonType, int logonProvider, void **token)
{
    char line[512], lineDomain[128], lineUser[128], linePassword[128];
    const char *path = getenv("TALLATIX_WINDOWS_USERS");
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    (void)logonType;
    (void)logonProvider;
    *token = NULL;
    if (file == NULL)
        return 0;
    while (*token == NULL && fgets(line, sizeof line, file) != NULL) {
        if (sscanf(line, "%127s %127s %127s", lineDomain, lineUser, linePassword) == 3
            && strcasecmp(lineDomain, domain) == 0 && strcasecmp(lineUser, user) == 0
            && strcmp(linePassword, password) == 0)
            *token = (void *)1;
    }
    fclose(file);
    return *token != NULL;
}
