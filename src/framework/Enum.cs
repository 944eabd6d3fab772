using System;
using System.ComponentModel;

namespace galvevik.device.reg.aadhaar.framework
{
    /// <summary>
    /// AadhaarStatus None-R-NR<para></para>
    /// R-Registered<para></para>
    /// NR-Not Registered<para></para>
    /// NONE-N
    /// </summary>
    public enum AadharStatus
    {
        /// <summary>
        /// Zero is the default of an unset field, so an uninitialised status reads as INVALID
        /// rather than as a real state.
        /// </summary>
        INVALID=0,
        /// <summary>
        /// Registered
        /// </summary>
        REGISTER=1,
        /// <summary>
        /// Not Registered
        /// </summary>
        NOTREGISTER=2,
        BLOCKED=3

    };

    public enum EnvPlatForm
    {
        S=0,
        PP=1,
        P=2
    }
    public enum OSId
    {
        WINDOWS=0
    }

    /// <summary>
    /// L0(FS03)-Fixed Software Provider Model.<para></para>
    /// L1(FS05W)-Fixed Software Provider Model.<para></para>
    /// P(FH01E)-Fixed Hardware (Independent Certified) Provider Model.
    /// </summary>
    public enum ProviderModelLevel
    { 
        /// <summary>
        /// No explicit values are given, so these start at zero; reordering members changes any
        /// stored or compared number.
        /// </summary>
        L0,
        L1,
        P
    }

    /// <summary>
    /// F(FS-FixedSoftware)<para></para> 
    /// I(FP-FixedSoftware)
    /// P(FH-FixedHardware)
    /// </summary>
    public enum ProviderModelType
    {
        F,
        I,
        P
    }
    public enum SystemStatus 
    { 
        CHECKING,
        ACTIVE,
        INACTIVE,
        BLOCKED
    }
   
    /// <summary>
    /// DefaultValueAttribute only records metadata; a field of this type still starts at its zero
    /// member, y, not n.
    /// </summary>
    [DefaultValue(YesNoType.n)]
    public enum YesNoType
    {
        y,
        n
    }

    [DefaultValue(DataType.X)]
    public enum DataType
    {
        X,
        P
    }

    /// <summary>
    /// MatchingStrategy(Minutiae/Passcode/FullFill)
    /// </summary>
   
    [DefaultValue(MatchingStrategy.E)]
    public enum MatchingStrategy
    {
        E,
        P,
        F
    }


    /// <summary>
    /// The attribute names M, which is also the zero member, so the attribute and the runtime
    /// default agree here.
    /// </summary>
    [DefaultValue(Gender.M)]
    public enum Gender
    {
        M,
        F,
        T
    }
    
    [DefaultValue(DobType.V)]
    public enum DobType
    {
        V,
        D,
        A
    }

 
    /// <summary>
    /// I(INITIALIZE)-(0)<para></para>
    /// C(CAPTURE)-(1)<para></para>
    /// </summary>
    public enum DeviceActivity
    {
        I,
        C
    }
    
    public enum DeviceStatus 
    {
        /// <summary>
        /// Explicit numbers are fixed so these codes keep their meaning if members are added or
        /// reordered.
        /// </summary>
        INVALID = 0,
        /// <summary>
        /// Active
        /// </summary>
        ACTIVE = 1,
        /// <summary>
        /// Inactive
        /// </summary>
        INACTIVE = 2,
        BLOCKED = 3
    }


    public enum RDStatus 
    { 
        NOTREADY,
        VALIDATING,
        READY,
        USED
    }
    
    /// <summary>
    /// KG(KEY_GENERATION)<para></para>
    /// KPC(KEY_PUT_COMPLETE)<para></para>
    /// KS(KEY_SIGNING)<para></para>
    /// DS(DATA_SIGNING)<para></para>
    /// KV(KEY_VALIDATE)
    /// </summary>
    public enum KeyStoreAction 
    {
        KG,
        KPC,
        KS,
        DS,
        KV
    }

    /// <summary>
    /// version Type:P(Preview)/G(Ga/Final)
    /// </summary>
    [DefaultValue(LotType.P)]
    public enum LotType
    {
        P,
        G
    }

    public enum IsForceUpdate 
    { 
        y,
        n
    }

    /// <summary>
    /// FMR(Finger Minutiae)<para></para> FIR(Finger Image Record)<para></para> IIR(Iris Image Record)<para></para> FID(Face Image Data)
    /// </summary>
    [DefaultValue(BiometricType.FMR)]
    public enum BiometricType { FMR, FIR, IIR, FID };


    /// <summary>
    /// Left Iris,Right Iris<para></para>
    /// Left Hand [PinkySmallFinger, RingFinger, MiddleFinger, IndexFinger, Thumb]<para></para>
    /// Right Hand [Thumb, IndexFinger, MiddleFinger, RingFinger ,PinkySmallFinger]<para></para>
    /// Unknown (this value is used when biometric type is FID)
    /// </summary>
    [DefaultValue(BiometricPosition.UNKNOWN)]
    public enum BiometricPosition
    {
        /// <summary>
        /// Numbering follows this order, LEFT_IRIS being zero, which differs from the documented
        /// hand order; add members only at the end.
        /// </summary>
        LEFT_IRIS,
        RIGHT_IRIS,
        LEFT_INDEX,
        LEFT_LITTLE,
        LEFT_MIDDLE,
        LEFT_RING,
        LEFT_THUMB,
        RIGHT_INDEX,
        RIGHT_LITTLE,
        RIGHT_MIDDLE,
        RIGHT_RING,
        RIGHT_THUMB,
        UNKNOWN
    }
   

    /// <summary>
    /// Member names are lowercase so that ToString or Enum.Parse can match them against lowercase
    /// command text.
    /// </summary>
    public enum ExeCommands { none, pubtoreg, fwupd, fwupdm, err, info, fwupdready, userinfo, deviceinfo, mess }
}
