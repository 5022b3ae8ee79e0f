/* Stand-in for the SuperIO driver library (HwMonitor.dll) on machines without it. */
/*
 * Every call reads $STUB_MACHINE/hwmonitor.txt anew: one register a line,
 * whitespace-separated: the function's name, its int arguments (decimal or 0x hex),
 * then the value (milli-degrees, millivolts, or 0/1 for a power module).
 * Lines starting with # are comments. Example: GetVoltageSensorValue 46 47 32 0 1800
 * A call returns 1 and sets *value when its register is listed, otherwise 0.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ARGS 4

static int lookup(const char *function, const int *args, int nargs, int *value)
{
    const char *machine = getenv("STUB_MACHINE");
    char path[4096];
    char line[1024];
    int found = 0;
    FILE *file;

    if (machine == NULL || value == NULL)
        return 0;
    snprintf(path, sizeof path, "%s/hwmonitor.txt", machine);
    file = fopen(path, "r");
    if (file == NULL)
        return 0;

    while (!found && fgets(line, sizeof line, file) != NULL) {
        long numbers[MAX_ARGS + 1];
        int count = 0;
        char *token = strtok(line, " \t\r\n");

        if (token == NULL || token[0] == '#' || strcmp(token, function) != 0)
            continue;
        while (count <= nargs && (token = strtok(NULL, " \t\r\n")) != NULL) {
            char *end;
            numbers[count] = strtol(token, &end, 0);
            if (*end != '\0')
                break;
            count++;
        }
        if (count != nargs + 1 || strtok(NULL, " \t\r\n") != NULL)
            continue;
        found = 1;
        for (int i = 0; i < nargs; i++)
            if (numbers[i] != args[i])
                found = 0;
        if (found)
            *value = (int)numbers[nargs];
    }
    fclose(file);
    return found;
}

int GetCPUTemperatureSensorValue(int sioIndex, int sioData, int msrIndex, int msrOffset, int *value)
{
    int args[] = { sioIndex, sioData, msrIndex, msrOffset };
    return lookup("GetCPUTemperatureSensorValue", args, 4, value);
}

int GetMainboardTemperatureSensorValue(int sioIndex, int sioData, int index, int *value)
{
    int args[] = { sioIndex, sioData, index };
    return lookup("GetMainboardTemperatureSensorValue", args, 3, value);
}

int GetVoltageSensorValue(int sioIndex, int sioData, int index, int offset, int *value)
{
    int args[] = { sioIndex, sioData, index, offset };
    return lookup("GetVoltageSensorValue", args, 4, value);
}

int GetPowerIndicator(int address, int offset, int *value)
{
    int args[] = { address, offset };
    return lookup("GetPowerIndicator", args, 2, value);
}
