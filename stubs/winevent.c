/* The system's side of the stand-ins: `winevent EVENT` sends the window message of a session, power
 * or device event to each window in the state folder's file windows, through the X display that
 * DISPLAY names, as a message posted to a window of Mono's Windows Forms. */
#include "winstub.h"

#include <string.h>
#include <X11/Xlib.h>

#define WM_QUERYENDSESSION 0x0011
#define WM_POWERBROADCAST 0x0218
#define WM_DEVICECHANGE 0x0219
#define WM_WTSSESSION_CHANGE 0x02B1

static const struct {
    const char *name;
    long message, wparam, lparam;
} events[] = {
    {"console-connect", WM_WTSSESSION_CHANGE, 1, 0},
    {"console-disconnect", WM_WTSSESSION_CHANGE, 2, 0},
    {"session-logon", WM_WTSSESSION_CHANGE, 5, 0},
    {"session-logoff", WM_WTSSESSION_CHANGE, 6, 0},
    {"session-lock", WM_WTSSESSION_CHANGE, 7, 0},
    {"session-unlock", WM_WTSSESSION_CHANGE, 8, 0},
    {"suspend", WM_POWERBROADCAST, 4, 0},
    {"resume", WM_POWERBROADCAST, 18, 0},
    {"device-arrival", WM_DEVICECHANGE, 0x8000, 0},
    {"device-removal", WM_DEVICECHANGE, 0x8004, 0},
    {"query-end-session-logoff", WM_QUERYENDSESSION, 0, 0x80000000L},
    {"query-end-session-shutdown", WM_QUERYENDSESSION, 0, 0},
};

/* A window that is gone is passed over. */
static int ignore_error(Display *display, XErrorEvent *error)
{
    (void)display;
    stub_log("winevent", "window %lu is gone", (unsigned long)error->resourceid);
    return 0;
}

int main(int argc, char **argv)
{
    size_t e = 0, count = sizeof events / sizeof events[0];
    while (argc == 2 && e < count && strcmp(argv[1], events[e].name) != 0)
        e++;
    if (argc != 2 || e == count) {
        fprintf(stderr, "usage: winevent EVENT\nEVENT:");
        for (e = 0; e < count; e++)
            fprintf(stderr, " %s", events[e].name);
        fprintf(stderr, "\n");
        return 2;
    }
    Display *display = XOpenDisplay(NULL);
    if (display == NULL) {
        stub_log("winevent", "cannot open the X display");
        return 1;
    }
    XSetErrorHandler(ignore_error);
    Atom post_message = XInternAtom(display, "_SWF_PostMessageAtom", False);
    FILE *f = state_open("windows", "r");
    unsigned long window;
    int sent = 0;
    while (f != NULL && fscanf(f, "%lu", &window) == 1) {
        XEvent event;
        memset(&event, 0, sizeof event);
        event.xclient.type = ClientMessage;
        event.xclient.window = window;
        event.xclient.message_type = post_message;
        event.xclient.format = 32;
        event.xclient.data.l[0] = (long)window;
        event.xclient.data.l[1] = events[e].message;
        event.xclient.data.l[2] = events[e].wparam;
        event.xclient.data.l[3] = events[e].lparam;
        XSendEvent(display, window, False, 0, &event);
        sent++;
    }
    if (f != NULL)
        fclose(f);
    XSync(display, False);
    XCloseDisplay(display);
    stub_log("winevent", "%s sent to %d windows", argv[1], sent);
    return 0;
}
