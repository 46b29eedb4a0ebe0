/*
 * Contract for a receiver on a local address and port that fills a SmartJitterBuffer with RTP
 * frames; Start reports success.
 */
using GarriTor.Rtp;
using System;
using System.Net;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    internal interface IRtpReceiver : IDisposable
    {
        string Id { get; }

        bool IsRunning { get; }

        SmartJitterBuffer<RtpFrame> JitterBuffer { get; }

        IPAddress LocalIpAddress { get; }

        int Port { get; }

        bool Start();

        void Stop();
    }
}
