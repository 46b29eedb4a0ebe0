/*
 * Exception that carries an account Id. SsmpService catches it when a wrapper lookup fails.
 */
using System;

namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    [Serializable]
    public class SipAccountNotFoundException : Exception
    {
        public int Id { get; set; }
    }
}
