/* Stands in for Windows' kernel32 on other systems: only GetPrivateProfileString and
   WritePrivateProfileString, as IniHelper declares them, working on the INI file itself.
   Built into libkernel32.so beside the program, where .NET looks for "kernel32". */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **lines; size_t count; } ini_file;

static void read_lines(const char *path, ini_file *ini)
{
    FILE *f = fopen(path, "r");
    char *line = NULL;
    size_t cap = 0;
    ssize_t len;
    ini->lines = NULL;
    ini->count = 0;
    if (!f)
        return;
    while ((len = getline(&line, &cap, f)) != -1) {
        while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r'))
            line[--len] = '\0';
        ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
        ini->lines[ini->count++] = strdup(line);
    }
    free(line);
    fclose(f);
}

static void free_lines(ini_file *ini)
{
    for (size_t i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
}

/* Points *start at the text between blanks and returns its length. */
static size_t trimmed(const char *text, size_t len, const char **start)
{
    while (len > 0 && isspace((unsigned char)*text)) {
        text++;
        len--;
    }
    while (len > 0 && isspace((unsigned char)text[len - 1]))
        len--;
    *start = text;
    return len;
}

static int same_name(const char *text, size_t len, const char *name)
{
    const char *start;
    const char *name_start;
    size_t name_len = trimmed(name, strlen(name), &name_start);
    return trimmed(text, len, &start) == name_len && strncasecmp(start, name_start, name_len) == 0;
}

/* Nonzero when the line is a [section] header; *name and *len then give the text in the brackets. */
static int section_header(const char *line, const char **name, size_t *len)
{
    const char *start;
    const char *end;
    trimmed(line, strlen(line), &start);
    if (*start != '[' || !(end = strchr(start, ']')))
        return 0;
    *name = start + 1;
    *len = end - start - 1;
    return 1;
}

/* Finds the section's header line and the key's line in it; -1 where one is missing. *end is the
   last line of the section that is not blank. */
static void find(const ini_file *ini, const char *section, const char *key, long *header, long *end, long *line)
{
    int inside = 0;
    const char *name;
    size_t len;
    *header = *end = *line = -1;
    for (size_t i = 0; i < ini->count; i++) {
        const char *text = ini->lines[i];
        const char *eq;
        if (section_header(text, &name, &len)) {
            inside = *header < 0 && same_name(name, len, section);
            if (inside)
                *header = *end = i;
        } else if (inside) {
            if (trimmed(text, strlen(text), &name) > 0)
                *end = i;
            if (*line < 0 && (eq = strchr(text, '=')) && same_name(text, eq - text, key))
                *line = i;
        }
    }
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buffer, int size, const char *file)
{
    ini_file ini;
    long header, end, line;
    const char *value = def ? def : "";
    size_t len = strlen(value);
    read_lines(file, &ini);
    find(&ini, section, key, &header, &end, &line);
    if (line >= 0) {
        const char *eq = strchr(ini.lines[line], '=') + 1;
        len = trimmed(eq, strlen(eq), &value);
    }
    if (len > (size_t)size - 1)
        len = size - 1;
    memcpy(buffer, value, len);
    buffer[len] = '\0';
    free_lines(&ini);
    return len;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    ini_file ini;
    long header, end, line;
    FILE *f;
    read_lines(file, &ini);
    find(&ini, section, key, &header, &end, &line);
    f = fopen(file, "w");
    if (!f) {
        free_lines(&ini);
        return 0;
    }
    for (size_t i = 0; i < ini.count; i++) {
        if ((long)i == line)
            fprintf(f, "%s=%s\n", key, value);
        else
            fprintf(f, "%s\n", ini.lines[i]);
        if ((long)i == end && line < 0)
            fprintf(f, "%s=%s\n", key, value);
    }
    if (header < 0)
        fprintf(f, "[%s]\n%s=%s\n", section, key, value);
    free_lines(&ini);
    return fclose(f) == 0;
}
