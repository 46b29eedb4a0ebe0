/*
 * Carries a received SsmpMessage to SsmpMessageReceived handlers; the constructor is internal, so
 * only this assembly builds instances, directly or through Create.
 */
using System;

using Tallavel.Access.SipPlugin.Entities.SsmpService;

namespace Tallavel.Access.SipPlugin.Services.SsmpService
{
    public class SsmMessageReceivedEventArgs : EventArgs
    {
        internal SsmMessageReceivedEventArgs(SsmpMessage message)
        {
            this.Message = message;
        }

        public SsmpMessage Message { get; }

        public static SsmMessageReceivedEventArgs Create(SsmpMessage message)
        {
            return new SsmMessageReceivedEventArgs(message);
        }
    }
}
