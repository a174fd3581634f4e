/* Stand-in for the robot controller (see vc.h): operating mode and its lock, controller state,
   speed, mastership, manual mode privileges, restart, and the current value of each data value
   that the event channel sends. */
#include "vc.h"
#include <chrono>
#include <cstdlib>
#include <cstring>
#include <thread>
#include <errno.h>
#include <unistd.h>

enum { MODE_AUTO, MODE_INIT, MODE_MANUAL_REDUCED, MODE_MANUAL_FULL, MODE_AUTO_CHANGE, MODE_MANUAL_FULL_CHANGE };
enum { LOCK_LOCKED = 2, LOCK_UNLOCKED = 3, LOCK_PERMANENT = 4 };
enum { STATE_INIT, STATE_MOTORS_OFF, STATE_MOTORS_ON };
enum { ACK_AUTO, ACK_MANUAL_FULL, ACK_COLLISION };
enum { COND_CALL_CHAIN = 3, COND_SPEED_OVERRIDE = 4, COND_RUN_MODE = 5 };
enum { CONFIG_RESET = 1, CONFIG_KEEP = 2 };
enum { PRIV_NONE, PRIV_MODIFY, PRIV_EXECUTE };
static const char *domains[] = { "RAPID", "CFG", "MOTION" };
static const char *privilege_names[] = { "none", "modify", "execute" };

static bool manual(int mode)
{
    return mode == MODE_MANUAL_REDUCED || mode == MODE_MANUAL_FULL || mode == MODE_MANUAL_FULL_CHANGE;
}

/* The auto conditions: what would change or stop when the controller goes to auto. */
static std::vector<int> auto_conditions()
{
    std::vector<int> c;
    if (vc.speed < 100)
        c.insert(c.end(), { COND_SPEED_OVERRIDE, CONFIG_RESET });
    if (vc.cycle == 0)
        c.insert(c.end(), { COND_RUN_MODE, CONFIG_KEEP });
    return c;
}

static std::string mode_text()
{
    std::string t = "-mode " + std::to_string(vc.mode) + " -cycle " + std::to_string(vc.cycle) + " -cond ";
    std::vector<int> c = auto_conditions();
    for (size_t i = 0; i < c.size(); i += 2)
        t += (i ? "," : "") + std::to_string(c[i]) + ":" + std::to_string(c[i + 1]);
    return t;
}

static std::string master_text(int resource)
{
    int holder = vc.master[resource];
    if (holder < 0)
        return "-Status NoMaster";
    return "-Status HeldRemote -Uid " + std::to_string(vc.clients[holder].cid);
}

static std::string location()
{
    char host[256] = "";
    gethostname(host, sizeof host - 1);
    return host;
}

bool current_value(const std::string &name, const std::string &args, std::string &value)
{
    if (name == "State")
        value = vc.state;
    else if (name == "Mode")
        value = mode_text();
    else if (name == "SpeedAdjust")
        value = std::to_string(vc.speed);
    else if (name == "SafetyModeStatus")
        value = safety_mode_text();
    else if (name == "SysEnergyStateSub")
        value = "-state NotPaused";
    else if (name == "CurrentMasterUid")
    {
        for (int r = RES_RAPID; r <= RES_MOTION; r++)
            if (args == std::string("-Domain ") + domains[r])
                value = master_text(r);
        return !value.empty();
    }
    else
        return false;
    return true;
}

static void set_mode(int mode)
{
    vc.mode = mode;
    post_data("Mode", "", mode_text());
}

static void set_master(int resource, int client)
{
    vc.master[resource] = client;
    if (resource <= RES_MOTION)
        post_data("CurrentMasterUid", std::string("-Domain ") + domains[resource], master_text(resource));
}

static void set_state(const char *state)
{
    vc.state = state;
    post_data("State", "", state);
}

/* Called under the lock when a client goes away or logs off. */
void release_all(int client)
{
    for (int r = 0; r < RES_COUNT; r++)
        if (vc.master[r] == client)
            set_master(r, -1);
}

API int GetMode(int client, int *mode)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *mode = vc.mode;
    return RC_OK;
}

static void write_conditions(const std::vector<int> &c, void **conditions, int *count, int *size)
{
    *count = (int)c.size() / 2;
    *size = 2 * sizeof(int);
    *conditions = nullptr;
    if (*count)
    {
        *conditions = malloc(c.size() * sizeof(int));
        memcpy(*conditions, c.data(), c.size() * sizeof(int));
    }
}

API int GetMode2(int client, int *mode, void **conditions, int *count, int *size, int *cycle)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *mode = vc.mode;
    *cycle = vc.cycle;
    write_conditions(auto_conditions(), conditions, count, size);
    return RC_OK;
}

API void FreeAutoConditions(void *conditions)
{
    free(conditions);
}

/* Reads back the text of a Mode event. */
API int UnpackOperationMode2(int client, const char16_t *msg, int length, int *mode, void **conditions, int *count,
    int *size, int *cycle)
{
    std::string t = from16(msg), cond = tag_value(t, "cond") + ",";
    if (tag_value(t, "mode").empty())
        return fail(client, RC_INVALID_PARAMETERS, "Not a mode message: " + t);
    *mode = atoi(tag_value(t, "mode").c_str());
    *cycle = atoi(tag_value(t, "cycle").c_str());
    std::vector<int> c;
    for (size_t p = 0, q; (q = cond.find(',', p)) != std::string::npos; p = q + 1)
        if (q > p)
        {
            std::string one = cond.substr(p, q - p);
            c.insert(c.end(), { atoi(one.c_str()), atoi(one.substr(one.find(':') + 1).c_str()) });
        }
    write_conditions(c, conditions, count, size);
    return RC_OK;
}

API int SetOperationMode(int client, int mode)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (vc.lockState != LOCK_UNLOCKED)
        return fail(client, RC_ACCESS_DENIED, "The operating mode is locked with a pin code.");
    if (mode == MODE_AUTO && vc.mode != MODE_AUTO)
        set_mode(MODE_AUTO_CHANGE);
    else if (mode == MODE_MANUAL_FULL && vc.mode != MODE_MANUAL_FULL)
        set_mode(MODE_MANUAL_FULL_CHANGE);
    else if (mode == MODE_MANUAL_REDUCED)
        set_mode(mode);
    else if (mode != MODE_AUTO && mode != MODE_MANUAL_FULL)
        return fail(client, RC_INVALID_PARAMETERS, "The mode cannot be set.");
    return RC_OK;
}

API int Acknowledge(int client, int what)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (what == ACK_AUTO)
    {
        if (vc.mode != MODE_AUTO_CHANGE)
            return fail(client, RC_NOT_IN_AUTO_MODE, "No change to auto mode waits for acknowledgement.");
        set_mode(MODE_AUTO);
    }
    else if (what == ACK_MANUAL_FULL)
    {
        if (vc.mode != MODE_MANUAL_FULL_CHANGE)
            return fail(client, RC_NOT_IN_MANUAL_MODE, "No change to manual full speed waits for acknowledgement.");
        set_mode(MODE_MANUAL_FULL);
    }
    else if (what == ACK_COLLISION)
        vc.collision = 1;
    else
        return fail(client, RC_INVALID_PARAMETERS, "Nothing of that kind to acknowledge.");
    return RC_OK;
}

API int GetLockState(int client, int *state)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *state = vc.lockState;
    return RC_OK;
}

API int LockOPModePinCode2(int client, uint32_t pin, int permanent)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (vc.lockState != LOCK_UNLOCKED)
        return fail(client, RC_ACCESS_DENIED, "The operating mode is already locked.");
    vc.pin = pin;
    vc.lockState = permanent ? LOCK_PERMANENT : LOCK_LOCKED;
    return RC_OK;
}

API int LockOPModePinCode(int client, uint32_t pin)
{
    return LockOPModePinCode2(client, pin, 0);
}

API int UnlockOPModePinCode(int client, uint32_t pin)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (vc.lockState == LOCK_UNLOCKED || vc.pin != pin)
        return fail(client, RC_ACCESS_DENIED, "The pin code does not unlock the operating mode.");
    vc.lockState = LOCK_UNLOCKED;
    return RC_OK;
}

API int GetState(int client, int *state)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *state = vc.state == "INIT" ? STATE_INIT : vc.state == "RUN" ? STATE_MOTORS_ON : STATE_MOTORS_OFF;
    return RC_OK;
}

API int SetControllerStateKeyLess(int client, int state)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (vc.state == "INIT")
        return fail(client, RC_NOT_ALLOWED_WHILE_SYSTEM_STARTING, "The controller is starting.");
    if (state != STATE_MOTORS_ON && state != STATE_MOTORS_OFF)
        return fail(client, RC_INVALID_PARAMETERS, "Only motors on and motors off can be set.");
    set_state(state == STATE_MOTORS_ON ? "RUN" : "STAND_BY");
    return RC_OK;
}

/* With the key: motors on from a client needs auto mode. */
API int SetControllerState(int client, int state)
{
    Lock l(vc.m);
    if (state == STATE_MOTORS_ON && vc.mode != MODE_AUTO)
        return fail(client, RC_NOT_IN_AUTO_MODE, "Motors on from a client needs auto mode.");
    return SetControllerStateKeyLess(client, state);
}

API int GetEnergyState(int client, int *state)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *state = 1;
    return RC_OK;
}

API int GetSpeedRatio(int client, int *ratio)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *ratio = vc.speed;
    return RC_OK;
}

API int SetSpeedRatio(int client, int ratio)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (ratio < 0 || ratio > 100)
        return fail(client, RC_INVALID_PARAMETERS, "The speed ratio is outside 0-100.");
    vc.speed = ratio;
    post_data("SpeedAdjust", "", std::to_string(ratio));
    return RC_OK;
}

API int GetCollisionDetectState(int client, int *state)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *state = vc.collision;
    return RC_OK;
}

static std::string quoted(const std::string &s)
{
    return "\"" + s + "\"";
}

API int RequestMaster(int client, int resource)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c || resource < 0 || resource >= RES_COUNT)
        return fail(client, RC_INVALID_PARAMETERS, "Unknown client or resource.");
    if (c->user.empty())
        return fail(client, RC_ACCESS_DENIED, "No user is logged on.");
    if (vc.master[resource] == client)
        return fail(client, RC_ALREADY_HAVE_MASTERSHIP, "The client already holds the mastership.");
    if (vc.master[resource] >= 0)
        return fail(client, RC_MASTERSHIP_RESOURCE_ALREADY_CONTROLLED, "Another client holds the mastership.");
    set_master(resource, client);
    if (manual(vc.mode) && c->privilege == PRIV_NONE)
    {
        vc.pending = { true, c->cid, c->user, location(), program_invocation_short_name, PRIV_MODIFY };
        post_data("RMMPRequest", "", "-Req modify -Uid " + std::to_string(c->cid) + " -alias " + quoted(c->user) +
            " -loc " + quoted(vc.pending.location) + " -app " + quoted(vc.pending.application));
    }
    return RC_OK;
}

API int ReleaseMaster(int client, int resource, int forced)
{
    Lock l(vc.m);
    if (!client_at(client) || resource < 0 || resource >= RES_COUNT)
        return fail(client, RC_INVALID_PARAMETERS, "Unknown client or resource.");
    if (vc.master[resource] != client && !forced)
        return fail(client, RC_NOT_MASTER, "The client does not hold the mastership.");
    if (vc.master[resource] >= 0)
        set_master(resource, -1);
    return RC_OK;
}

API int GetCurrentMaster(int client, int resource, int *status, char16_t **user, char16_t **loc, char16_t **app, int *me)
{
    Lock l(vc.m);
    if (!client_at(client) || resource < 0 || resource >= RES_COUNT)
        return fail(client, RC_INVALID_PARAMETERS, "Unknown client or resource.");
    int holder = vc.master[resource];
    *user = *loc = *app = nullptr;
    *status = holder < 0 ? 0 : 1;
    *me = holder == client;
    if (holder >= 0)
    {
        *user = dup16(vc.clients[holder].user);
        *loc = dup16(location());
        *app = dup16(program_invocation_short_name);
    }
    return RC_OK;
}

API int GrantManualPrivileges(int client, int uid, int privilege)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    Client *target = nullptr;
    for (Client &c : vc.clients)
        if (c.open && (int)c.cid == uid)
            target = &c;
    if (!target || privilege < PRIV_NONE || privilege > PRIV_EXECUTE)
        return fail(client, RC_INVALID_PARAMETERS, "No client with that user id, or no such privilege.");
    target->privilege = privilege;
    if (vc.pending.uid == (uint32_t)uid)
        vc.pending.valid = false;
    post_data("RMMPRequest", "", std::string("-State ") + privilege_names[privilege] + " -Uid " + std::to_string(uid) +
        " -alias " + quoted(target->user) + " -loc " + quoted(location()) + " -app " + quoted(program_invocation_short_name));
    return RC_OK;
}

API int GetPendingRMMPRequest(int client, char16_t **user, char16_t **loc, char16_t **app, int *uid, int *privilege)
{
    Lock l(vc.m);
    *user = *loc = *app = nullptr;
    CLIENT_OR_FAIL(client);
    if (vc.pending.valid)
    {
        *user = dup16(vc.pending.user);
        *loc = dup16(vc.pending.location);
        *app = dup16(vc.pending.application);
        *uid = (int)vc.pending.uid;
        *privilege = vc.pending.privilege;
    }
    return RC_OK;
}

static const int InitMs = 1000;

/* The controller goes through INIT and back: its clients' users are logged off and the
   connection is announced as lost and then back. */
static void restart()
{
    {
        Lock l(vc.m);
        set_state("INIT");
        for (size_t i = 0; i < vc.clients.size(); i++)
        {
            release_all((int)i);
            vc.clients[i].user.clear();
        }
        post_net(SUB_SECONDARY, 13, "", RC_ADAPTDEAD);
        post_net(SUB_NETSCAN, 0, std::to_string(vc.netId) + ";2;4", 0);
    }
    std::this_thread::sleep_for(std::chrono::milliseconds(InitMs));
    Lock l(vc.m);
    set_state("STAND_BY");
    post_net(SUB_SECONDARY, 13, "", 0);
    post_net(SUB_NETSCAN, 0, std::to_string(vc.netId) + ";1;0", 0);
}

API int Restart(int client, int mode)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    if (mode < 0 || mode > 6)
        return fail(client, RC_INVALID_RESTART_MODE, "Unknown restart mode.");
    if (!has_grant(client, "UAS_REMOTE_WARMSTART"))
        return fail(client, RC_REMOTE_NOT_ENABLED, "The user may not restart the controller.");
    if (vc.state == "INIT")
        return fail(client, RC_RESTART_FAILED, "The controller is already restarting.");
    std::thread(restart).detach();
    return RC_OK;
}
