/*
 * Numeric result codes returned across the host interfaces. Zero and the implicitly numbered
 * members after it are non-error outcomes; members from 0x100 upward are errors. Error codes come
 * in blocks whose first member is pinned to a hex base, with each following member counting up by
 * one, so inserting or reordering a member shifts every later code in its block.
 */
namespace TcHmiSrv.Core
{
    public enum ErrorValue
    {
        // MARK: Values
        HMI_SUCCESS = 0,
        /// <summary>
        /// HMI_FINISHED through HMI_IGNORE take 1 to 9 in order, so all of them sit below the 0x100
        /// error base.
        /// </summary>
        HMI_FINISHED,
        HMI_DISCONNECTED,
        HMI_SHUTDOWN,
        HMI_RESTART,
        HMI_SKIP,
        HMI_FIRST_INIT,
        HMI_UPGRADE,
        HMI_UNCHANGED,
        HMI_IGNORE,

        /// <summary>
        /// General errors: HMI_E_SERVER is 0x100 and the run ends with HMI_E_DATABASE at 0x10B.
        /// </summary>
        HMI_E_SERVER = 0x100,
        HMI_E_FAIL,
        HMI_E_UNEXPECTED,
        HMI_E_SCRIPT,
        HMI_E_REQUIRED_EXTENSION_MISSING,
        HMI_E_INIT,
        HMI_E_NO_LANGUAGE_FILE,
        HMI_E_SYNTAX,
        HMI_E_FILE_NOT_FOUND,
        HMI_E_FILESYSTEM,
        HMI_E_REQUEST_TOO_LARGE,
        HMI_E_DATABASE,

        /// <summary>
        /// Pinned to 0x10C, exactly one past HMI_E_DATABASE; adding a member to the block above
        /// would give it 0x10C as well, and C# accepts duplicate enum values without complaint.
        /// </summary>
        HMI_E_INVALID_POINTER = 0x10C,
        HMI_E_INVALID_PARAMETER,
        HMI_E_INVALID_TYPE,
        HMI_E_NOT_REGISTERED,
        HMI_E_NOT_IMPLEMENTED,
        HMI_E_ID_IN_USE,
        HMI_E_SYMBOL_IN_USE,
        HMI_E_INTERRUPTED,

        /// <summary>
        /// 0x114 follows directly on HMI_E_INTERRUPTED at 0x113; this run covers 0x114 to 0x117.
        /// </summary>
        HMI_E_FILE_LOCK = 0x114,
        HMI_E_FILE_IN_USE,
        HMI_E_FILE_WRITE,
        HMI_E_INVALID_PATH,

        /// <summary>
        /// Runs from 0x118 for HMI_E_HANDLE to 0x12A for HMI_E_PAGING.
        /// </summary>
        HMI_E_HANDLE = 0x118,
        HMI_E_ENCODE,
        HMI_E_DECODE,
        HMI_E_NETWORK,
        HMI_E_LANGUAGE,
        HMI_E_CACHE,
        HMI_E_ENDPOINT_DENIED,
        HMI_E_ENDPOINT_BUSY,
        HMI_E_ENDPOINT_INVALID,
        HMI_E_WEBSERVER_UNEXPECTED,
        HMI_E_WEBSOCKET_UNEXPECTED,
        HMI_E_LUA_EXEC,
        HMI_E_ENTRY_NOT_FOUND,
        HMI_E_INVALID_SYMBOL,
        HMI_E_BLACKLISTED,
        HMI_E_UPLOAD_TIMER_EXPIRED,
        HMI_E_SERVER_ALREADY_RUNNING,
        HMI_E_PROTOCOL,
        HMI_E_PAGING,

        /// <summary>
        /// A fresh block at 0x200, leaving a gap after 0x12A; this run is 0x200 to 0x203.
        /// </summary>
        HMI_E_INVALID_SUBSYMBOL = 0x200,
        HMI_E_SYMBOL_NOT_MAPPED,
        HMI_E_SYMBOL_SCHEMA_MISSING,
        HMI_E_INVALID_METHOD,

        /// <summary>
        /// Block from 0x300 for HMI_E_API through 0x30F for HMI_E_LICENSE_EMPTY.
        /// </summary>
        HMI_E_API = 0x300,
        HMI_E_INTERFACE_VERSION,
        HMI_E_INTERFACE_POINTER,
        HMI_E_CRT_NOT_FOUND,
        HMI_E_CRT_INIT,
        HMI_E_LICENSE,
        HMI_E_LICENSE_CHECK,
        HMI_E_LICENSE_ADS,
        HMI_E_LICENSE_SERVER,
        HMI_E_LICENSE_CLIENT,
        HMI_E_LICENSE_TARGET,
        HMI_E_LICENSE_EXPIRED,
        HMI_E_LICENSE_EXTENSION,
        HMI_E_LICENSE_HANDSHAKE,
        HMI_E_LICENSE_VERIFY,
        HMI_E_LICENSE_EMPTY,

        /// <summary>
        /// Block from 0x500 to 0x50F; HMI_E_CONNECT takes 0x50E by position.
        /// </summary>
        HMI_E_STORAGE = 0x500,
        HMI_E_STORAGE_WRITE,
        HMI_E_STORAGE_VERSION,
        HMI_E_STORAGE_CREATE,
        HMI_E_STORAGE_STORE,
        HMI_E_STORAGE_LOAD,
        HMI_E_STORAGE_FILE_NOT_FOUND,
        HMI_E_STORAGE_ADD_PARAMETER,
        HMI_E_STORAGE_SCHEMA,
        HMI_E_STORAGE_CONSTRAINT,
        HMI_E_STORAGE_ADD,
        HMI_E_STORAGE_EXTENSION,
        HMI_E_STORAGE_PARAMETER,
        HMI_E_STORAGE_TYPE,
        HMI_E_CONNECT,
        HMI_E_STORAGE_BACKUP,

        /// <summary>
        /// Block from 0x600 to 0x613 for HMI_E_REGEX.
        /// </summary>
        HMI_E_SCHEMA = 0x600,
        HMI_E_TYPE_MISMATCH,
        HMI_E_RANGE_MISMATCH,
        HMI_E_INVALID_FIELD,
        HMI_E_REQUIRED_FIELD,
        HMI_E_UNEXPECTED_FIELD,
        HMI_E_ENUM_VALUE_MISMATCH,
        HMI_E_ARRAY_RANGE_MISMATCH,
        HMI_E_STRING_LENGTH_MISMATCH,
        HMI_E_MULTIPLE_MATCHES,
        HMI_E_NO_MATCHES,
        HMI_E_UNIQUE,
        HMI_E_FORMAT,
        HMI_E_TYPE_MISSING,
        HMI_E_EXCLUDED,
        HMI_E_MIGRATION,
        HMI_E_MIGRATION_RULE,
        HMI_E_MIGRATION_PATH,
        HMI_E_RECURSION,
        HMI_E_REGEX,

        /// <summary>
        /// Block from 0x800 to 0x80D.
        /// </summary>
        HMI_E_EXTENSION = 0x800,
        HMI_E_EXTENSION_LOAD,
        HMI_E_INVALID_DOMAIN,
        HMI_E_DOMAIN_ACTIVE,
        HMI_E_LOG_EXTENSION,
        HMI_E_AUTH_EXTENSION,
        HMI_E_EXTENSION_CONFIG,
        HMI_E_EXTENSION_HANDLER,
        HMI_E_UNLOAD_FAILED,
        HMI_E_AUTH_WAIT,
        HMI_E_DOMAIN_DISABLED,
        HMI_E_EXTENSION_CONNECT,
        HMI_E_REMOTE_CONNECT,
        HMI_E_REMOTE_TIMEOUT,

        /// <summary>
        /// Block from 0x1000 to 0x1010, seventeen members.
        /// </summary>
        HMI_E_SESSION = 0x1000,
        HMI_E_INVALID_SESSION,
        HMI_E_AUTH_USER_NOT_FOUND,
        HMI_E_AUTH_FAILED,
        HMI_E_AUTH_GROUP_NOT_FOUND,
        HMI_E_INSUFFICIENT_ACCESS,
        HMI_E_CREATE_SESSION,
        HMI_E_SESSION_NOT_FOUND,
        HMI_E_CERTIFICATE,
        HMI_E_NO_LOGIN_DATA,
        HMI_E_ALREADY_LOGGED_IN,
        HMI_E_SESSION_TIMEOUT,
        HMI_E_TOO_MANY_CONNECTIONS,
        HMI_E_DECRYPT,
        HMI_E_AUTH_DISABLED,
        HMI_E_CERTIFICATE_NOT_VALID,
        HMI_E_AUTH_INSUFFICIENT_LOGIN_INFORMATION,


        /// <summary>
        /// Block from 0x1200 to 0x1209.
        /// </summary>
        HMI_E_CHECKSUM = 0x1200,
        HMI_E_INVALID_CHECKSUM,
        HMI_E_CHECKSUM_UNEXPECTED,
        HMI_E_CHECKSUM_MATCH,
        HMI_E_SIGNATURE,
        HMI_E_SIGNATURE_MISSING,
        HMI_E_SIGNATURE_MISMATCH,
        HMI_E_KEY_MISSING,
        HMI_E_RESTART_REQUIRED,
        HMI_E_INITIALIZE_PASSWORD
    }
}
