/*
 * Stand-in for the macOS framework functions that the project P/Invokes from /System/Library/Frameworks
 * (CoreGraphics, ApplicationServices, CoreFoundation, IOKit). The stand-in assembly maps those library paths to
 * this library; the answers come from the state that its window server pushes in through the
 * macosstub_set_* functions (frontmost application, its window title and document, last input time, the
 * application that holds a power assertion preventing idle sleep).
 * The functions that are C bool on macOS return an int 0 or 1 here: right both for callers that read one byte
 * and for the default 4-byte BOOL marshalling of .NET.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { KIND_STRING = 1, KIND_APPLICATION, KIND_WINDOW, KIND_NUMBER, KIND_ARRAY, KIND_DICTIONARY };
enum { AX_SUCCESS = 0, AX_ILLEGAL_ARGUMENT = -25201, AX_API_DISABLED = -25211, AX_NO_VALUE = -25212,
       AX_ATTRIBUTE_UNSUPPORTED = -25205 };

/* One struct stands for every object handed out: CFStrings, CFNumbers (pid), CFArrays and CFDictionaries (their
 * entries, which they own) and accessibility elements. */
typedef struct object {
    int kind;
    int pid;
    char *text;
    long count;
    struct object **keys, **values;
} object_t;

static pthread_mutex_t state_lock = PTHREAD_MUTEX_INITIALIZER;
static int front_pid = -1;
static char *front_title, *front_document;
static double last_input;
static int assertion_pid = -1;
static char *assertion_process;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static void replace(char **field, const char *value)
{
    free(*field);
    *field = value ? strdup(value) : NULL;
}

static object_t *new_object(int kind, int pid, const char *text)
{
    object_t *o = calloc(1, sizeof(object_t));
    o->kind = kind;
    o->pid = pid;
    o->text = text ? strdup(text) : NULL;
    return o;
}

/* Adds an entry to an array (no key) or a dictionary. */
static void add(object_t *container, object_t *key, object_t *value)
{
    container->keys = realloc(container->keys, (container->count + 1) * sizeof(object_t *));
    container->values = realloc(container->values, (container->count + 1) * sizeof(object_t *));
    container->keys[container->count] = key;
    container->values[container->count++] = value;
}

static int granted(const char *variable)
{
    const char *value = getenv(variable);
    return value && strcmp(value, "1") == 0;
}

static int trusted(void) { return granted("MACOS_STUB_TRUSTED"); }

/* Setters used by the window server. */

void macosstub_set_frontmost(int pid, const char *title, const char *document)
{
    pthread_mutex_lock(&state_lock);
    front_pid = pid;
    replace(&front_title, title);
    replace(&front_document, document);
    pthread_mutex_unlock(&state_lock);
}

/* The application that holds an assertion preventing idle sleep; a pid below 0 for none. */
void macosstub_set_idle_preventing(int pid, const char *process)
{
    pthread_mutex_lock(&state_lock);
    assertion_pid = pid;
    replace(&assertion_process, pid < 0 ? NULL : process);
    pthread_mutex_unlock(&state_lock);
}

void macosstub_set_last_input(double unix_seconds)
{
    pthread_mutex_lock(&state_lock);
    last_input = unix_seconds;
    pthread_mutex_unlock(&state_lock);
}

/* CoreGraphics */

/* Screen capture is granted when the stand-in is started with MACOS_STUB_SCREEN_CAPTURE=1. Asking for it without
 * that prints the system's prompt; the answer stays no, as on macOS until the user grants it and restarts the app. */
int CGPreflightScreenCaptureAccess(void) { return granted("MACOS_STUB_SCREEN_CAPTURE"); }

int CGRequestScreenCaptureAccess(void)
{
    if (!CGPreflightScreenCaptureAccess()) {
        printf("== system prompt \"Screen Recording\": this application would like to record this computer's screen. "
               "Grant access in System Preferences, Security & Privacy, Privacy, Screen Recording.\n");
        fflush(stdout);
    }
    return CGPreflightScreenCaptureAccess();
}

double CGEventSourceSecondsSinceLastEventType(int state_id, uint32_t event_type)
{
    pthread_mutex_lock(&state_lock);
    if (last_input == 0)
        last_input = now();
    double seconds = now() - last_input;
    pthread_mutex_unlock(&state_lock);
    return seconds < 0 ? 0 : seconds;
}

/* IOKit: the assertions by process, a dictionary from each pid to the array of its assertions (AssertType,
 * AssertName), as macOS reports them. */

int IOPMCopyAssertionsByProcess(void **assertions_by_pid)
{
    object_t *by_pid = new_object(KIND_DICTIONARY, 0, NULL);
    pthread_mutex_lock(&state_lock);
    if (assertion_pid >= 0) {
        object_t *assertion = new_object(KIND_DICTIONARY, 0, NULL), *list = new_object(KIND_ARRAY, 0, NULL);
        add(assertion, new_object(KIND_STRING, 0, "AssertType"), new_object(KIND_STRING, 0, "PreventUserIdleDisplaySleep"));
        add(assertion, new_object(KIND_STRING, 0, "AssertName"), new_object(KIND_STRING, 0, assertion_process ? assertion_process : ""));
        add(list, NULL, assertion);
        add(by_pid, new_object(KIND_NUMBER, assertion_pid, NULL), list);
    }
    pthread_mutex_unlock(&state_lock);
    *assertions_by_pid = by_pid;
    return 0;
}

/* ApplicationServices */

int AXIsProcessTrustedWithOptions(void *options) { return trusted(); }

int AXAPIEnabled(void) { return trusted(); }

void *AXUIElementCreateApplication(int pid) { return new_object(KIND_APPLICATION, pid, NULL); }

/* The frontmost application's element has a focused window; that window has the title and document that
 * the window server was given. Other applications have no focused window. */
int AXUIElementCopyAttributeValue(void *element, void *attribute, void **value)
{
    object_t *e = element, *a = attribute;
    if (!trusted())
        return AX_API_DISABLED;
    if (!e || !a || !value || a->kind != KIND_STRING || !a->text)
        return AX_ILLEGAL_ARGUMENT;
    *value = NULL;
    int result = AX_NO_VALUE;
    pthread_mutex_lock(&state_lock);
    if (e->kind == KIND_APPLICATION && strcmp(a->text, "AXFocusedWindow") == 0) {
        if (e->pid == front_pid)
            *value = new_object(KIND_WINDOW, e->pid, NULL);
    } else if (e->kind == KIND_WINDOW && strcmp(a->text, "AXTitle") == 0) {
        if (e->pid == front_pid && front_title)
            *value = new_object(KIND_STRING, 0, front_title);
    } else if (e->kind == KIND_WINDOW && strcmp(a->text, "AXDocument") == 0) {
        if (e->pid == front_pid && front_document)
            *value = new_object(KIND_STRING, 0, front_document);
    } else {
        result = AX_ATTRIBUTE_UNSUPPORTED;
    }
    pthread_mutex_unlock(&state_lock);
    return *value ? AX_SUCCESS : result;
}

/* CoreFoundation: strings are held as UTF-8, whatever encoding is asked for. */

void *CFStringCreateWithCString(void *allocator, const char *c_str, uint32_t encoding)
{
    return c_str ? new_object(KIND_STRING, 0, c_str) : NULL;
}

long CFStringGetLength(void *string)
{
    object_t *s = string;
    long length = 0;
    if (!s || s->kind != KIND_STRING)
        return 0;
    /* UTF-16 code units: one per character, two for characters outside the basic plane. */
    for (const unsigned char *p = (const unsigned char *)s->text; *p; p++) {
        if ((*p & 0xC0) != 0x80)
            length += (*p >= 0xF0) ? 2 : 1;
    }
    return length;
}

int CFStringGetCString(void *string, char *buffer, long buffer_size, uint32_t encoding)
{
    object_t *s = string;
    if (!s || s->kind != KIND_STRING || !buffer)
        return 0;
    size_t size = strlen(s->text) + 1;
    if ((long)size > buffer_size)
        return 0;
    memcpy(buffer, s->text, size);
    return 1;
}

long CFArrayGetCount(void *array)
{
    object_t *a = array;
    return a && a->kind == KIND_ARRAY ? a->count : 0;
}

void *CFArrayGetValueAtIndex(void *array, long index)
{
    object_t *a = array;
    return a && a->kind == KIND_ARRAY && index >= 0 && index < a->count ? a->values[index] : NULL;
}

long CFDictionaryGetCount(void *dictionary)
{
    object_t *d = dictionary;
    return d && d->kind == KIND_DICTIONARY ? d->count : 0;
}

void CFDictionaryGetKeysAndValues(void *dictionary, void **keys, void **values)
{
    object_t *d = dictionary;
    for (long i = 0; d && d->kind == KIND_DICTIONARY && i < d->count; i++) {
        if (keys)
            keys[i] = d->keys[i];
        if (values)
            values[i] = d->values[i];
    }
}

/* Keys are compared as CFEqual does for strings: by their text. */
void *CFDictionaryGetValue(void *dictionary, void *key)
{
    object_t *d = dictionary, *k = key;
    for (long i = 0; d && d->kind == KIND_DICTIONARY && k && k->text && i < d->count; i++) {
        if (d->keys[i]->text && strcmp(d->keys[i]->text, k->text) == 0)
            return d->values[i];
    }
    return NULL;
}

void CFRelease(void *object)
{
    object_t *o = object;
    if (!o)
        return;
    for (long i = 0; i < o->count; i++) {
        CFRelease(o->keys[i]);
        CFRelease(o->values[i]);
    }
    free(o->keys);
    free(o->values);
    free(o->text);
    free(o);
}
