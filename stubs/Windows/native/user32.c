/*
 * Stand-in for user32's LockWorkStation: built by gcc into user32.dll beside the assembly, where
 * .NET's DllImport("user32.dll") finds it. It prints that the workstation was locked and, when
 * STANDIN_RECORD names a file, appends the same line there.
 */
#include <stdio.h>
#include <stdlib.h>

int LockWorkStation(void)
{
    const char *line = "[windows] LockWorkStation: workstation locked\n";
    const char *record = getenv("STANDIN_RECORD");

    fputs(line, stdout);
    fflush(stdout);
    if (record != NULL && record[0] != '\0')
    {
        FILE *file = fopen(record, "a");
        if (file != NULL)
        {
            fputs(line, file);
            fclose(file);
        }
    }
    return 1;
}
