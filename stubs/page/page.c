/* Stand-in for the WebGL page that hosts the game: the functions its plugin gives the scripts as
   "__Internal" (JS_InteropLayer, JS_API_InteropLayer), built into the start's output as a shared
   library. It prints what the page would show through the host's callback, and holds the page's
   game queue: its id, size, state and bets, the bets it starts with given by the host. The page's
   calls back into the game are the host's "page OBJECT METHOD [ARG]". */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_BETS 64

typedef void (*report_fn)(const char *line);
static report_fn report;
static int size, count, bets[MAX_BETS], sent = -1;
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

/* A fresh page: where it prints, its queue's size and starting bets ("1,3", the places). */
void PageStart(report_fn to, int queueSize, const char *startingBets)
{
    report = to;
    size = queueSize;
    count = 0;
    sent = -1;
    shown[0] = element[0] = 0;
    for (const char *p = startingBets; p && *p && count < MAX_BETS; p = strchr(p, ',') ? strchr(p, ',') + 1 : "")
        bets[count++] = atoi(p);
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

/* The queue as JSON, each bet's winningProbabilityNumerator being the place the game puts it on;
   the marshaller frees the string. */
char *GetQueueJson(int queueId)
{
    char *json = malloc(64 * (MAX_BETS + 8));
    int n = sprintf(json, "{\"id\":%d,\"size\":%d,\"pendingStartBlock\":0,\"openingStartBlock\":0,\"state\":\"%s\",\"bets\":[",
                    queueId, size, count < size ? "pending" : "opening");
    for (int i = 0; i < count; i++)
        n += sprintf(json + n, "%s{\"player\":%d,\"winningProbabilityNumerator\":%d,\"randomnessCommitmentOpened\":false,\"winner\":0}",
                     i ? "," : "", i, bets[i]);
    n += sprintf(json + n, "],\"availableSlots\":[");
    for (int i = count; i < size; i++) n += sprintf(json + n, "%s%d", i > count ? "," : "", i);
    sprintf(json + n, "]}");
    say("[page] sends queue %d: size %d, %d bets", queueId, size, count);
    return json;
}

/* A bet at that winning chance; the page works out its place on a table of the queue's size. */
void PlaceBet(int queueId, float percentage)
{
    sent = (int)((100 - percentage) * size / 100 + 0.5f) - 1;
    say("[page] bet sent to queue %d: %.1f %% (place %d)", queueId, percentage, sent + 1);
}

/* The bet sent is recorded at the first look after it, and reported from the next one on. */
char *GetPlacedBetStatus(int queueId)
{
    if (sent < 0 || count >= MAX_BETS) return strdup("success");
    bets[count++] = sent;
    sent = -1;
    say("[page] bet recorded in queue %d: %d bets", queueId, count);
    return strdup("pending");
}
