/*
 * Defines the framework's result codes as string constants and maps each one to a readable message
 * through GetErrorDesc. Codes are compared as exact text, so the sign is part of the value: "-230"
 * and "230" are different codes. The negative codes from -1500 cover server configuration and
 * registration checks. The -21xx codes cover connectivity, time sync and unsupported options, the
 * -3xxx codes cover PID encryption and options version, and the -4xxx codes cover device,
 * registration and firmware problems. Most positive codes report PidOptions validation, capture
 * states and internal errors. An unknown code gets a fixed fallback message instead of an
 * exception.
 */
using System.Linq;

namespace galvevik.device.reg.aadhaar.exceptions
{
    public static class FrameworkErrors
    {
        /// <summary>
        /// This is the only non-failure code. Every public constant appears as a case label in
        /// GetErrorDesc, and the compiler rejects two labels with the same string, so each value
        /// must stay distinct.
        /// </summary>
        public const string Success = "0";
        /// <summary>
        /// Codes -1500 to -1521 run in sequence and report setup checks against the vendor server
        /// and the Aadhaar server, from missing configuration through system and device status.
        /// </summary>
        public const string Framework_Not_Initialized = "-1500";
        public const string Response_Invalid = "-1501";
        public const string Response_Data_Invalid = "-1502";
        public const string Error_Data_Invalid = "-1503";
        public const string Custome_Error_Code = "-1504";
        public const string Invalid_Error_info = "-1505";
        public const string System_Configuration_null = "-1506";
        public const string System_Id_Invalid = "-1507";
        public const string System_Status_Invalid = "-1508";
        public const string System_Checking = "-1509";
        public const string System_Inactive = "-1510";
        public const string System_Blocked = "-1511";
        public const string UC_Invalid = "-1512";
        public const string Uidai_Cert_Invalid = "-1513";
        public const string DK_Invalid = "-1514";
        public const string Device_Inactive = "-1515";
        public const string Device_Blocked = "-1516";
        public const string Device_Status_Invalid = "-1517";
        public const string DK_Detail_Invalid = "-1518";
        public const string Device_Not_Registered_On_Aadhaar_Server = "-1519";
        public const string Device_Blocked_On_Aadhaar_Server = "-1520";
        public const string Device_Aadhaar_Status_Invalid = "-1521";

        /// <summary>
        /// The -21xx block mixes connection and time-sync failures with the "not supported yet"
        /// answers for fCount and pCount; -2112 for env is declared further down.
        /// </summary>
        public const string Vendor_Server_Not_Rechable = "-2100";
        public const string Time_Sync_Failed = "-2101";

        /// <summary>
        /// From here the groups interleave: invalid PidOptions fields mostly use small positive
        /// codes such as 100, 110 and 120, while their "not supported" siblings take -21xx values.
        /// </summary>
        public const string Invalid_Input_XML = "100";
        public const string Invalid_FCount = "120";
        public const string FCount_Not_Support = "-2103";

        public const string Invalid_ICount = "140";
        /// <summary>
        /// Iris being unsupported is reported as positive 760, next to the capture states, not as a
        /// -21xx code like fCount and pCount.
        /// </summary>
        public const string ICount_Not_Support = "760";
        
        /// <summary>
        /// These two are negative although the PidOptions validation codes around them are
        /// positive, so a caller must pass "-230", not "230", to get the pCount message.
        /// </summary>
        public const string Invalid_PCount = "-230";
        public const string Invalid_PgCount = "-240";
        public const string PCount_Not_Support = "-2107";
        public const string Invalid_FType = "110";
        public const string Invalid_IType = "130";
        /// <summary>
        /// The message for this code reports that face matching is unsupported, not that the pType
        /// value is malformed.
        /// </summary>
        public const string Invalid_PType = "220";
        public const string Invalid_Format = "190";
        public const string Invalid_Timeout = "160";
        public const string Internal_Error = "999";

        /// <summary>
        /// -3001 and -3002 are the only -3xxx codes; the positive 150 to 210 codes that follow
        /// report an invalid pidVer, posh or demo structure, or an unsupported protobuf format.
        /// </summary>
        public const string Pid_Encryption_Failed = "-3001";
        public const string Invalid_PidOptions_Version = "-3002";
        public const string Invalid_Posh = "170";
        public const string Invalid_Pid_Ver = "150";
        public const string Invalid_Demo_Structure = "200";
        public const string Protobuff_Not_Supported = "210";
        /// <summary>
        /// Codes 700 to 740 report capture outcomes and device readiness, with 710 meaning the
        /// device is in use by another application.
        /// </summary>
        public const string Capture_timed_out = "700";
        public const string RdStatus_NOTREADY = "720";
        public const string RdStatus_USED = "710";
        public const string Capture_failed = "730";
        public const string Device_needs_to_be_re_initialized = "740";

        public const string CameraNot_Found = "900";

        /// <summary>
        /// The codes from -4000 to -4010 that follow cover unhandled exceptions, device validity,
        /// registration, parameter setting and firmware updates.
        /// </summary>
        public const string Invalid_env = "-2112";
        public const string MFS100R_E_UnHandledException = "-4000";
        public const string MFS100R_E_Invalid_Dvc_Info = "-4001";
        public const string MFS100R_E_NotValidDevice = "-4002";
        public const string MFS100R_E_ServiceError = "-4003";
        public const string MFS100R_E_PubToReg = "-4004";
        public const string MFS100R_E_SetParam = "-4005";
        public const string MFS100R_E_AlreadyReg = "-4006";
        public const string MFS100R_E_FWAlreadyUpd = "-4007";
        public const string MFS100R_E_FWNo = "-4008";
        /// <summary>
        /// Within the -4xxx range, this code's message reports that the service is still
        /// validating, rather than a failed device operation.
        /// </summary>
        public const string RdStatus_VALIDATING = "-4009";
        public const string MFS100R_E_FWUpd = "-4010";
        private const int E_INVALID_NO_OF_FINGERS = -15;
        private const int E_INVALID_ENV = -16;
        private const int E_INVALID_Type = -17;

        /// <summary>
        /// Matches the code with exact ordinal string comparison, so extra whitespace, a leading
        /// plus sign, leading zeros or a different sign all reach the default. For example, "-1509"
        /// returns the retry-later system-checking message, but "1509" returns the fallback text.
        /// </summary>
        public static string GetErrorDesc(string err)
        {
            // A null argument matches no constant label and also lands in default, so the method
            // never throws and always returns a non-null literal.
            switch (err)
            {
                // The order of the cases does not affect the result, because each label is a
                // distinct constant; the cases follow the declaration order only loosely.
                case Success:
                    return "Success";
                case Framework_Not_Initialized:
                    return "Framework not initialized";
                case Response_Invalid:
                    return "Invalid response from server";
                case Response_Data_Invalid:
                    return "Invalid response data from server";
                case Error_Data_Invalid:
                    return "Invalid error data from server";
                case Custome_Error_Code:
                    return "Customer error code";
                case Invalid_Error_info:
                    return "Invalid error informaiton from server";
                case System_Configuration_null:
                    return "System configuration is null";
                case System_Id_Invalid:
                    return "Invalid System id from server";
                case System_Status_Invalid:
                    return "Invalid System Status from server";
                case System_Checking:
                    return "System is still checking status, please try after sometime. Meanwhile if you have not connected device then please connect it";
                case System_Inactive:
                    return "System is inactive, please contact vendor";
                case System_Blocked:
                    return "System is blocked, please contact vendor";
                case UC_Invalid:
                    return "Invalid UC from server";
                case Uidai_Cert_Invalid:
                    return "Invalid uidai certificate from server";
                case DK_Invalid:
                    return "Invalid DK from server";
                case Device_Inactive:
                    return "Device is inactive on vendor server, please contact vendor";
                case Device_Blocked:
                    return "Device is blocked on vendor server, please contact vendor";
                case Device_Status_Invalid:
                    return "Device status is invalid, please contact vendor";
                case DK_Detail_Invalid:
                    return "Invalid DK detail from server";
                case Device_Not_Registered_On_Aadhaar_Server:
                    return "Device not registered on aadhaar server, please contact vendor";
                case Device_Blocked_On_Aadhaar_Server:
                    return "Device is blocked on aadhaar server, please contact uidai support team";
                case Device_Aadhaar_Status_Invalid:
                    return "Device aadhaar status is invalid, please contact vendor";
                case Vendor_Server_Not_Rechable:
                    return "Could not connect vendor server. Make sure your internet connectivity and firewall settings are proper";
                case Time_Sync_Failed:
                    return "Time synchronization between server and client failed. Please check your system date-time and restart service";
                case Invalid_Input_XML:
                    return "Invalid PidOptions input. XML should strictly adhere to spec.";
                case Invalid_FCount:
                    return "Invalid value for fCount";
                case FCount_Not_Support:
                    return "fCount not supported yet";
                case Invalid_ICount:
                    return "Invalid value for iCount";
                case ICount_Not_Support:
                    return "RD Service does not support Iris";
                case Invalid_PCount:
                    return "Invalid pCount value";
                case Invalid_PgCount:
                    return "Invalid Gesture Count";
                case PCount_Not_Support:
                    return "pCount not supported yet";
                case Invalid_FType:
                    return "Invalid value for fType";
                case Invalid_IType:
                    return "Invalid value for iType";
                case Invalid_PType:
                    return "Face matching is not supported";
                case Invalid_Format:
                    return "Invalid value for format";
                case Invalid_Timeout:
                    return "Invalid value for timeout";
                case Internal_Error:
                    return "Internal error";
                case Pid_Encryption_Failed:
                    return "Pid encryption failed";
                case Invalid_PidOptions_Version:
                    return "PidOptions version invalid";
                case Invalid_Pid_Ver:
                    return "Invalid value for pidVer";
                case Invalid_Posh:
                    return "Invalid value for posh";
                case Invalid_Demo_Structure:
                    return "Invalid Demo structure";
                case Protobuff_Not_Supported:
                    return "Protobuf format not supported";
                case Capture_timed_out:
                    return "Capture timed out";
                case Device_needs_to_be_re_initialized:
                    return "Device needs to be re-initialized";
                case RdStatus_NOTREADY:
                    return "Device not ready";
                case Capture_failed:
                    return "Capture Failed";
                case RdStatus_USED:
                    return "Being used by another application";
                case RdStatus_VALIDATING:
                    return "RDService is validating the information";
                case Invalid_env:
                    return "Invalid value for env";
                case MFS100R_E_UnHandledException:
                    return "Unhandled exception";
                case MFS100R_E_Invalid_Dvc_Info:
                    return "Device info not found";
                case MFS100R_E_NotValidDevice:
                    return "Attached device is not Valid";
                case MFS100R_E_ServiceError:
                    return "Service Error";
                case MFS100R_E_PubToReg:
                    return "Error when converting pub To reg device";
                case MFS100R_E_SetParam:
                    return "SetParam fail";
                case MFS100R_E_AlreadyReg:
                    return "Device already registed";
                case MFS100R_E_FWAlreadyUpd:
                    return "Firmware already updated";
                case MFS100R_E_FWNo:
                    return "No Updated Firmware Available";
                case MFS100R_E_FWUpd:
                    return "RD Service is out of date.Please update.";
                case CameraNot_Found:
                    return "Camera not found";
                // A new code needs both a constant and a case here; without a case it gets this
                // fallback message.
                default:
                    return "Error code not evaulated";
            }
        }
    }
}
