/*
 * Stand-in for the native NSPK API (ftnspkapi.dll) and the service behind it, which can't be had
 * here. It keeps its ports in memory for the process and reaches no device and no network: the
 * physical ports are the numbers listed in NSPK_PHYSICAL_PORTS (e.g. "1,2,5"), and Fetch and the
 * connectors reach only this stand-in itself. Built by gcc into libftnspkapi.so, which Mono loads
 * for DllImport "ftnspkapi.dll".
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>

typedef int BOOL;
#define TRUE 1
#define FALSE 0

enum { ErrorOk = 0, ErrorApiInternalError = 3, ErrorInvalidParameter = 4, ErrorAlreadyInitialized = 5,
       ErrorNoMoreItems = 200, ErrorPortAlreadyExists = 201, ErrorNoSuchPort = 202, ErrorConnect = 300 };
enum { EventGeneral = 0, EventAppState = 1, EventPortSettings = 2, EventLicense = 3 };
enum { PortTypePhysical = 0, PortTypePShared = 1, PortTypeVShared = 2, PortTypeConnector = 3 };
enum { StateConnected = 0, StateDisconnected = 2 };
enum { LicenseDemo = 0, LicenseKeyInvalid = 4 };

typedef struct { uint32_t unPortNo, PortType; } FTNSPK_PORTSETTINGS;
typedef struct { BOOL bEnabled, bLicenseExceeding; } FTNSPK_PROGRAMSTATE;

typedef struct {
    uint32_t unPortNo; BOOL bFixedBaudRate; uint32_t unBaudRate; BOOL bFixedLineControl;
    uint32_t DataBits, Parity, StopBits; BOOL bFixedFlowControl; uint32_t FlowControl;
    BOOL bSpeedLimit, bBufferData, bDummy1;
} FTNSPKPShared;

typedef struct {
    FTNSPKPShared Port; char cRemoteAddress[255]; BOOL bExists, bEnabled;
    uint32_t ulRemotePortNo, State;
} FTNSPKPSharedInfo;

typedef struct { uint32_t unPortNo; BOOL bBitrateEmulation; uint32_t Pinout; BOOL bDtrToDcd, bDtrToRi; } FTNSPKVShared;

typedef struct {
    FTNSPKVShared Port; char cRemoteAddress[255]; BOOL bExists, bEnabled, bOpened;
    uint32_t ulPid, ulRemotePortNo, State;
} FTNSPKVSharedInfo;

typedef struct {
    uint32_t unPortNo; char cRemoteAddress[255]; uint16_t unTcpPort; uint32_t unRemotePortNo;
    BOOL bAutoReconnect; uint32_t unReconnectInterval; BOOL bConnectionTimeout;
    uint32_t unConnectionTimeout, unLatencyCompensationLevel;
} FTNSPKConnector;

typedef struct { FTNSPKConnector Port; BOOL bEnabled, bOpened; uint32_t ulPid, State; BOOL bOverlapped; } FTNSPKConnectorInfo;

typedef struct {
    char cVersion[32]; int32_t LicenseType; uint32_t unNumberOfLicenses, unNumberOfPorts;
    char cLicensedUser[255], cLicensedCompany[255], cExpirationDate[64];
} FTNSPKInfo;

typedef struct { uint32_t lApiVersion; char cApiVersion[32]; } FTNSPKApiVersion;

typedef void (*LPFNNSPKEVENTS)(uint32_t Event, void *Value, void *Context);

#define MAX_CLIENTS 64
#define MAX_PORTS 256
#define API_VERSION 1
#define API_VERSION_TEXT "1.0"
#define DEFAULT_TCP_PORT 7000

/* A port made through this API: a shared physical port, a shared virtual port or a connector. */
typedef struct { uint32_t port_no, type; FTNSPKPShared p; FTNSPKVShared v; FTNSPKConnector c; } PortEntry;

static struct { LPFNNSPKEVENTS callback; void *context; } clients[MAX_CLIENTS];
static PortEntry ports[MAX_PORTS];
static uint32_t port_count;
static uint32_t physical[MAX_PORTS], physical_count;
static struct { uint32_t port; BOOL physical; } fetched[MAX_PORTS];
static uint32_t fetched_count;
static uint32_t last_error = ErrorOk;
static BOOL enabled = TRUE;
static uint16_t tcp_port = DEFAULT_TCP_PORT;

static const struct { uint32_t code; const char *text; } messages[] = {
    { 0, "OK" },
    { 1, "Service is not available. It seems it has not been started successfully or been stopped." },
    { 2, "Internal service error." },
    { 3, "Internal API error." },
    { 4, "Invalid parameter." },
    { 5, "API is already initialized." },
    { 100, "Trial period is expired. Program is disabled now." },
    { 101, "Current license key allows to add specified number of virtual ports only." },
    { 102, "Program has detected excess of allowed number of licenses in the network. Program is disabled now." },
    { 200, "There is no object (possible reason: index is too high)." },
    { 201, "This port (or ports pair) is already exists." },
    { 202, "There is no such port (or ports pair)." },
    { 203, "Api version incompatible with service." },
    { 300, "Cannot connect to remote PC" },
    { 301, "Remove PC uses incompatible protocol" },
    { 302, "TCP-port is in use already" },
};

static BOOL fail(uint32_t code) { last_error = code; return FALSE; }
static BOOL ok(void) { last_error = ErrorOk; return TRUE; }

static void fire(uint32_t event, void *value)
{
    for (int i = 0; i < MAX_CLIENTS; i++)
        if (clients[i].callback)
            clients[i].callback(event, value, clients[i].context);
}

static void fire_port(uint32_t port_no, uint32_t type)
{
    FTNSPK_PORTSETTINGS s = { port_no, type };
    fire(EventPortSettings, &s);
}

/* Reads NSPK_PHYSICAL_PORTS afresh into list and returns the count. */
static uint32_t read_physical(uint32_t *list)
{
    const char *text = getenv("NSPK_PHYSICAL_PORTS");
    uint32_t count = 0;
    while (text && *text && count < MAX_PORTS) {
        char *end;
        unsigned long n = strtoul(text, &end, 10);
        if (end != text && n)
            list[count++] = (uint32_t)n;
        text = *end ? end + 1 : end;
    }
    return count;
}

static BOOL physical_listed(uint32_t port_no)
{
    uint32_t list[MAX_PORTS], count = read_physical(list);
    for (uint32_t i = 0; i < count; i++)
        if (list[i] == port_no)
            return TRUE;
    return FALSE;
}

static PortEntry *find_port(uint32_t port_no)
{
    for (uint32_t i = 0; i < port_count; i++)
        if (ports[i].port_no == port_no)
            return &ports[i];
    return NULL;
}

static PortEntry *find_typed(uint32_t port_no, uint32_t type)
{
    PortEntry *p = find_port(port_no);
    return p && p->type == type ? p : NULL;
}

static PortEntry *nth_port(uint32_t index, BOOL connectors)
{
    for (uint32_t i = 0; i < port_count; i++)
        if ((ports[i].type == PortTypeConnector) == connectors && index-- == 0)
            return &ports[i];
    return NULL;
}

static uint32_t count_ports(BOOL connectors)
{
    uint32_t count = 0;
    while (nth_port(count, connectors))
        count++;
    return count;
}

/* Appends a new port of the given type after the checks shared by every way of making one. */
static PortEntry *add_port(uint32_t port_no, uint32_t type)
{
    if (port_no == 0) { fail(ErrorInvalidParameter); return NULL; }
    if (type == PortTypePShared) {
        if (!physical_listed(port_no)) { fail(ErrorNoSuchPort); return NULL; }
    } else if (physical_listed(port_no)) { fail(ErrorPortAlreadyExists); return NULL; }
    if (find_port(port_no)) { fail(ErrorPortAlreadyExists); return NULL; }
    if (port_count == MAX_PORTS) { fail(ErrorApiInternalError); return NULL; }
    PortEntry *p = &ports[port_count++];
    memset(p, 0, sizeof(*p));
    p->port_no = port_no;
    p->type = type;
    return p;
}

/* Whether an address and TCP port reach this service: only localhost or 127.x.x.x at its TCP port. */
static BOOL reaches_self(const char *address, uint16_t port)
{
    struct in_addr a;
    if (port != tcp_port)
        return FALSE;
    if (strcmp(address, "localhost") == 0)
        return TRUE;
    return inet_pton(AF_INET, address, &a) == 1 && (ntohl(a.s_addr) >> 24) == 127;
}

static void copy_text(char *dest, size_t size, const char *text)
{
    memset(dest, 0, size);
    strncpy(dest, text, size - 1);
}

uint32_t FtNspkApiInit(LPFNNSPKEVENTS lpfnOnEvent, void *Context)
{
    int free_slot = -1;
    if (!lpfnOnEvent)
        return last_error = ErrorInvalidParameter;
    for (int i = 0; i < MAX_CLIENTS; i++) {
        if (clients[i].callback && clients[i].context == Context)
            return last_error = ErrorAlreadyInitialized;
        if (!clients[i].callback && free_slot < 0)
            free_slot = i;
    }
    if (free_slot < 0)
        return last_error = ErrorApiInternalError;
    clients[free_slot].callback = lpfnOnEvent;
    clients[free_slot].context = Context;
    return last_error = ErrorOk;
}

BOOL FtNspkApiUninit(void *Context)
{
    for (int i = 0; i < MAX_CLIENTS; i++)
        if (clients[i].callback && clients[i].context == Context) {
            clients[i].callback = NULL;
            clients[i].context = NULL;
            return ok();
        }
    return fail(ErrorInvalidParameter);
}

uint32_t FtNspkGetLastError(void) { return last_error; }

BOOL FtNspkGetTcpPort(uint16_t *TcpPort)
{
    *TcpPort = tcp_port;
    return ok();
}

BOOL FtNspkSetTcpPort(uint16_t TcpPort)
{
    if (TcpPort == 0)
        return fail(ErrorInvalidParameter);
    tcp_port = TcpPort;
    fire(EventGeneral, NULL);
    return ok();
}

BOOL FtNspkEnumPhysical(uint32_t *PortsCount)
{
    *PortsCount = physical_count = read_physical(physical);
    return ok();
}

BOOL FtNspkGetPhysical(uint32_t Index, uint32_t *PortNo)
{
    if (Index >= physical_count)
        return fail(ErrorNoMoreItems);
    *PortNo = physical[Index];
    return ok();
}

BOOL FtNspkEnumShared(uint32_t *PortsCount)
{
    *PortsCount = count_ports(FALSE);
    return ok();
}

BOOL FtNspkGetShared(uint32_t Index, uint32_t *PortNo, BOOL *Selrolix)
{
    PortEntry *p = nth_port(Index, FALSE);
    if (!p)
        return fail(ErrorNoMoreItems);
    *Selrolix = p->type == PortTypeVShared;
    *PortNo = p->port_no;
    return ok();
}

BOOL FtNspkEnumConnector(uint32_t *PortsCount)
{
    *PortsCount = count_ports(TRUE);
    return ok();
}

BOOL FtNspkGetConnector(uint32_t Index, uint32_t *PortNo)
{
    PortEntry *p = nth_port(Index, TRUE);
    if (!p)
        return fail(ErrorNoMoreItems);
    *PortNo = p->port_no;
    return ok();
}

BOOL FtNspkSharePhysicalEx(FTNSPKPShared *Port)
{
    PortEntry *p = add_port(Port->unPortNo, PortTypePShared);
    if (!p)
        return FALSE;
    p->p = *Port;
    fire_port(Port->unPortNo, PortTypePShared);
    return ok();
}

/* The defaults of a new FTNSPKPShared: 8 data bits, no parity, one stop bit, hardware flow. */
BOOL FtNspkSharePhysical(uint32_t PortNo)
{
    FTNSPKPShared s = { 0 };
    s.unPortNo = PortNo;
    s.DataBits = 8;
    return FtNspkSharePhysicalEx(&s);
}

BOOL FtNspkShareVirtualEx(FTNSPKVShared *Port)
{
    PortEntry *p = add_port(Port->unPortNo, PortTypeVShared);
    if (!p)
        return FALSE;
    p->v = *Port;
    fire_port(Port->unPortNo, PortTypeVShared);
    return ok();
}

/* The defaults of a new FTNSPKVShared: full handshake, DTR wired to DCD. */
BOOL FtNspkShareVirtual(uint32_t PortNo)
{
    FTNSPKVShared s = { 0 };
    s.unPortNo = PortNo;
    s.bDtrToDcd = TRUE;
    return FtNspkShareVirtualEx(&s);
}

BOOL FtNspkSetConnectorEx(FTNSPKConnector *Port)
{
    if (Port->cRemoteAddress[0] == 0 || Port->unTcpPort == 0)
        return fail(ErrorInvalidParameter);
    PortEntry *p = add_port(Port->unPortNo, PortTypeConnector);
    if (!p)
        return FALSE;
    p->c = *Port;
    p->c.cRemoteAddress[sizeof(p->c.cRemoteAddress) - 1] = 0;
    fire_port(Port->unPortNo, PortTypeConnector);
    return ok();
}

BOOL FtNspkSetConnector(uint32_t PortNo, uint32_t RemotePortNo, const char *RemoteAddress, uint16_t TcpPort)
{
    FTNSPKConnector c = { 0 };
    c.unPortNo = PortNo;
    c.unRemotePortNo = RemotePortNo;
    c.unTcpPort = TcpPort;
    copy_text(c.cRemoteAddress, sizeof(c.cRemoteAddress), RemoteAddress ? RemoteAddress : "");
    return FtNspkSetConnectorEx(&c);
}

BOOL FtNspkRemovePort(uint32_t PortNo)
{
    PortEntry *p = find_port(PortNo);
    if (!p)
        return fail(ErrorNoSuchPort);
    uint32_t type = p->type;
    memmove(p, p + 1, (size_t)(ports + port_count - (p + 1)) * sizeof(PortEntry));
    port_count--;
    fire_port(PortNo, type);
    return ok();
}

BOOL FtNspkRemoveAll(void)
{
    port_count = 0;
    fire(EventGeneral, NULL);
    return ok();
}

BOOL FtNspkEnable(BOOL Enable)
{
    FTNSPK_PROGRAMSTATE s = { Enable != FALSE, FALSE };
    enabled = s.bEnabled;
    fire(EventAppState, &s);
    return ok();
}

BOOL FtNspkIsEnabled(BOOL *Enabled)
{
    *Enabled = enabled;
    return ok();
}

BOOL FtNspkFetch(const char *RemoteAddress, uint16_t TcpPort, uint32_t *PortsCount, uint32_t *RemoteProtoVersion)
{
    if (!RemoteAddress || !*RemoteAddress || TcpPort == 0)
        return fail(ErrorInvalidParameter);
    if (!reaches_self(RemoteAddress, TcpPort))
        return fail(ErrorConnect);
    fetched_count = 0;
    for (PortEntry *p; (p = nth_port(fetched_count, FALSE)) != NULL; fetched_count++) {
        fetched[fetched_count].physical = p->type == PortTypePShared;
        fetched[fetched_count].port = p->port_no;
    }
    *PortsCount = fetched_count;
    *RemoteProtoVersion = API_VERSION;
    return ok();
}

BOOL FtNspkGetFetched(uint32_t Index, uint32_t *PortNo, BOOL *Physical)
{
    if (Index >= fetched_count)
        return fail(ErrorNoMoreItems);
    *PortNo = fetched[Index].port;
    *Physical = fetched[Index].physical;
    return ok();
}

BOOL FtNspkGetPSharedInfo(uint32_t PortNo, FTNSPKPSharedInfo *PortInfo)
{
    PortEntry *p = find_typed(PortNo, PortTypePShared);
    if (!p)
        return fail(ErrorNoSuchPort);
    memset(PortInfo, 0, sizeof(*PortInfo));
    PortInfo->Port = p->p;
    PortInfo->bExists = physical_listed(PortNo);
    PortInfo->bEnabled = enabled;
    PortInfo->State = StateDisconnected;
    return ok();
}

BOOL FtNspkGetVSharedInfo(uint32_t PortNo, FTNSPKVSharedInfo *PortInfo)
{
    PortEntry *p = find_typed(PortNo, PortTypeVShared);
    if (!p)
        return fail(ErrorNoSuchPort);
    memset(PortInfo, 0, sizeof(*PortInfo));
    PortInfo->Port = p->v;
    PortInfo->bExists = TRUE;
    PortInfo->bEnabled = enabled;
    PortInfo->State = StateDisconnected;
    return ok();
}

BOOL FtNspkGetConnectorInfo(uint32_t PortNo, FTNSPKConnectorInfo *PortInfo)
{
    PortEntry *p = find_typed(PortNo, PortTypeConnector);
    if (!p)
        return fail(ErrorNoSuchPort);
    PortEntry *remote = find_port(p->c.unRemotePortNo);
    memset(PortInfo, 0, sizeof(*PortInfo));
    PortInfo->Port = p->c;
    PortInfo->bEnabled = enabled;
    PortInfo->State = reaches_self(p->c.cRemoteAddress, p->c.unTcpPort) && remote && remote->type != PortTypeConnector
        ? StateConnected : StateDisconnected;
    return ok();
}

BOOL FtNspkGetInfo(FTNSPKInfo *lpInfo)
{
    memset(lpInfo, 0, sizeof(*lpInfo));
    copy_text(lpInfo->cVersion, sizeof(lpInfo->cVersion), "1.0 stand-in");
    lpInfo->LicenseType = LicenseDemo;
    lpInfo->unNumberOfLicenses = 1;
    lpInfo->unNumberOfPorts = 0;
    return ok();
}

static BOOL api_version(FTNSPKApiVersion *ver)
{
    ver->lApiVersion = API_VERSION;
    copy_text(ver->cApiVersion, sizeof(ver->cApiVersion), API_VERSION_TEXT);
    return ok();
}

BOOL FtNspkGetApiVersion(FTNSPKApiVersion *ver) { return api_version(ver); }

BOOL FtNspkGetRequiredApiVersion(FTNSPKApiVersion *ver) { return api_version(ver); }

/* No licence server can be had, so every key is refused and the licence stays demo. */
BOOL FtNspkApplyTextKey(const uint16_t *Key, uint32_t *KeyStatus)
{
    if (!Key || !*Key)
        return fail(ErrorInvalidParameter);
    *KeyStatus = LicenseKeyInvalid;
    fire(EventLicense, NULL);
    return ok();
}

/* Writes the message as 8-bit chars, cut to fit Size with its terminator; returns its length. */
uint32_t FtNspkGetErrorMessageW(uint32_t ErrorCode, char *ErrorMessage, uint32_t Size)
{
    for (size_t i = 0; Size > 0 && i < sizeof(messages) / sizeof(messages[0]); i++)
        if (messages[i].code == ErrorCode) {
            size_t length = strlen(messages[i].text);
            if (length > Size - 1)
                length = Size - 1;
            memcpy(ErrorMessage, messages[i].text, length);
            ErrorMessage[length] = 0;
            last_error = ErrorOk;
            return (uint32_t)length;
        }
    last_error = ErrorInvalidParameter;
    return 0;
}
