/* Stand-in for the robot controller (see vc.h): factory data, connections, users and grants. */
#include "vc.h"
#include <chrono>
#include <codecvt>
#include <cstdlib>
#include <cstring>
#include <locale>

static std::vector<User> factory_users()
{
    return {
        { "Default User", "<default-password>",
          { "UAS_BACKUP", "UAS_FTP_READ", "UAS_RAPID_EXECUTE", "UAS_SPEED_DECREASE" },
          { { "UAS_APP_OPERATOR_VIEW", "read" } } },
        { "Admin", "robotics",
          { "UAS_UAS_ADMINISTRATION", "UAS_CFG_WRITE", "UAS_BACKUP", "UAS_RESTORE", "UAS_FTP_READ", "UAS_FTP_WRITE",
            "UAS_CONTROLLER_PROPERTIES_WRITE", "UAS_REMOTE_WARMSTART", "UAS_RAPID_EXECUTE", "UAS_SPEED_DECREASE",
            "UAS_SYSTEM_ADMINISTRATION", "UAS_SAFETY_CONFIG" },
          { { "UAS_APP_OPERATOR_VIEW", "full" }, { "UAS_APP_PROGRAMMING", "write" } } },
    };
}

static std::vector<InstalledSystem> factory_systems()
{
    return {
        { "Cell_1", "7E3C10A2-4B1D-4C7E-9F21-0A5B6C7D8E01", "VC-KEY-1001-2002", "VC-10042", "ControllerSoftware",
          6, 15, 2, 7,
          { { "RW-LANG", "English", { { "RW-LANG-DE", "German", {} } } },
            { "SOSAF", "Soft safety", { { "SOSAF-ZONE", "Zone supervision", { { "SOSAF-ZONE-TOOL", "Tool zones", {} } } },
                                        { "SOSAF-SPEED", "Speed supervision", {} } } },
            { "DRV-1", "Drive module 1", {} } },
          { { "EXT-WELD", "Arc welding", {} } } },
        { "Cell_2", "2B9D44F0-17A3-4E55-8C6A-3F0E1D2C3B02", "VC-KEY-3003-4004", "VC-20077", "ControllerSoftware",
          6, 14, 0, 3,
          { { "RW-LANG", "English", {} }, { "DRV-1", "Drive module 1", {} } },
          {} },
        { "Cell_3", "C4F1A9E2-6D30-4B8F-A1C7-5E2D9B0F3A03", "VC-KEY-5005-6006", "VC-30015", "ControllerSoftware",
          6, 13, 1, 0,
          { { "RW-LANG", "English", {} } },
          {} },
    };
}

VirtualController::VirtualController() : users(factory_users()), systems(factory_systems())
{
}

VirtualController vc;

std::string from16(const char16_t *s)
{
    if (!s)
        return std::string();
    std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> conv;
    return conv.to_bytes(s);
}

char16_t *dup16(const std::string &s)
{
    std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> conv;
    std::u16string u = conv.from_bytes(s);
    char16_t *p = (char16_t *)malloc((u.size() + 1) * sizeof(char16_t));
    memcpy(p, u.c_str(), (u.size() + 1) * sizeof(char16_t));
    return p;
}

int fail(int client, int code, const std::string &text)
{
    Client *c = client_at(client);
    if (c)
        c->lastError = text;
    vc.lastErrorGeneral = text;
    return code;
}

Client *client_at(int client)
{
    if (client < 0 || client >= (int)vc.clients.size() || !vc.clients[client].open)
        return nullptr;
    return &vc.clients[client];
}

User *find_user(const std::string &name)
{
    for (User &u : vc.users)
        if (u.name == name)
            return &u;
    return nullptr;
}

bool has_grant(int client, const std::string &grant)
{
    Client *c = client_at(client);
    User *u = c ? find_user(c->user) : nullptr;
    if (!u)
        return false;
    for (const std::string &g : u->grants)
        if (g == grant)
            return true;
    return false;
}

InstalledSystem *selected_system()
{
    return vc.selected >= 0 ? &vc.systems[vc.selected] : nullptr;
}

long long vc_now_ms()
{
    return std::chrono::duration_cast<std::chrono::milliseconds>(
        std::chrono::system_clock::now().time_since_epoch()).count() + vc.clockOffsetMs;
}

static int connect_client(int *client, uint32_t *netId, int *type, int *level)
{
    Client c;
    c.open = true;
    vc.clients.push_back(c);
    *client = (int)vc.clients.size() - 1;
    *netId = vc.netId;
    *type = CT_VC;
    *level = BOOT_SYSTEM;
    return RC_OK;
}

/* This controller answers at "/", the local controller, and at "/" + a system's id. */
API int Connect(const char16_t *url, int *client, uint32_t *netId, int *type, int *level)
{
    Lock l(vc.m);
    std::string u = from16(url);
    bool known = u == "/";
    for (const InstalledSystem &s : vc.systems)
        known = known || u == "/" + s.id;
    if (!known)
        return fail(-1, RC_INVALID_PARAMETERS, "No controller answers at '" + u + "'.");
    return connect_client(client, netId, type, level);
}

API int ReConnect(const char *url, int *client, uint32_t *netId, int *type, int *level)
{
    Lock l(vc.m);
    if (!client_at(*client))
        return connect_client(client, netId, type, level);
    *netId = vc.netId;
    *type = CT_VC;
    *level = BOOT_SYSTEM;
    return RC_OK;
}

API void Disconnect(int client)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c)
        return;
    release_all(client);
    *c = Client();
}

API int GetLastErrorInfo(int client, char16_t **text)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c || c->lastError.empty())
        return RC_INVALID_PARAMETERS;
    *text = dup16(c->lastError);
    return RC_OK;
}

API int GetLastErrorInfoGeneral(char16_t **text)
{
    Lock l(vc.m);
    if (vc.lastErrorGeneral.empty())
        return RC_INVALID_PARAMETERS;
    *text = dup16(vc.lastErrorGeneral);
    return RC_OK;
}

API void FreeString(void *s)
{
    free(s);
}

API int RegisterClient(int client, const char16_t *user, const char16_t *password, uint32_t *cid)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c)
        return fail(client, RC_INVALID_PARAMETERS, "The client is not connected.");
    std::string name = from16(user);
    User *u = find_user(name);
    if (!u)
        return fail(client, RC_UNKNOWN_USER, "The user '" + name + "' is not known.");
    if (u->password != from16(password))
        return fail(client, RC_INVALID_PASSWORD, "The password of '" + name + "' is wrong.");
    c->registered = name;
    if (c->cid == 0)
        c->cid = 1000 + (uint32_t)client;
    *cid = c->cid;
    return RC_OK;
}

API int GetSystemId(int client, char16_t **id)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    if (!client_at(client) || !s)
        return fail(client, RC_NO_SYSTEM_LOADED, "No system is loaded.");
    *id = dup16(s->id);
    return RC_OK;
}

API int Logon(int client, const char16_t *user)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c)
        return fail(client, RC_INVALID_PARAMETERS, "The client is not connected.");
    std::string name = from16(user);
    if (!c->user.empty())
        return fail(client, RC_ALREADY_LOGGED_ON, "'" + c->user + "' is already logged on.");
    if (!find_user(name))
        return fail(client, RC_UNKNOWN_USER, "The user '" + name + "' is not known.");
    if (c->registered != name)
        return fail(client, RC_INVALID_PASSWORD, "No password was given for '" + name + "'.");
    c->user = name;
    return RC_OK;
}

API int Logoff(int client)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c || c->user.empty())
        return fail(client, RC_NOT_LOGGED_ON, "No user is logged on.");
    c->user.clear();
    c->privilege = 0;
    return RC_OK;
}

API int GetCurrentUser(int client, char16_t **user)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    if (!c)
        return fail(client, RC_INVALID_PARAMETERS, "The client is not connected.");
    *user = c->user.empty() ? nullptr : dup16(c->user);
    return RC_OK;
}

API int GetUserList(int client, char16_t **xml)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    std::string s = "<Users>";
    for (const User &u : vc.users)
        s += "<User name=\"" + u.name + "\"/>";
    *xml = dup16(s + "</Users>");
    return RC_OK;
}

API int GetUserGrants(int client, char16_t **xml)
{
    Lock l(vc.m);
    Client *c = client_at(client);
    User *u = c ? find_user(c->user) : nullptr;
    if (!u)
        return fail(client, RC_NOT_LOGGED_ON, "No user is logged on.");
    std::string s = "<Grants>";
    for (const std::string &g : u->grants)
        s += "<Grant name=\"" + g + "\"/>";
    for (const auto &a : u->applicationGrants)
        s += "<ApplicationGrant key=\"" + a.first + "\" value=\"" + a.second + "\"/>";
    *xml = dup16(s + "</Grants>");
    return RC_OK;
}

static bool has_option(const std::vector<Option> &options, const std::string &name)
{
    for (const Option &o : options)
        if (o.code == name || o.descr == name || has_option(o.subs, name))
            return true;
    return false;
}

API int IsOptionPresent(int client, const char16_t *option, int *present)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    if (!client_at(client) || !s)
        return fail(client, RC_NO_SYSTEM_LOADED, "No system is loaded.");
    std::string name = from16(option);
    *present = has_option(s->options, name) || has_option(s->additional, name);
    return RC_OK;
}
