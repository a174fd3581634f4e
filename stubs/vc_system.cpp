/* Stand-in for the robot controller (see vc.h): identity, installed systems, version data, time,
   network and language. */
#include "vc.h"
#include <chrono>
#include <ctime>
#include <thread>

static const char *product_versions[][2] = { { "ControllerSoftware", nullptr }, { "SafetyController", "2.1.0" },
    { "DriveSystem", "4.3.1" } };
static const char *languages[] = { "en", "de", "fr", "sv", "zh" };
static const char *env_variables[] = { "HOME", "TEMP", "BACKUP", "SYSTEM", "RELEASE" };

static std::string version(const InstalledSystem &s)
{
    return std::to_string(s.major) + "." + std::to_string(s.minor) + "." + std::to_string(s.build);
}

static InstalledSystem *find_system(const std::string &name)
{
    for (InstalledSystem &s : vc.systems)
        if (s.name == name)
            return &s;
    return nullptr;
}

static int get_string(int client, const std::string &value, char16_t **out)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *out = dup16(value);
    return RC_OK;
}

static int set_property(int client, std::string &property, const char16_t *value)
{
    Lock l(vc.m);
    std::string v = from16(value);
    if (!client_at(client) || v.empty())
        return fail(client, RC_INVALID_PARAMETERS, "The value is empty.");
    if (!has_grant(client, "UAS_CONTROLLER_PROPERTIES_WRITE"))
        return fail(client, RC_NO_PERMISSION, "The user may not change the controller's properties.");
    property = v;
    return RC_OK;
}

API int GetName(int client, char16_t **name) { return get_string(client, vc.name, name); }
API int SetName(int client, const char16_t *name) { return set_property(client, vc.name, name); }
API int GetID(int client, char16_t **id) { return get_string(client, vc.id, id); }
API int SetID(int client, const char16_t *id) { return set_property(client, vc.id, id); }

static std::string system_path(const InstalledSystem &s) { return "/hd0a/" + s.name; }
static std::string release_path(const InstalledSystem &s) { return "/hd0a/" + s.product + "_" + version(s); }

API int GetSystemName(int client, char16_t **name)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    if (!client_at(client) || !s)
        return fail(client, RC_NO_SYSTEM_LOADED, "No system is loaded.");
    *name = dup16(s->name);
    return RC_OK;
}

API int GetSystemPath(int client, char16_t **sysPath, char16_t **relPath)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    if (!client_at(client) || !s)
        return fail(client, RC_NO_SYSTEM_LOADED, "No system is loaded.");
    *sysPath = dup16(system_path(*s));
    *relPath = dup16(release_path(*s));
    return RC_OK;
}

API int GetEnvVariable(int client, const char16_t *name, char16_t **value)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    if (!client_at(client) || !s)
        return fail(client, RC_NO_SYSTEM_LOADED, "No system is loaded.");
    std::string n = from16(name);
    for (const char *e : env_variables)
        if (n == e)
        {
            *value = dup16(n == "RELEASE" ? release_path(*s) : n == "SYSTEM" ? system_path(*s) : system_path(*s) + "/" + n);
            return RC_OK;
        }
    return fail(client, RC_INVALID_PARAMETERS, "No environment variable '" + n + "'.");
}

static std::string options_xml(const std::vector<Option> &options, const std::string &element)
{
    std::string x;
    for (const Option &o : options)
        x += "<" + element + " descr=\"" + o.descr + "\">" + options_xml(o.subs, "SubOption") + "</" + element + ">";
    return x;
}

static std::string version_xml(const InstalledSystem &s, int info)
{
    if (info == 0)
        return "<System name=\"" + s.name + "\"><Id>" + s.id + "</Id><Key>" + s.key + "</Key><SerialNo>" + s.serial +
            "</SerialNo><Options>" + options_xml(s.options, "Option") + options_xml(s.additional, "AdditionalOption") +
            "</Options></System>";
    return "<Release><Name>" + s.product + "</Name><Path>" + release_path(s) + "</Path><Major>" + std::to_string(s.major) +
        "</Major><Minor>" + std::to_string(s.minor) + "</Minor><Build>" + std::to_string(s.build) + "</Build><Revision>" +
        std::to_string(s.revision) + "</Revision></Release>";
}

static int version_info(int client, InstalledSystem *s, int info, char16_t **xml)
{
    if (!client_at(client) || (info != 0 && info != 1))
        return fail(client, RC_INVALID_PARAMETERS, "Unknown client or information type.");
    if (!s)
        return fail(client, RC_UNKNOWN_SYSTEM_NAME, "No such system.");
    *xml = dup16(version_xml(*s, info));
    return RC_OK;
}

API int GetVersionInfo(int client, int info, char16_t **xml)
{
    Lock l(vc.m);
    return version_info(client, selected_system(), info, xml);
}

API int GetVersionInfoEx(int client, const char *system, int info, char16_t **xml)
{
    Lock l(vc.m);
    return version_info(client, find_system(system ? system : ""), info, xml);
}

struct NameList
{
    std::vector<std::string> names;
    size_t next;
};

API int GetInstalledSystems(int client, void **list, int *count)
{
    Lock l(vc.m);
    *list = nullptr;
    *count = 0;
    CLIENT_OR_FAIL(client);
    NameList *n = new NameList { {}, 0 };
    for (const InstalledSystem &s : vc.systems)
        n->names.push_back(s.name);
    *list = n;
    *count = (int)n->names.size();
    return RC_OK;
}

API int GetNextName(void *list, char16_t **name)
{
    NameList *n = (NameList *)list;
    if (!n || n->next >= n->names.size())
        return RC_INVALID_PARAMETERS;
    *name = dup16(n->names[n->next++]);
    return RC_OK;
}

API void FreeObject(void *list)
{
    delete (NameList *)list;
}

API int GetSelectedSystem(int client, char16_t **name)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    CLIENT_OR_FAIL(client);
    if (!s)
        return fail(client, RC_SYSTEM_UNSELECTED, "No system is selected.");
    *name = dup16(s->name);
    return RC_OK;
}

API int SelectSystem(int client, const char16_t *name)
{
    Lock l(vc.m);
    InstalledSystem *s = find_system(from16(name));
    if (!client_at(client) || !s)
        return fail(client, RC_UNKNOWN_SYSTEM_NAME, "No system '" + from16(name) + "' is installed.");
    vc.selected = (int)(s - &vc.systems[0]);
    return RC_OK;
}

API int DeselectSystem(int client)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    vc.selected = -1;
    return RC_OK;
}

API int RemoveSystem(int client, const char16_t *name)
{
    Lock l(vc.m);
    InstalledSystem *s = find_system(from16(name));
    if (!client_at(client) || !s)
        return fail(client, RC_UNKNOWN_SYSTEM_NAME, "No system '" + from16(name) + "' is installed.");
    std::string selected = selected_system() ? selected_system()->name : "";
    vc.systems.erase(vc.systems.begin() + (s - &vc.systems[0]));
    vc.selected = -1;
    for (size_t i = 0; i < vc.systems.size(); i++)
        if (vc.systems[i].name == selected)
            vc.selected = (int)i;
    return RC_OK;
}

API int GetTime(int client, int *year, int *month, int *day, int *hour, int *min, int *sec, int *ms)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    long long now = vc_now_ms();
    time_t t = (time_t)(now / 1000);
    struct tm tm;
    localtime_r(&t, &tm);
    *year = tm.tm_year + 1900;
    *month = tm.tm_mon + 1;
    *day = tm.tm_mday;
    *hour = tm.tm_hour;
    *min = tm.tm_min;
    *sec = tm.tm_sec;
    *ms = (int)(now % 1000);
    return RC_OK;
}

API int SetTime(int client, int year, int month, int day, int hour, int min, int sec, int ms)
{
    Lock l(vc.m);
    static const int days[] = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    bool leap = (year % 4 == 0 && year % 100 != 0) || year % 400 == 0;
    if (!client_at(client) || year < 1970 || year > 2099 || month < 1 || month > 12 || day < 1 ||
        day > days[month - 1] - (month == 2 && !leap) || hour < 0 || hour > 23 || min < 0 || min > 59 ||
        sec < 0 || sec > 59 || ms < 0 || ms > 999)
        return fail(client, RC_INVALID_PARAMETERS, "The date or time is not valid.");
    struct tm tm = {};
    tm.tm_year = year - 1900;
    tm.tm_mon = month - 1;
    tm.tm_mday = day;
    tm.tm_hour = hour;
    tm.tm_min = min;
    tm.tm_sec = sec;
    tm.tm_isdst = -1;
    long long target = (long long)mktime(&tm) * 1000 + ms;
    vc.clockOffsetMs += target - vc_now_ms();
    return RC_OK;
}

static bool is_ipv4(const std::string &s)
{
    int parts = 0, value = -1;
    for (size_t i = 0; i <= s.size(); i++)
    {
        if (i == s.size() || s[i] == '.')
        {
            if (value < 0 || value > 255)
                return false;
            parts++;
            value = -1;
        }
        else if (s[i] >= '0' && s[i] <= '9' && value < 1000)
            value = (value < 0 ? 0 : value * 10) + (s[i] - '0');
        else
            return false;
    }
    return parts == 4;
}

API int GetIPSettings(int client, char16_t **address, char16_t **mask, char16_t **gateway, char16_t **mac)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *address = dup16(vc.ipAddress);
    *mask = dup16(vc.ipMask);
    *gateway = dup16(vc.ipGateway);
    *mac = dup16(vc.mac);
    return RC_OK;
}

API int SetIPSettings(int client, const char16_t *address, const char16_t *mask, const char16_t *gateway)
{
    Lock l(vc.m);
    std::string a = from16(address), m = from16(mask), g = from16(gateway);
    if (!client_at(client) || !is_ipv4(a) || !is_ipv4(m) || !is_ipv4(g))
        return fail(client, RC_INVALID_PARAMETERS, "Address, mask and gateway must be dotted IPv4 addresses.");
    vc.ipAddress = a;
    vc.ipMask = m;
    vc.ipGateway = g;
    vc.ipMethod = 1;
    return RC_OK;
}

API int GetIPMethod(int client, int *method)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *method = vc.ipMethod;
    return RC_OK;
}

/* A new language loads its text files for this long; SyncWithFileLoading waits for them. */
static const long long LanguageLoadMs = 300;

API int SetLanguage(int client, const char16_t *language)
{
    Lock l(vc.m);
    std::string lang = from16(language);
    for (const char *known : languages)
        if (client_at(client) && lang == known)
        {
            vc.language = lang;
            vc.loadedAtMs = vc_now_ms() + LanguageLoadMs;
            return RC_OK;
        }
    return fail(client, RC_INVALID_PARAMETERS, "The language '" + lang + "' is not installed.");
}

API void SyncWithFileLoading()
{
    long long wait;
    {
        Lock l(vc.m);
        wait = vc.loadedAtMs - vc_now_ms();
    }
    if (wait > 0)
        std::this_thread::sleep_for(std::chrono::milliseconds(wait));
}

static CommandEntry productVersionName(false, "ProductVersionName", [](int client, const std::string &args, std::string &reply) {
    std::string name = tag_value(args, "Name");
    for (auto &p : product_versions)
        if (name == p[0])
        {
            InstalledSystem *s = selected_system();
            reply = "-ver " + (p[1] ? std::string(p[1]) : s ? version(*s) : "");
            return 1;
        }
    reply = "No product '" + name + "'.";
    return (int)RC_INVALID_PARAMETERS;
});

static Command get_setting(std::string VirtualController::*field, const char *tag)
{
    return [field, tag](int, const std::string &, std::string &reply) {
        reply = std::string("-") + tag + " " + vc.*field;
        return 1;
    };
}

static Command set_setting(std::string VirtualController::*field, const char *tag)
{
    return [field, tag](int, const std::string &args, std::string &reply) {
        std::string value = tag_value(args, tag);
        if (value.empty())
        {
            reply = std::string("No ") + tag + " given.";
            return (int)RC_INVALID_PARAMETERS;
        }
        vc.*field = value;
        return 1;
    };
}

static CommandEntry getTimeZone(false, "TimeZone", get_setting(&VirtualController::timeZone, "timezone"));
static CommandEntry setTimeZone(true, "TimeZone", set_setting(&VirtualController::timeZone, "timezone"));
static CommandEntry getTimeServer(false, "TimeServer", get_setting(&VirtualController::timeServer, "timeserver"));
static CommandEntry setTimeServer(true, "TimeServer", set_setting(&VirtualController::timeServer, "timeserver"));

/* There is no network here: a server name that is given is answered from the controller's own
   clock, in seconds since 1970 (UTC). */
static CommandEntry testTimeServer(true, "TestTimeServer", [](int, const std::string &args, std::string &reply) {
    if (tag_value(args, "timeserver").empty())
    {
        reply = "No time server given.";
        return (int)RC_INVALID_PARAMETERS;
    }
    reply = "-utime " + std::to_string(vc_now_ms() / 1000);
    return 1;
});
