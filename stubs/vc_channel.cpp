/* Stand-in for the robot controller (see vc.h): the event channel and the named commands that
   the library's EventServer and CmdServer use. */
#include "vc.h"
#include <chrono>

static Channel *channel_at(int channel)
{
    if (channel < 0 || channel >= (int)vc.channels.size() || !vc.channels[channel].open)
        return nullptr;
    return &vc.channels[channel];
}

static int client_of(uint32_t cid)
{
    for (size_t i = 0; i < vc.clients.size(); i++)
        if (vc.clients[i].open && cid != 0 && vc.clients[i].cid == cid)
            return (int)i;
    return -1;
}

static void push(Channel &ch, int sub, const std::string &data, int status)
{
    ch.queue.push_back(Msg { sub, data, status, vc_now_ms() });
    vc.cv.notify_all();
}

static const char *data_names[] = { "State", "Mode", "SafetyModeStatus", "SysEnergyStateSub", "SpeedAdjust",
    "CurrentMasterUid", "RMMPRequest", "BackupSub", "SystemDiagnostics" };

API int EventChannelOpen(uint32_t cid)
{
    Lock l(vc.m);
    if (client_of(cid) < 0)
        return fail(-1, RC_ACCESS_DENIED, "The client is not registered.");
    Channel ch;
    ch.open = true;
    ch.cid = cid;
    vc.channels.push_back(ch);
    return (int)vc.channels.size() - 1;
}

API void EventChannelClose(int channel)
{
    Lock l(vc.m);
    Channel *ch = channel_at(channel);
    if (ch)
        *ch = Channel();
    vc.cv.notify_all();
}

API int EventSubscribe(int channel, const char16_t *name, const char16_t *args, int sendCurrent)
{
    Lock l(vc.m);
    Channel *ch = channel_at(channel);
    std::string n = from16(name), a = from16(args);
    bool known = false;
    for (const char *d : data_names)
        known = known || n == d;
    if (!ch || !known)
        return fail(-1, RC_INVALID_PARAMETERS, "No data value '" + n + "' to subscribe to.");
    int id = ch->nextSub++;
    ch->subs[id] = Sub { SUB_DATA, n, a, 0 };
    std::string value;
    if (sendCurrent && current_value(n, a, value))
        push(*ch, id, value, 0);
    return id;
}

API int EventSubscribeNet(int channel, int type, uint32_t opCode, int sendCurrent)
{
    Lock l(vc.m);
    Channel *ch = channel_at(channel);
    if (!ch || type == SUB_DATA)
        return fail(-1, RC_INVALID_PARAMETERS, "Not a network subscription.");
    int id = ch->nextSub++;
    ch->subs[id] = Sub { type, "", "", opCode };
    return id;
}

API int EventUnsubscribe(int channel, int sub)
{
    Lock l(vc.m);
    Channel *ch = channel_at(channel);
    if (!ch || !ch->subs.erase(sub))
        return fail(-1, RC_INVALID_PARAMETERS, "No such subscription.");
    for (auto it = ch->queue.begin(); it != ch->queue.end();)
        it = it->sub == sub ? ch->queue.erase(it) : it + 1;
    return RC_OK;
}

API int EventWait(int channel, int timeout, int *sub, char16_t **data, int *status, long long *time)
{
    std::unique_lock<std::recursive_mutex> l(vc.m);
    auto ready = [&]() { Channel *ch = channel_at(channel); return !ch || !ch->queue.empty(); };
    if (!vc.cv.wait_for(l, std::chrono::milliseconds(timeout), ready))
        return 0;
    Channel *ch = channel_at(channel);
    if (!ch)
        return -1;
    Msg m = ch->queue.front();
    ch->queue.pop_front();
    *sub = m.sub;
    *data = dup16(m.data);
    *status = m.status;
    *time = m.time;
    return 1;
}

void post_data(const std::string &name, const std::string &args, const std::string &data)
{
    Lock l(vc.m);
    for (Channel &ch : vc.channels)
        for (auto &s : ch.subs)
            if (ch.open && s.second.type == SUB_DATA && s.second.name == name && s.second.args == args)
                push(ch, s.first, data, 0);
}

void post_net(int type, uint32_t opCode, const std::string &data, int status)
{
    Lock l(vc.m);
    for (Channel &ch : vc.channels)
        for (auto &s : ch.subs)
            if (ch.open && s.second.type == type && s.second.opCode == opCode)
                push(ch, s.first, data, status);
}

std::map<std::string, Command> &commands(bool set)
{
    static std::map<std::string, Command> get, put;
    return set ? put : get;
}

std::string tag_value(const std::string &args, const std::string &tag)
{
    size_t p = args.find("-" + tag + " ");
    if (p == std::string::npos)
        return std::string();
    p += tag.size() + 2;
    if (p < args.size() && args[p] == '"')
        return args.substr(p + 1, args.find('"', p + 1) - p - 1);
    return args.substr(p, args.find(' ', p) - p);
}

static CommandEntry versionName(false, "VersionName", [](int, const std::string &, std::string &reply) {
    InstalledSystem *s = selected_system();
    reply = "-ver " + (s ? std::to_string(s->major) + "." + std::to_string(s->minor) + "." + std::to_string(s->build) : "");
    return 1;
});

static int run_command(std::map<std::string, Command> &table, uint32_t cid, const char16_t *command,
    const char16_t *args, char16_t **reply, bool needsClient)
{
    Lock l(vc.m);
    int client = client_of(cid);
    std::string name = from16(command), text;
    auto it = table.find(name);
    int res;
    if (it == table.end())
        res = fail(client, RC_INVALID_PARAMETERS, text = "Unknown command '" + name + "'.");
    else if (needsClient && client < 0)
        res = fail(client, RC_ACCESS_DENIED, text = "The client is not registered.");
    else
    {
        res = it->second(client, from16(args), text);
        if (res < 0)
            fail(client, res, text);
    }
    *reply = dup16(text);
    return res;
}

API int CommandGet(uint32_t cid, const char16_t *command, const char16_t *args, char16_t **reply)
{
    return run_command(commands(false), cid, command, args, reply, false);
}

API int CommandSet(uint32_t cid, const char16_t *command, const char16_t *args, char16_t **reply)
{
    return run_command(commands(true), cid, command, args, reply, true);
}
