/*
 * Names the Windows system error codes for success, sharing violation and lock violation.
 */
namespace Ralnovex.Common.Utils
{
    public enum SystemErrorCode
    {
        Success = 0,
        SharingViolation = 32, // 0x20
        LockViolation = 33, // 0x21
    }
}
