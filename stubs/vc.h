/* Stand-in for the native adapter libraries AdaptController.dll and AdaptFileSystem.dll and
   the robot controller behind them: one virtual controller held in memory, with the clients
   that connect to it. It is not the real controller software. */
#pragma once

#include <cstdint>
#include <deque>
#include <map>
#include <mutex>
#include <condition_variable>
#include <functional>
#include <string>
#include <vector>
#include "robapi.h"

#define API extern "C" __attribute__((visibility("default")))

/* The managed enums, as the stand-in reads and writes them. */
enum { CT_VC = 2 };
enum { BOOT_SYSTEM = 1 };
enum { RES_RAPID, RES_CFG, RES_MOTION, RES_INFOSTREAM, RES_CONTROLLER, RES_COUNT };
enum { SUB_DATA, SUB_NET, SUB_NETSCAN, SUB_SECONDARY };

struct Option
{
    std::string code, descr;
    std::vector<Option> subs;
};

struct InstalledSystem
{
    std::string name, id, key, serial, product;
    int major, minor, build, revision;
    std::vector<Option> options, additional;
};

struct User
{
    std::string name, password;
    std::vector<std::string> grants;
    std::map<std::string, std::string> applicationGrants;
};

struct Client
{
    bool open = false;
    uint32_t cid = 0;
    std::string registered;  /* the user whose password RegisterClient checked */
    std::string user;        /* the user logged on */
    std::string lastError;
    int privilege = 0;       /* ManualModePrivileges granted to this client */
};

struct Sub
{
    int type;
    std::string name, args;  /* data subscriptions */
    uint32_t opCode;         /* net subscriptions */
};

struct Msg
{
    int sub;
    std::string data;
    int status;
    long long time;
};

struct Channel
{
    bool open = false;
    uint32_t cid = 0;
    int nextSub = 1;
    std::map<int, Sub> subs;
    std::deque<Msg> queue;
};

struct VirtualController
{
    VirtualController();  /* a controller as it comes from the factory */
    std::recursive_mutex m;
    std::condition_variable_any cv;
    std::vector<Client> clients;
    std::vector<Channel> channels;
    std::string lastErrorGeneral;
    uint32_t netId = 1;
    std::vector<User> users;
    std::vector<InstalledSystem> systems;
    int selected = 0;             /* index into systems, -1 when none is selected */
    int master[RES_COUNT] = { -1, -1, -1, -1, -1 };  /* client that holds each resource */
    std::string state = "STAND_BY";
    std::string name = "VC-Cell", id = "VC-0001";
    long long clockOffsetMs = 0;  /* the controller's clock less the host's */
    std::string timeZone = "Europe/Stockholm", timeServer = "";
    std::string ipAddress = "192.168.125.1", ipMask = "255.255.255.0", ipGateway = "0.0.0.0";
    std::string mac = "00:0C:29:4A:7B:10";
    int ipMethod = 2;             /* IPMethod: 1 fixed, 2 DHCP */
    std::string language = "en";
    long long loadedAtMs = 0;     /* when the files that a setting loads are in place */
    int mode = 0;                 /* OperatingModeType, Auto */
    int lockState = 3;            /* OperatingModeLockStateType, UnLocked */
    uint32_t pin = 0;
    int cycle = 0;                /* ExecutionCycle, Once */
    int speed = 100;
    int collision = 1;            /* CollisionDetectState, Init */
    struct { bool valid; uint32_t uid; std::string user, location, application; int privilege; } pending = {};
    bool backupRunning = false;
    std::string inbox = "empty";
    bool inboxChecked = false;
    struct PscUnit { int id, status, callStatus; };
    std::vector<PscUnit> pscUnits = { { 1, 9, 0 }, { 2, 1, 0 } };
};

extern VirtualController vc;
typedef std::lock_guard<std::recursive_mutex> Lock;

/* Strings: UTF-16 in and out, UTF-8 inside; every string handed out is malloc'ed. */
std::string from16(const char16_t *s);
char16_t *dup16(const std::string &s);

/* Returns code after recording text as the client's (or the general) last error. */
int fail(int client, int code, const std::string &text);
/* The open client behind a handle, or null. */
Client *client_at(int client);
/* Returns from an entry point when the handle names no open client. */
#define CLIENT_OR_FAIL(client) \
    if (!client_at(client)) \
        return fail(client, RC_INVALID_PARAMETERS, "The client is not connected.")
/* The user record of a name, or null. */
User *find_user(const std::string &name);
/* Whether the user logged on at the client holds the grant. */
bool has_grant(int client, const std::string &grant);
/* The selected system, or null. */
InstalledSystem *selected_system();
/* Milliseconds since 1970 on the controller's clock. */
long long vc_now_ms();
/* Sends data to every subscription on the named data value whose arguments match. */
void post_data(const std::string &name, const std::string &args, const std::string &data);
/* Sends an event to every network subscription of that type and operation code. */
void post_net(int type, uint32_t opCode, const std::string &data, int status);

/* A named command of the command channel: it answers with its reply text and a positive value,
   or fails with a negative code and the error text as its reply. */
typedef std::function<int(int client, const std::string &args, std::string &reply)> Command;
std::map<std::string, Command> &commands(bool set);
struct CommandEntry
{
    CommandEntry(bool set, const char *name, Command command) { commands(set)[name] = command; }
};
/* The value after "-tag " in an argument text, unquoted; empty when the tag is missing. */
std::string tag_value(const std::string &args, const std::string &tag);
/* The text of the SafetyModeStatus data value. */
std::string safety_mode_text();
/* The data value's current text, where it has one. */
bool current_value(const std::string &name, const std::string &args, std::string &value);
/* Releases every mastership the client holds. */
void release_all(int client);
