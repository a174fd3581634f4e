/* Stand-in for the robot controller (see vc.h): the safety controller's configuration, its IO
   configuration, its mode and the supervision status of the drive module. */
#include "vc.h"
#include <cstdio>
#include <ctime>
#include <fstream>
#include <iterator>

enum { CFG_ERROR, CFG_LOADED, CFG_VALIDATED, CFG_LOCKED };
enum { LOAD_PERMITTED = 1, LOAD_DECLINED = 2 };
enum { SAFETY_ACTIVE = 1, SAFETY_COMMISSIONING, SAFETY_SERVICE };
enum { VIOLATION_NONE = 1 };
static const char *safety_mode_names[] = { "Error", "Active", "Commissioning", "Service" };

struct Configuration
{
    bool present;
    std::string name, createdBy, created, validatedBy, validated, lockedBy, locked;
    std::vector<unsigned char> checksum;
    int status;
};

/* A 16-byte checksum of the bytes: two FNV-1a sums with different seeds. */
static std::vector<unsigned char> checksum(const std::string &bytes)
{
    std::vector<unsigned char> sum;
    for (uint64_t h : { 1469598103934665603ULL, 7809847782465536322ULL })
    {
        for (unsigned char b : bytes)
            h = (h ^ b) * 1099511628211ULL;
        for (int i = 0; i < 8; i++)
            sum.push_back((unsigned char)(h >> (8 * i)));
    }
    return sum;
}

static std::string controller_time()
{
    time_t t = (time_t)(vc_now_ms() / 1000);
    struct tm tm;
    char text[32];
    localtime_r(&t, &tm);
    strftime(text, sizeof text, "%Y-%m-%d %H:%M:%S", &tm);
    return text;
}

static Configuration safety = { false };
static const Configuration factory_io = { true, "SafetyIO.xml", "Factory", "2026-01-01 00:00:00", "Factory",
    "2026-01-01 00:00:00", "Factory", "2026-01-01 00:00:00",
    checksum("<SafetyIO><Signal name=\"SafetyEnable\"/><Signal name=\"StopCat0\"/></SafetyIO>"), CFG_LOCKED };
static int safety_mode = SAFETY_ACTIVE;

struct DriveModule
{
    bool synchronized;
    double axes[6], speeds[6], tcp[3], flange[3], orientation[9];
};
static DriveModule drive_modules[] = { { false, { 0, 0, 0, 0, 0.5236, 0 }, { 0, 0, 0, 0, 0, 0 }, { 0.515, 0, 0.712 },
    { 0.374, 0, 0.63 }, { 0, 0, 1, 0, 1, 0, -1, 0, 0 } } };

struct LockInfo { int isSet; void *date, *by; };

static int configuration_info(int client, const Configuration &c, int *version, LockInfo *validation, LockInfo *lock,
    void **data, int *size, char16_t **valBy, char16_t **valDate, char16_t **crBy, char16_t **crDate, char16_t **lkBy,
    char16_t **lkDate, char16_t **name)
{
    *valBy = *valDate = *crBy = *crDate = *lkBy = *lkDate = *name = nullptr;
    if (!client_at(client) || !c.present)
        return fail(client, RC_INVALID_PARAMETERS, "No configuration is loaded.");
    version[0] = 1;
    version[1] = 0;
    validation->isSet = c.status >= CFG_VALIDATED;
    lock->isSet = c.status == CFG_LOCKED;
    *data = (void *)c.checksum.data();
    *size = (int)c.checksum.size();
    *crBy = dup16(c.createdBy);
    *crDate = dup16(c.created);
    *name = dup16(c.name);
    if (validation->isSet)
        *valBy = dup16(c.validatedBy), *valDate = dup16(c.validated);
    if (lock->isSet)
        *lkBy = dup16(c.lockedBy), *lkDate = dup16(c.locked);
    return RC_OK;
}

API int GetCreationInfo(int client, void *creation, LockInfo *validation, LockInfo *lock, int *version, void **data,
    int *size, char16_t **valBy, char16_t **valDate, char16_t **crBy, char16_t **crDate, char16_t **lkBy,
    char16_t **lkDate, char16_t **name)
{
    Lock l(vc.m);
    return configuration_info(client, safety, version, validation, lock, data, size, valBy, valDate, crBy, crDate,
        lkBy, lkDate, name);
}

API int GetIOConfigurationInfo(int client, void *creation, LockInfo *validation, LockInfo *lock, int *version,
    void **data, int *size, char16_t **valBy, char16_t **valDate, char16_t **crBy, char16_t **crDate, char16_t **lkBy,
    char16_t **lkDate, char16_t **name)
{
    Lock l(vc.m);
    return configuration_info(client, factory_io, version, validation, lock, data, size, valBy, valDate, crBy, crDate,
        lkBy, lkDate, name);
}

API int LoadSafetyConfigurationFile(int client, const char16_t *path)
{
    Lock l(vc.m);
    std::string p = from16(path);
    std::ifstream in(p, std::ios::binary);
    if (!client_at(client) || !in)
        return fail(client, RC_INVALID_PARAMETERS, "The file '" + p + "' cannot be read.");
    if (!has_grant(client, "UAS_SAFETY_CONFIG"))
        return fail(client, RC_NO_PERMISSION, "The user may not configure the safety controller.");
    if (safety.status == CFG_LOCKED)
        return fail(client, RC_ACCESS_DENIED, "The safety configuration is locked.");
    std::string bytes((std::istreambuf_iterator<char>(in)), std::istreambuf_iterator<char>());
    safety = { true, p.substr(p.find_last_of('/') + 1), client_at(client)->user, controller_time() };
    safety.checksum = checksum(bytes);
    safety.status = CFG_LOADED;
    return RC_OK;
}

/* Moves the configuration from one status to the next, recording who and when. */
static int move(int client, int from, int to, const char16_t *by, std::string *who, std::string *when)
{
    Lock l(vc.m);
    if (!client_at(client) || !safety.present || safety.status != from)
        return fail(client, RC_INVALID_PARAMETERS, "The safety configuration is not in the state this needs.");
    safety.status = to;
    if (who)
        *who = from16(by), *when = controller_time();
    return RC_OK;
}

API int SetSafetyConfigurationValidated(int client, const char16_t *by)
{
    return move(client, CFG_LOADED, CFG_VALIDATED, by, &safety.validatedBy, &safety.validated);
}

API int SetSafetyConfigurationNotValidated(int client)
{
    return move(client, CFG_VALIDATED, CFG_LOADED, nullptr, nullptr, nullptr);
}

API int SetSafetyConfigurationLocked(int client, const char16_t *by)
{
    return move(client, CFG_VALIDATED, CFG_LOCKED, by, &safety.lockedBy, &safety.locked);
}

API int SetSafetyConfigurationUnLocked(int client)
{
    return move(client, CFG_LOCKED, CFG_VALIDATED, nullptr, nullptr, nullptr);
}

API int ResetSafetyControllerToFactoryDefault(int client)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    safety = { false };
    return RC_OK;
}

API int GetConfigStatus(int client, int *status)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *status = safety.present ? safety.status : CFG_ERROR;
    return RC_OK;
}

API int GetLoadOperationStatus(int client, int *status)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *status = safety.status == CFG_LOCKED ? LOAD_DECLINED : LOAD_PERMITTED;
    return RC_OK;
}

std::string safety_mode_text()
{
    return std::string("-safetymode ") + safety_mode_names[safety_mode];
}

API int SetSafetyMode(int client, int mode)
{
    Lock l(vc.m);
    if (!client_at(client) || mode < SAFETY_ACTIVE || mode > SAFETY_SERVICE)
        return fail(client, RC_INVALID_PARAMETERS, "Unknown safety mode.");
    safety_mode = mode;
    post_data("SafetyModeStatus", "", safety_mode_text());
    return RC_OK;
}

API int GetSafetyModeStatus(int client, int *mode)
{
    Lock l(vc.m);
    CLIENT_OR_FAIL(client);
    *mode = safety_mode;
    return RC_OK;
}

/* Reads back the text of a SafetyModeStatus event. */
API int UnpackSafetyMode(int client, const char16_t *msg, int length, int *mode)
{
    std::string name = tag_value(from16(msg), "safetymode");
    for (int m = SAFETY_ACTIVE; m <= SAFETY_SERVICE; m++)
        if (name == safety_mode_names[m])
        {
            *mode = m;
            return RC_OK;
        }
    return fail(client, RC_INVALID_PARAMETERS, "Not a safety mode message: " + from16(msg));
}

static DriveModule *drive_module(int client, int index)
{
    int count = sizeof drive_modules / sizeof drive_modules[0];
    return client_at(client) && index >= 0 && index < count ? &drive_modules[index] : nullptr;
}

API int SyncSoftware(int client, int index)
{
    Lock l(vc.m);
    DriveModule *d = drive_module(client, index);
    if (!d)
        return fail(client, RC_INVALID_MODULE, "No drive module " + std::to_string(index + 1) + ".");
    d->synchronized = true;
    return RC_OK;
}

template <typename T> static void fill(int capacity, int *count, T *buffer, const T *values, int n)
{
    *count = n < capacity ? n : capacity;
    for (int i = 0; i < *count; i++)
        buffer[i] = values[i];
}

static const int no_flags[6] = {}, active_flags[6] = { 1, 1, 1, 1, 1, 1 };

API int GetSafetyViolationStatus(int client, short index, int lastViolation,
    int axesIn, int *axesOut, double **axes, int speedsIn, int *speedsOut, double **speeds,
    int tcpIn, int *tcpOut, double **tcp, int flangeIn, int *flangeOut, double **flange,
    int orientationIn, int *orientationOut, double **orientation,
    int *violationNumber, int *violationType, int *violationInstance, int *synchronized, short *toolId, short *module,
    int ssvIn, int *ssvOut, int **ssv, int upperArmIn, int *upperArmOut, int **upperArm,
    int toolPosViolIn, int *toolPosViolOut, int **toolPosViol, int toolPosActIn, int *toolPosActOut, int **toolPosAct,
    int toolSpeedViolIn, int *toolSpeedViolOut, int **toolSpeedViol, int toolSpeedActIn, int *toolSpeedActOut,
    int **toolSpeedAct, int rangeViolIn, int *rangeViolOut, int **rangeViol, int rangeActIn, int *rangeActOut,
    int **rangeAct)
{
    Lock l(vc.m);
    DriveModule *d = drive_module(client, index);
    if (!d)
        return fail(client, RC_INVALID_MODULE, "No drive module " + std::to_string(index + 1) + ".");
    fill(axesIn, axesOut, *axes, d->axes, 6);
    fill(speedsIn, speedsOut, *speeds, d->speeds, 6);
    fill(tcpIn, tcpOut, *tcp, d->tcp, 3);
    fill(flangeIn, flangeOut, *flange, d->flange, 3);
    fill(orientationIn, orientationOut, *orientation, d->orientation, 9);
    *violationNumber = 0;
    *violationType = VIOLATION_NONE;
    *violationInstance = 0;
    *synchronized = d->synchronized;
    *toolId = 0;
    *module = index;
    fill(ssvIn, ssvOut, *ssv, no_flags, 4);
    fill(upperArmIn, upperArmOut, *upperArm, no_flags, 1);
    fill(toolPosViolIn, toolPosViolOut, *toolPosViol, no_flags, 2);
    fill(toolPosActIn, toolPosActOut, *toolPosAct, active_flags, 2);
    fill(toolSpeedViolIn, toolSpeedViolOut, *toolSpeedViol, no_flags, 2);
    fill(toolSpeedActIn, toolSpeedActOut, *toolSpeedAct, active_flags, 2);
    fill(rangeViolIn, rangeViolOut, *rangeViol, no_flags, 6);
    fill(rangeActIn, rangeActOut, *rangeAct, active_flags, 6);
    return RC_OK;
}
