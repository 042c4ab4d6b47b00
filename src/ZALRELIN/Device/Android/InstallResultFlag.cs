/*
 * Outcome categories for an install attempt: retryable, success, transfer failure, install
 * failure.
 */
using System.Reflection;

namespace ZALRELIN.Device.Android
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum InstallResultFlag
    {
        CanTryMore,
        Sucess,
        TransferFail,
        InstallFail
    }
}
