/*
 * Turns integer status codes into fixed English messages: a caller passes a code to the static
 * GetErrorString and gets back readable text, with 0 meaning success and any unlisted code falling
 * through to a generic message. The codes are compile-time constants declared in this same class,
 * so the switch and the constant list must stay in step. A constant with no case gets only the
 * generic text, and a case cannot compile without its constant. The class keeps no state and has
 * no instance members, so lookups need no setup and no order of calls.
 */
using System;
using System.Text;

namespace galvevik.device.reg.aadhaar.scanner
{
    /// <summary>
    /// MFS100 error codes and their descriptions.
    /// </summary>
    public class MFS100Exception
    {
        /// <summary>
        /// Compares errorno with each case label and returns the message of the label it equals. No
        /// code can map to two messages, because C# rejects duplicate constant labels in a switch:
        /// two constants given the same value would stop the class compiling. For example, -1307
        /// returns "MFS100 not Found", 110 returns "Invalid value for fType", and -1, which has no
        /// constant, returns the default text. Every branch returns a string literal, so the result
        /// is never null.
        /// </summary>
        public static string GetErrorString(int errorno)
        {
            // Case order carries no meaning, since each label is an exact match on a constant, so
            // adding, moving or reordering cases changes no result.
            switch (errorno)
            {
                // Zero is the only success value; every other listed code is negative except the
                // three parameter codes 110, 120 and 160.
                case MFS100_E_SUCCESS:
                    return "Success";

                case MFS100_E_NO_DEVICE:
                    return "MFS100 not Found";

                case MFS100_E_INVALIDPARAM:
                    return "Invalid Function parameter";

                case MFS100_E_NULLPARAM:
                    return "Null Parameters";

                case MFS100_E_MEMORY:
                    return "Not Enough Memory";

                case MFS100_E_CORRUPT_SERIAL:
                    return "Serial no is corrupted";

                case MFS100_E_UNKNOWN_SENSOR:
                    return "Unknown sensor";

                case MFS100_E_NOT_INITIALIZED:
                    return "MFS100 not initialized";

                case MFS100_E_SYNC_PROBLEM:
                    return "MFS100 sync problem";

                case MFS100_E_TIMEOUT:
                    return "Timeout";

                case MFS100_E_NOT_GOOD_IMAGE:
                    return "Input image is not good";

                case MFS100_E_BLANKIMAGE:
                    return "Invalid image or unsupported image format";

                case MFS100_E_EXTRACTOR_INIT_FAILED:
                    return "Extractor library cannot initialize";

                case MFS100_E_FILE_IO:
                    return "Error occured while opening/reading file";

                case MFS100_E_BAD_LICENSE:
                    return "Provided license is not valid, or no license was found";

                case MFS100_E_BAD_FORMAT:
                    return "Unsupported format";

                case MFS100_E_BAD_VALUE:
                    return "Invalid value provided";

                case MFS100_E_BAD_TEMPLATE:
                    return "Invalid template or unsupported template format";

                case MFS100_E_READ_ONLY:
                    return "Value cannot be modified";

                case MFS100_E_NOT_DEFINED:
                    return "Value is not defined";

                case MFS100_E_NULL_TEMPLATE:
                    return "Template is null";

                case MFS100_E_NOT_IMPLEMENTED:
                    return "Function not implemented";

                case MFS100_E_BAD_QUALITY:
                    return "Bad quality finger";

                case MFS100_E_CAPTURING_STOPPED:
                    return "Capturing stopped";

                case MFS100_E_LATENT_FINGER:
                    return "Latent finger on device, clean and then initialize";

                case MFS100_E_ALREADY_START_STOP:
                    return "MFS100 already started or already stopped";

                case MFS100_E_INVALID_KEY:
                    return "Key not passed or invalid key";
                
                case MFS100_E_CAPTURING_IN_PROCESS:
                    return "Previous capture is in progress";

                case MFS100_E_IMPROPER_OR_NO_FINGER_PLACEMENT:
                    return "Finger not placed properly";

                case MFS100_E_MEMORY_READ_FAILED:
                    return "Internal memory read failed";

                case MFS100_E_MEMORY_WRITE_FAILED:
                    return "Internal memory write failed";

                case MFS100_CANNOT_READ_PRIVATE_KEY:
                    return "Can not read private key";

                case MFS100_E_SHA256_FAILED:
                    return "SHA256 failed";

                case MFS100_E_PRIVATE_KEY_SIGN_FAILED:
                    return "Signing failed";

                case MFS100_E_B64_ENCODE_FAILED:
                    return "Encoding failed";

                case MFS100_PID_XML_FAILED:
                    return "PID creation failed";

                case MFS100_E_AES_GCM_ENCRYPTION_FAILED:
                    return "Encryption failed";

                case MFS100_E_RSA_ENCRYPTION_FAILED:
                    return "Key encryption failed";

                // This case sits among the later device codes even though its constant is declared
                // near the top; position in either list has no effect on the lookup.
                case MFS100_E_LOAD_FIRMWARE_FAILED:
                    return "Firmware cannot load on device, try again or check security setting at udev";

                case MFS100_E_OTHER:
                    return "Other unspecified Error";

                case MFS100_E_UNHANDLEDEXCEPTION:
                    return "Unhandled exception";

                // From here down to E_INVALID_ENV the labels are private constants, so outside
                // code cannot name these values and reaches their messages only by passing the raw
                // number; for example, GetErrorString(-501) returns "RSA Key Generation failed.".
                case E_RSA_KEY_GENERATION_FAILED:
                    return "RSA Key Generation failed.";

                case E_x509_CERT_GENERATION_FAILED:
                    return "x509 Certificate Generation failed.";

                case E_READING_CERT_PRIVATE_KEY_FILE:
                    return "Can Not read Certificate Private Key file.";

                case E_READING_CERT_FILE:
                    return "Can Not read Certificate file.";

                case E_CREATING_PKCS12_STRUCTURE:
                    return "Can Not create PKCS12 structure.";

                case E_GENERATING_PKCS12_CERT:
                    return "Can Not generate valid PKCS12 Certificate.";

                case E_OPENING_PKCS12_CERT_FILE:
                    return "Can Not open PKCS12 Certificate file for writing.";

                case E_WRITING_PKCS12_CERT:
                    return "Error writing PKCS12 Certificate.";

               case E_INVALID_PKCS12_PATH:
                    return "Invalid path of PKCS12 Certificate.";

                case E_FAILED_TO_SET_PKCS12_PASSWORD:
                    return "Failed to set PKCS12 new password.";

                case E_PARSING_PKCS12_FILE:
                    return "Error parsing PKCS12 file.";

                case E_GETTING_PKCS12_KEY:
                    return "Cert Not Found.";

                case E_GETTING_OS_INFO:
                    return "Error getting Operating System information.";

                case E_OS_VER_NOT_FOUND:
                    return "Operating System Version not found.";

                case E_IP_ADDRESS_NOT_FOUND:
                    return "IP Address not found.";

                case E_MAC_ADDRESS_NOT_FOUND:
                    return "MAC Address not found.";

                case E_SYSTEM_START_TIME_NOT_FOUND:
                    return "System Start time not found.";

                case E_VOLUME_SERIAL_NO_NOT_FOUND:
                    return "Disk Volume Serial Number not found.";

                case E_SYSTEM_ID_NOT_FOUND:
                    return "System ID Not found.";

                case E_CALCULATING_MD5_CASH:
                    return "Error calculating MD5 hash.";

                case E_CALCULATING_HMAC_SHA256:
                    return "Error calculating HMAC Sha256.";

                case E_BASE64_ENCODING:
                    return "Error in Base64 Encoding.";

                case E_IN_ENCRYPT_SESSION_KEY:
                    return "Error while encrypting Session Key.";

                case E_EXCEPTION_OCCURRED:
                    return "Exception occurred.";

                case E_INITIALIZING_COM:
                    return "Error initializing COM (Component Object Model) syb-system.";

                case E_GENERATING_SYSTEM_ID:
                    return "Error generating System ID or System ID is blank.";

                case E_MODEL_NAME_EMPTY:
                    return "Error fetching Model or Model name is blank.";

                case E_SERIAL_NO_EMPTY:
                    return "Error fetching Serial No or Serial No is blank.";

                case E_SYS_INFO_NOT_AVAILABLE:
                    return "System Info not available.";

                case E_GETTING_PKCS12_CERT_MODIFIED_TIME:
                    return "Error getting Modifed Time of PKCS12 certificate file.";

                case E_INVALID_ENV:
                    return "Invalid value for Environment";

                // These three codes are positive, so a test such as result < 0 does not catch
                // them, while a comparison with MFS100_E_SUCCESS does.
                case Invalid_FType:
                    return "Invalid value for fType";

                case Invalid_FCount:
                    return "Invalid value for fCount";

                case Invalid_Timeout:
                    return "Invalid value for timeout";

                // Any value without a matching constant lands here, including numbers in the gaps
                // between the declared ranges such as -524 to -529, so the caller always gets a
                // string rather than an exception.
                default:
                    return "Error code not evaulated";
            }
        }

        /// <summary>
        /// Public constants are compile-time values that C# copies into every assembly that uses
        /// them, so a changed number here takes effect in other assemblies only after they are
        /// rebuilt.
        /// </summary>
        public const int MFS100_E_SUCCESS = 0;
        /// <summary>
        /// Device codes fall into two bands, -1101 to -1142 and -1307 to -1333, plus -1000 for
        /// unhandled exceptions. A new code must not repeat a value already used anywhere in the
        /// class, or the switch will not compile.
        /// </summary>
        public const int MFS100_E_NO_DEVICE = -1307;
        public const int MFS100_E_INVALIDPARAM = -1101;
        public const int MFS100_E_NULLPARAM = -1121;
        public const int MFS100_E_MEMORY = -1120;
        public const int MFS100_E_CORRUPT_SERIAL = -1314;
        public const int MFS100_E_UNKNOWN_SENSOR = -1142;
        public const int MFS100_E_LOAD_FIRMWARE_FAILED = -1317;
        public const int MFS100_E_NOT_INITIALIZED = -1309;
        public const int MFS100_E_SYNC_PROBLEM = -1139;
        public const int MFS100_E_OTHER = -1122;
        public const int MFS100_E_TIMEOUT = -1140;
        public const int MFS100_E_NOT_GOOD_IMAGE = -1115;
        public const int MFS100_E_BLANKIMAGE = -1114;
        public const int MFS100_E_EXTRACTOR_INIT_FAILED = -1116;
        public const int MFS100_E_FILE_IO = -1117;
        public const int MFS100_E_BAD_LICENSE = -1129;
        public const int MFS100_E_BAD_FORMAT = -1132;
        public const int MFS100_E_BAD_VALUE = -1133;
        public const int MFS100_E_BAD_TEMPLATE = -1135;        
        public const int MFS100_E_READ_ONLY = -1136;
        public const int MFS100_E_NOT_DEFINED = -1137;
        public const int MFS100_E_NULL_TEMPLATE = -1138;
        public const int MFS100_E_NOT_IMPLEMENTED = -1134;
        public const int MFS100_E_BAD_QUALITY = -1318;
        public const int MFS100_E_CAPTURING_STOPPED = -1319;
        public const int MFS100_E_LATENT_FINGER = -1320;
        public const int MFS100_E_ALREADY_START_STOP = -1321;
        public const int MFS100_E_INVALID_KEY = -1322;
        public const int MFS100_E_UNHANDLEDEXCEPTION = -1000;

        /// <summary>
        /// These codes continue the second band in steps of one from -1323 to -1333, so -1334 is
        /// the next value in that sequence and is not used by any other constant in the class.
        /// </summary>
        public const int MFS100_E_CAPTURING_IN_PROCESS = -1323;
        public const int MFS100_E_IMPROPER_OR_NO_FINGER_PLACEMENT = -1324;
        public const int MFS100_E_MEMORY_READ_FAILED = -1325;
        public const int MFS100_E_MEMORY_WRITE_FAILED = -1326;
        public const int MFS100_CANNOT_READ_PRIVATE_KEY = -1327;
        public const int MFS100_E_SHA256_FAILED = -1328;
        public const int MFS100_E_PRIVATE_KEY_SIGN_FAILED = -1329;
        public const int MFS100_E_B64_ENCODE_FAILED = -1330;                
        public const int MFS100_PID_XML_FAILED = -1331;
        public const int MFS100_E_AES_GCM_ENCRYPTION_FAILED = -1332;
        public const int MFS100_E_RSA_ENCRYPTION_FAILED = -1333;
        /// <summary>
        /// Unlike the device codes, these names carry no MFS100 prefix and their values are
        /// positive. They are public like the device codes, so outside callers can compare results
        /// against them directly.
        /// </summary>
        public const int Invalid_FType = 110;                                        
        public const int Invalid_FCount = 120;                                        
        public const int Invalid_Timeout = 160;                                          

        /// <summary>
        /// With no access modifier these constants are private, so they can be used by name only
        /// inside this class. They run from -501 to -523 and from -530 to -536, which leaves -524
        /// to -529 unassigned.
        /// </summary>
        const int E_RSA_KEY_GENERATION_FAILED = -501;
        const int E_x509_CERT_GENERATION_FAILED = -502;
        const int E_READING_CERT_PRIVATE_KEY_FILE = -503;
        const int E_READING_CERT_FILE = -504;
        const int E_CREATING_PKCS12_STRUCTURE = -505;
        const int E_GENERATING_PKCS12_CERT = -506;
        const int E_OPENING_PKCS12_CERT_FILE = -507;
        const int E_WRITING_PKCS12_CERT = -508;
        const int E_INVALID_PKCS12_PATH = -509;
        const int E_FAILED_TO_SET_PKCS12_PASSWORD = -510;
        const int E_PARSING_PKCS12_FILE = -511;
        const int E_GETTING_PKCS12_KEY = -512;
        const int E_GETTING_OS_INFO = -513;
        const int E_OS_VER_NOT_FOUND = -514;
        const int E_IP_ADDRESS_NOT_FOUND = -515;
        const int E_MAC_ADDRESS_NOT_FOUND = -516;
        const int E_SYSTEM_START_TIME_NOT_FOUND = -517;
        const int E_VOLUME_SERIAL_NO_NOT_FOUND = -518;
        const int E_SYSTEM_ID_NOT_FOUND = -519;
        const int E_CALCULATING_MD5_CASH = -520;
        const int E_CALCULATING_HMAC_SHA256 = -521;
        const int E_BASE64_ENCODING = -522;
        const int E_IN_ENCRYPT_SESSION_KEY = -523;
        const int E_EXCEPTION_OCCURRED = -530;
        const int E_INITIALIZING_COM = -531;
        const int E_GENERATING_SYSTEM_ID = -532;
        const int E_MODEL_NAME_EMPTY = -533;
        const int E_SERIAL_NO_EMPTY = -534;
        const int E_SYS_INFO_NOT_AVAILABLE = -535;
        const int E_GETTING_PKCS12_CERT_MODIFIED_TIME = -536;
        /// <summary>
        /// At -16 this value lies outside every other range in the class, so only that exact number
        /// matches it, and it is private like the rest of this block.
        /// </summary>
        const int E_INVALID_ENV = -16;
    }
}
