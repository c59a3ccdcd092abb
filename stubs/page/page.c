/* Stand-in for the WebGL page that hosts the game: the functions its plugin gives the scripts as
   "__Internal" (JS_InteropLayer), built into the start's output as a shared library. It prints
   what the page would show through the host's callback. The page's calls back into the game are
   the host's "page OBJECT METHOD [ARG]". */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

typedef void (*report_fn)(const char *line);
static report_fn report;
static char shown[512], element[64];

static void say(const char *format, ...)
{
    char line[1024];
    va_list args;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    report(line);
}

/* A fresh page, printing where the host says. */
void PageStart(report_fn to)
{
    report = to;
    shown[0] = element[0] = 0;
}

void Hello(void) { say("[page] the game says hello"); }

/* The page's info line; told the same text again, it shows nothing new. */
void SendInfoText(const char *text)
{
    if (strcmp(text, shown) == 0) return;
    snprintf(shown, sizeof shown, "%s", text);
    element[0] = 0;
    say("[page] info: %s", text);
}

void EnableUIelement(const char *id)
{
    if (strcmp(id, element) == 0) return;
    snprintf(element, sizeof element, "%s", id);
    say("[page] shows the %s button", id);
}
