/*
 * Stand-in for kernel32's profile API (GetPrivateProfileString, WritePrivateProfileString), so that
 * InitialFileController reads and writes real INI files under Mono on Linux, where kernel32 is not
 * there. Sections and keys are matched without regard to letter case, as on Windows.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct {
    char **lines;
    int count;
} Lines;

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the file into lines without their line ends; a missing file gives no lines. */
static Lines read_lines(const char *path)
{
    Lines result = { NULL, 0 };
    FILE *f = fopen(path, "rb");
    if (f == NULL) return result;
    char buffer[4096];
    while (fgets(buffer, sizeof buffer, f) != NULL) {
        buffer[strcspn(buffer, "\r\n")] = '\0';
        result.lines = realloc(result.lines, sizeof(char *) * (result.count + 1));
        result.lines[result.count++] = strdup(buffer);
    }
    fclose(f);
    return result;
}

static void free_lines(Lines *lines)
{
    for (int i = 0; i < lines->count; i++) free(lines->lines[i]);
    free(lines->lines);
}

/* 1 when the line is the header of the named section, 0 for another header, -1 for no header. */
static int section_header(const char *line, const char *section)
{
    char copy[4096];
    strncpy(copy, line, sizeof copy - 1);
    copy[sizeof copy - 1] = '\0';
    char *text = trim(copy);
    size_t length = strlen(text);
    if (length < 2 || text[0] != '[' || text[length - 1] != ']') return -1;
    text[length - 1] = '\0';
    return strcasecmp(trim(text + 1), section) == 0;
}

/* Points value at the text after '=' when the line holds the key. */
static int key_line(const char *line, const char *key, char *copy, size_t size, char **value)
{
    strncpy(copy, line, size - 1);
    copy[size - 1] = '\0';
    char *equals = strchr(copy, '=');
    if (equals == NULL) return 0;
    *equals = '\0';
    if (strcasecmp(trim(copy), key) != 0) return 0;
    *value = trim(equals + 1);
    return 1;
}

/* Finds the key in the section: returns its line index, and the section's header and end lines. */
static int find_key(const Lines *lines, const char *section, const char *key, int *header, int *end, char **value,
                    char *copy, size_t size)
{
    int in_section = 0;
    *header = -1;
    *end = lines->count;
    for (int i = 0; i < lines->count; i++) {
        int header_kind = section_header(lines->lines[i], section);
        if (header_kind >= 0) {
            if (in_section) {
                *end = i;
                return -1;
            }
            in_section = header_kind;
            if (in_section) *header = i;
            continue;
        }
        if (in_section && key_line(lines->lines[i], key, copy, size, value)) return i;
    }
    return -1;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def, char *returned,
                                     unsigned int size, const char *path)
{
    if (returned == NULL || size == 0) return 0;
    const char *text = def != NULL ? def : "";
    char copy[4096];
    char *value = NULL;
    int header, end;
    Lines lines = read_lines(path);
    if (section != NULL && key != NULL && find_key(&lines, section, key, &header, &end, &value, copy, sizeof copy) >= 0) {
        text = value;
    }
    strncpy(returned, text, size - 1);
    returned[size - 1] = '\0';
    free_lines(&lines);
    return (unsigned int)strlen(returned);
}

unsigned int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (section == NULL || key == NULL || path == NULL) return 0;
    char copy[4096];
    char *old_value = NULL;
    int header, end;
    Lines lines = read_lines(path);
    int found = find_key(&lines, section, key, &header, &end, &old_value, copy, sizeof copy);
    FILE *f = fopen(path, "wb");
    if (f == NULL) {
        free_lines(&lines);
        return 0;
    }
    for (int i = 0; i < lines.count; i++) {
        if (i == found) {
            /* A null value deletes the key; any other replaces it. */
            if (value != NULL) fprintf(f, "%s=%s\r\n", key, value);
            continue;
        }
        if (found < 0 && header >= 0 && i == end && value != NULL) fprintf(f, "%s=%s\r\n", key, value);
        fprintf(f, "%s\r\n", lines.lines[i]);
    }
    if (found < 0 && value != NULL) {
        if (header < 0) fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
        else if (end == lines.count) fprintf(f, "%s=%s\r\n", key, value);
    }
    int ok = fclose(f) == 0;
    free_lines(&lines);
    return ok ? 1 : 0;
}
