/*
 * Contract for a decoder with an Id, started with a DecoderConfig and stopped.
 */
using System;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    internal interface IVideoDecoder : IDisposable
    {
        string Id { get; }

        void Start(DecoderConfig decoderConfig);

        void Stop();
    }
}
