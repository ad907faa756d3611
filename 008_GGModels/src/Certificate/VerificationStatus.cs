/*
 * Status codes numbered 0 to 7 in declaration order. The members after Error are aliases that
 * share the value of a STATUS_ member, so Success equals STATUS_OK.
 */
namespace GG.Models.Certificate;

public enum VerificationStatus
{
    STATUS_OK,
    STATUS_NOT_PRESENT,
    STATUS_CERTIFICATE_VALIDATION_FAILED,
    STATUS_CERTIFICATE_DISALLOWED,
    STATUS_FILEPATH_SYMLINK,
    STATUS_DID_NOT_START,
    STATUS_ELEVATION_REQUIRED,
    Error,
    Success = STATUS_OK,
    NotFound = STATUS_NOT_PRESENT,
    CertificateNotTrusted = STATUS_CERTIFICATE_VALIDATION_FAILED,
    ElevationRequired = STATUS_ELEVATION_REQUIRED,
    CouldNotStart = STATUS_DID_NOT_START
}
