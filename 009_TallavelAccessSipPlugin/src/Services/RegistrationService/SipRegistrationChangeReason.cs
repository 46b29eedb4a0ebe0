namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    /// <summary>
    /// Why a registration failed: the server did not answer in time (408), or it refused the
    /// account (any other code).
    /// </summary>
    public enum SipRegistrationChangeReason
    {
        InvalidCredentials,
        ServerUnreachable
    }
}
