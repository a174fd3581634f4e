/* Stand-in for the robot controller (see vc.h): backup and restore to plain files on disk,
   diagnostics, storage devices, PSC units and the system inbox. */
#include "vc.h"
#include <chrono>
#include <cstdlib>
#include <filesystem>
#include <fstream>
#include <sstream>
#include <thread>

namespace fs = std::filesystem;

enum { INCLUDE_CFG = 2, IGNORE_SYSTEM_ID = 1, CTRL_SETTINGS = 1 };
enum { PSC_RUNNING = 1, PSC_INIT_OK = 8, PSC_PIN_ERROR = 16, PSC_NEW_USER_PARAMS = 32 };
static const char *IdentityFile = "BACKINFO.txt", *SettingsFile = "SETTINGS.cfg", *ControllerFile = "CONTROLLER.cfg";

struct StorageDevice
{
    const char *name;
    int type, enabled, readOnly, show;
};
/* type: StorageDeviceType 1 Removable, 2 Ramdisk, 3 Remote, 4 Fixed */
static const StorageDevice factory_devices[] = { { "/hd0a", 4, 1, 0, 1 }, { "/ramdisk", 2, 1, 0, 0 },
    { "/usb0", 1, 0, 0, 1 }, { "/bootrom", 4, 1, 1, 0 } };

/* The settings a backup holds: the controller's (Cfg) and the controller settings. */
static std::map<std::string, std::string *> settings(bool controllerSettings)
{
    if (controllerSettings)
        return { { "timezone", &vc.timeZone }, { "timeserver", &vc.timeServer }, { "language", &vc.language } };
    return { { "name", &vc.name }, { "id", &vc.id } };
}

static bool write_settings(const fs::path &file, bool controllerSettings)
{
    std::ofstream out(file);
    for (auto &s : settings(controllerSettings))
        out << s.first << "=" << *s.second << "\n";
    return (bool)out;
}

/* Posts a backup or restore completion with a running number, so that each one differs from the last. */
static void post_backup_end(bool ok)
{
    static int runs = 0;
    post_data("BackupSub", "", std::string(ok ? "-BackupEvent Finished " : "-BackupEvent Error ") + std::to_string(++runs));
}

static void run_backup(fs::path dir, std::string system, std::string id)
{
    std::this_thread::sleep_for(std::chrono::milliseconds(300));
    Lock l(vc.m);
    std::error_code ec;
    fs::create_directories(dir, ec);
    std::ofstream identity(dir / IdentityFile);
    identity << "system=" << system << "\nid=" << id << "\n";
    bool ok = identity.good() && write_settings(dir / SettingsFile, false) && write_settings(dir / ControllerFile, true);
    vc.backupRunning = false;
    post_backup_end(ok);
}

API int Backup(int client, const char16_t *path)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    std::string dir = from16(path);
    if (!client_at(client) || dir.empty() || !s)
        return fail(client, RC_INVALID_PARAMETERS, "No folder for the backup, or no system loaded.");
    if (vc.backupRunning)
        return fail(client, RC_RAPID_CMDEXECUTION_BACKUP, "A backup is already running.");
    vc.backupRunning = true;
    std::thread(run_backup, fs::path(dir), s->name, s->id).detach();
    return RC_OK;
}

API int GetBackupState(int client, int *state)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *state = vc.backupRunning ? 1 : 0;
    return RC_OK;
}

static std::map<std::string, std::string> read_pairs(const fs::path &file)
{
    std::map<std::string, std::string> pairs;
    std::ifstream in(file);
    std::string line;
    while (std::getline(in, line))
        if (line.find('=') != std::string::npos)
            pairs[line.substr(0, line.find('='))] = line.substr(line.find('=') + 1);
    return pairs;
}

/* Checks the backup folder and, unless checkOnly, puts its settings back. */
static int restore(int client, const std::string &dir, unsigned include, unsigned ignore, bool controllerSettings,
    bool deleteDir, bool checkOnly, std::string &error)
{
    InstalledSystem *s = selected_system();
    std::map<std::string, std::string> identity = read_pairs(fs::path(dir) / IdentityFile);
    int res = RC_OK;
    if (!client_at(client) || dir.empty())
        res = RC_INVALID_PARAMETERS, error = "No folder given.";
    else if (identity.empty() || !s)
        res = RC_BACKUP_FILES_NOT_VALID, error = "'" + dir + "' holds no backup.";
    else if (identity["id"] != s->id && !(ignore & IGNORE_SYSTEM_ID))
        res = RC_INVALID_SYSTEM_NAME, error = "The backup belongs to the system '" + identity["system"] + "'.";
    if (res < 0)
        return fail(client, res, error);
    for (int ctrl = 0; ctrl < 2 && !checkOnly; ctrl++)
        if (ctrl ? controllerSettings : (include & INCLUDE_CFG) != 0)
            for (auto &p : read_pairs(fs::path(dir) / (ctrl ? ControllerFile : SettingsFile)))
                if (settings(ctrl).count(p.first))
                    *settings(ctrl)[p.first] = p.second;
    std::error_code ec;
    if (deleteDir && !checkOnly)
        fs::remove_all(dir, ec);
    post_backup_end(true);
    return RC_OK;
}

API int CheckRestore(int client, const char16_t *path, unsigned include, unsigned ignore, char16_t **errInfo)
{
    Lock l(vc.m);
    std::string error;
    int res = restore(client, from16(path), include, ignore, false, false, true, error);
    *errInfo = res < 0 ? dup16(error) : nullptr;
    return res;
}

API int Restore(int client, const char16_t *path, unsigned include, unsigned ignore, char16_t **errInfo, int deleteDir)
{
    Lock l(vc.m);
    std::string error;
    int res = restore(client, from16(path), include, ignore, false, deleteDir, false, error);
    *errInfo = res < 0 ? dup16(error) : nullptr;
    return res;
}

static Command restore_command(bool checkOnly)
{
    return [checkOnly](int client, const std::string &args, std::string &reply) {
        int res = restore(client, tag_value(args, "Path"), atoi(tag_value(args, "Include").c_str()),
            atoi(tag_value(args, "Ignore").c_str()), atoi(tag_value(args, "IncludeCtrlSettings").c_str()) & CTRL_SETTINGS,
            tag_value(args, "DeleteDir") == "1", checkOnly, reply);
        return res < 0 ? res : 1;
    };
}

static CommandEntry restoreCommand(true, "Restore", restore_command(false));
static CommandEntry checkRestoreCommand(true, "CheckRestore", restore_command(true));

API int SaveDiagnosticsInfo(int client, const char16_t *path)
{
    Lock l(vc.m);
    InstalledSystem *s = selected_system();
    std::ofstream out(from16(path));
    if (!client_at(client) || !out)
        return fail(client, RC_INVALID_PARAMETERS, "'" + from16(path) + "' cannot be written.");
    post_data("SystemDiagnostics", "", "-pstarted");
    out << "system=" << (s ? s->name : "") << "\nstate=" << vc.state << "\nmode=" << vc.mode << "\nspeed=" << vc.speed
        << "\nclients=" << vc.clients.size() << "\n";
    out.close();
    post_data("SystemDiagnostics", "", "-pstatus " + std::to_string(out.good() ? 0 : (int)RC_INVALID_PARAMETERS));
    return RC_OK;
}

struct DeviceRecord
{
    char16_t *name;
    int type, enabled, readOnly, show;
};

API int GetStorageDevices(int client, DeviceRecord **data, int *count, int *size)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *count = sizeof factory_devices / sizeof factory_devices[0];
    *size = sizeof(DeviceRecord);
    *data = (DeviceRecord *)malloc(*count * sizeof(DeviceRecord));
    for (int i = 0; i < *count; i++)
    {
        const StorageDevice &d = factory_devices[i];
        (*data)[i] = DeviceRecord { dup16(d.name), d.type, d.enabled, d.readOnly, d.show };
    }
    return RC_OK;
}

API void FreeStorageDevices(DeviceRecord *data, int count)
{
    for (int i = 0; i < count; i++)
        free(data[i].name);
    free(data);
}

API int GetPSCUnits(int client, VirtualController::PscUnit **data, int *count, int *size)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *count = (int)vc.pscUnits.size();
    *size = sizeof(VirtualController::PscUnit);
    *data = (VirtualController::PscUnit *)malloc(*count * *size);
    for (int i = 0; i < *count; i++)
        (*data)[i] = vc.pscUnits[i];
    return RC_OK;
}

API void FreePSCUnits(void *data, int count)
{
    free(data);
}

/* A config code is eight hex digits; the unit takes it as a new user parameter file, and
   marks a pin error for any other text. */
API int SetPSCConfigCode(int client, int id, const char16_t *code)
{
    Lock l(vc.m);
    std::string c = from16(code);
    for (VirtualController::PscUnit &u : vc.pscUnits)
        if (client_at(client) && u.id == id)
        {
            bool valid = c.size() == 8 && c.find_first_not_of("0123456789abcdefABCDEF") == std::string::npos;
            u.status = valid ? PSC_RUNNING | PSC_INIT_OK | PSC_NEW_USER_PARAMS : u.status | PSC_PIN_ERROR;
            u.callStatus = valid ? 0 : RC_INVALID_PARAMETERS;
            return valid ? RC_OK : fail(client, RC_INVALID_PARAMETERS, "The config code is not eight hex digits.");
        }
    return fail(client, RC_INVALID_PARAMETERS, "No PSC unit " + std::to_string(id) + ".");
}

static CommandEntry inboxState(false, "InboxState", [](int, const std::string &, std::string &reply) {
    reply = "-state " + vc.inbox;
    return 1;
});

/* The inbox is busy while it is open for a loader to put the update in. */
static CommandEntry inboxIsBusy(false, "InboxIsBusy", [](int, const std::string &, std::string &reply) {
    reply = std::string("-busy ") + (vc.inbox == "open" ? "true" : "false");
    return 1;
});

static CommandEntry inboxPath(false, "InboxPath", [](int, const std::string &, std::string &reply) {
    InstalledSystem *s = selected_system();
    reply = "-path " + (s ? "/hd0a/" + s->name + "/INBOX" : std::string());
    return 1;
});

/* Each operation moves the inbox from the state it fits: open, load_completed, precheck,
   apply_update; clear empties it from any state. */
static CommandEntry inboxOperation(true, "InboxOperation", [](int, const std::string &args, std::string &reply) {
    std::string op = tag_value(args, "operation"), &in = vc.inbox;
    if (op == "clear")
        in = "empty", vc.inboxChecked = false;
    else if (op == "open" && in == "empty")
        in = "open";
    else if (op == "load_completed" && in == "open")
        in = "loaded";
    else if (op == "precheck" && in == "loaded")
        vc.inboxChecked = true;
    else if (op == "apply_update" && in == "loaded" && vc.inboxChecked)
        in = "committed";
    else
    {
        reply = "The inbox operation '" + op + "' does not fit the state '" + in + "'.";
        return (int)RC_INVALID_PARAMETERS;
    }
    return 1;
});
