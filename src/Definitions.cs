/*
 * Declares the enums, flag sets and small structs that the rest of the library uses to describe
 * controller state, network events, safety-supervision results and configuration metadata. The
 * internal structs carry interop marshalling attributes so they can be exchanged with native code.
 * Strings in these structs cross the boundary as pointers to null-terminated strings, bools as
 * 4-byte BOOL values, and the checksum as an inline byte array. PSCStatus and UASGrant are bit
 * sets meant to be combined with bitwise OR, while the other enums hold a single value.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl
{
    #region Definitions

    /// <summary>
    /// Numbering starts at 1, so default(NetEventStatus) is 0, which is not a named member.
    /// </summary>
    internal enum NetEventStatus
    {
        Available = 1,
        Unavailable,
        Removed
    }

    internal enum NetEventReason
    {
        New = 0,
        Updated,
        LostConnection,
        LostLAN,
        LostRestart,
        LostPowerDown,
        LostSystemIdCollision,
        LostIPAddressCollision,
        RemovedSystemIdChanged,
        Reconnected
    }

    /// <summary>
    /// Callback signature for network events, receiving the raising object and the event details.
    /// </summary>
    internal delegate void NetEventHandler(object sender, NetEventArgs args);

    /// <summary>
    /// Members are numbered consecutively from 0. SupervisionStatus.LastViolation maps only STZ,
    /// SAR, STS, SAS, TOM, SST and None to SupervisionType; every other value, including Undefined
    /// and OSR, becomes SupervisionType.UNKNOWN.
    /// </summary>
    public enum RobScorchViolationType
    {
        RobScorchViolationTypeUndefined = 0,
        RobScorchViolationTypeNone,
        RobScorchViolationTypeSTZ,
        RobScorchViolationTypeSAR,
        RobScorchViolationTypeSTS,
        RobScorchViolationTypeSAS,
        RobScorchViolationTypeTOM,
        RobScorchViolationTypeOSR,
        RobScorchViolationTypeSST,

        /// <summary>
        /// Continues the numbering after SST (8), so this member is 9 and EMSTOP is 12.
        /// </summary>
        RobScorchViolationTypeReducedToolSpeed,
        RobScorchViolationTypeReducedAxisSpeed,
        RobScorchViolationTypeUnsynchSpeed,
        RobScorchViolationTypeEMSTOP,
        RobScorchViolationTypeOther
    }

    public enum StorageDeviceType
    {
        Unknown = 0,
        Removable,
        Ramdisk,
        Remote,
        Fixed,
        /// <summary>
        /// Explicitly 10 while Fixed is 4, so values 5 to 9 have no name and may still arrive as
        /// raw numbers.
        /// </summary>
        TPU = 10
    }

    public enum CurrentConfigStatus
    {
        Error = 0,
        Loaded,
        Validated,
        Locked,
        Mismatch
    }

    public enum ConfigFileType
    {
        SSC = 1,
        IOC
    }

    /// <summary>
    /// Structs default to sequential layout, so the field order here is the native field order;
    /// reordering fields changes what native code reads.
    /// </summary>
    internal struct RobScorchConfigCreationInfo
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string CreationDate;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string CreatedBy;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string ConfigurationName;
    }

    internal struct RobScorchConfigVersion
    {
        public Int32 MajorVersion;
        public Int32 MinorVersion;
    }

    internal struct RobScorchConfigLockInfo
    {
        /// <summary>
        /// UnmanagedType.Bool marshals to a 4-byte Win32 BOOL in which any nonzero value reads as
        /// true.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsLocked;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string LockDate;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string LockedBy;
    }

    internal struct RobScorchConfigValidationInfo
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsValidated;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string ValidationDate;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string ValidatedBy;
    }

    internal struct RobScorchChecksum
    {

        /// <summary>
        /// ByValArray with SizeConst 1 embeds exactly one byte inline in the struct rather than a
        /// pointer to an array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public Byte[] Csum;
    }

    /// <summary>
    /// Each named member is a distinct single bit from 1 to 32768, so several states can be set at
    /// once. Because Undefined is 0, HasFlag(PSCStatus.Undefined) is true for any value.
    /// </summary>
    [Flags]
    public enum PSCStatus
    {
        Undefined = 0,
        UnitRunning = 1, //Running
        Premium = 2,//Premium mode
        UnitSynchronizedError = 4, //PSCEyChAPErrorUnitSynchronized
        InitOK = 8, //PSCEyChAPErrorInitOK
        PinError = 16, //PSCEyChAPErrorPinError
        NewUserParamFileSetup = 32, //PSCEyChAPErrorNewUserParamFileSetup
        ChecksumError = 64, //PSCEyChAPErrorChecksumError
        CalibError = 128, //PSCEyChAPErrorCalibError
        StopActive = 256, //PSCEyChAPErrorStopActive
        SoftStopActive = 512, //PSCEyChAPErrorSoftStopActive
        RobotNew = 1024, //PSCEyChAPErrorRobotNew
        RobotError = 2048, //PSCEyChAPErrorRobotError
		Unused1 = 4096, //Unused#1
		Unused2 = 8192, //Unused#2
		Unused3 = 16384, //Unused#3
		Unused4 = 32768, //Unused#4
    }

    public enum SafetyModeStatus
    {
        Error = 0,
        ActiveMode = 1,
        CommissioningMode,
        ServiceMode
    }

    public enum SystemInboxState
    {
        Undefined = 0,
        Error = 1,
        Empty = 2,
        Open = 3,
        Loaded = 4,
        Committed = 5,
    }

    public enum MastershipStatus
    {
        None = 0,
        Remote = 1,
        Local = 2,
        Internal = 3
    }

    public enum MastershipResource
    {
        Rapid = 0,
        Cfg = 1,
        Motion = 2,
        InfoStream = 3,
        Controller = 4
    }

    public enum ConnectionStatus
    {
        Connected = 0,
        Disconnected,
        Restarting
    }

    public enum SystemEnergyState
    {
        Unknown = 0,
        NotPaused = 1,
        Paused = 2,
        Blocked = 3,
        Resuming = 4,
        Pausing = 5,
    }

    public enum BootLevel
    {
        Unknown = 0,
        System = 1,
        Bootserver = 2
    }

    /// <summary>
    /// Named grants occupy single bits from 1 (bit 0) to 1048576 (bit 20) and combine with bitwise
    /// OR.
    /// </summary>
    [Flags]
    public enum UASGrant
    {
        ManageUASSettings = 1,
        ModifyConfiguration = 2,
        BackupAndSave = 4,
        Calibration = 8,
        ModifyControllerProperties = 16,
        DeleteLog = 32,
        ReadAccessToControllerDisks = 64,
        WriteAccessToControllerDisks = 128,
        IOWriteAccess = 256,
        RemoteWarmStart = 512,
        RestoreABackup = 1024,
        EditRapidCode = 2048,
        LoadProgram = 4096,
        PerformModPosAndHotEdit = 8192,
        ExecuteProgram = 16384,
        ProgramDebug = 32768,
        AdministrationOfInstalledSystems = 65536,
        DecreaseProductionSpeed = 131072,
        SafetyControllerConfiguration = 262144,
        ModifyCurrentValue = 524288,
        RevolutionCounterUpdate = 1048576,
        /// <summary>
        /// The complement sets every one of the 32 bits except 262144, giving the int value
        /// -262145. It therefore also includes bits above the named grants, so a combination of
        /// named grants alone never equals FullAccess.
        /// </summary>
        FullAccess = ~SafetyControllerConfiguration,
        Empty = 0
    }

    /// <summary>
    /// No explicit values, so None is 0 and UNKNOWN is 1. SupervisionStatus.HasViolation inspects a
    /// list only for ToolPosition, ToolSpeed and AxisPosition and returns false for every other
    /// type.
    /// </summary>
    public enum SupervisionType
    {
        None,
        UNKNOWN,
        StandstillSupervision,
        ToolPositionSupervision,
        ToolSpeedSupervision,
        ToolOrientationSupervision,
        AxisPositionSupervision,
        AxisSpeedSupervision
    }

    public enum UpdateInboxOperation
    {
        Clear = 0,
        Open = 1,
        PreCheck = 2,
        LoadCompleted = 3,
        ApplyUpdate = 4
    }

    public enum AutoConditionType
    {
        BlockedSignals = 1,
        DeactivatedTasks = 2,
        CallChain = 3,
        SpeedOverride = 4,
        RunMode = 5,
        StartExecute = 6,
        RapidSpy = 7,
        Eio = 8
    }

    /// <summary>
    /// Members are declared in a different order than in AutoConditionAck, but the numbers match
    /// (Reset 1, Keep 2), so casting between the two enums keeps the meaning.
    /// </summary>
    public enum AutoConditionConfiguration
    {
        Keep = 2,
        Reset = 1
    }

    public enum AutoConditionAck
    {
        Reset = 1,
        Keep = 2
    }

    public enum CollisionDetectState
    {
        Unknown = 0,
        Init = 1,
        Triggered = 2,
        Confirmed = 3,
        TriggeredAck = 4
    }

    /// <summary>
    /// Available, Unavailable and Removed have the same values 1 to 3 as in NetEventStatus, so
    /// casting between the two enums keeps the member; Unknown (0) has no counterpart.
    /// </summary>
    internal enum Availability
    {
        Unknown = 0,
        Available,
        Unavailable,
        Removed
    }

    public enum IPMethod
    {
        None = 0,
        FixIP = 1,
        DHCP = 2
    }

    public enum LoadOperationStatus
    {
        Error = 0,
        Permitted = 1,
        Declined = 2
    }

    /// <summary>
    /// A default instance holds 0 in both fields, which is not a named member of either enum.
    /// </summary>
    public struct AutoCondition
    {
        public AutoConditionType Type;
        public AutoConditionConfiguration Config;
    }

    #endregion
}
