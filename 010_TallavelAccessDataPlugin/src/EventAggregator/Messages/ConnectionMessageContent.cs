namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    /// <summary>
    /// Values are implicit from 0 in declaration order, so reordering members changes their
    /// numbers.
    /// </summary>
    internal enum ConnectionMessageContent
    {
        NoHelloReceived,
        InvalidCredentials,
        WebSocketCouldNotConnect,
        HelloReceived,
        LoginSuccessful,
        ClientInfoReceived,
        ServerDisconnect,
        ClientDisconnect,
        DuplicateSession,
        // The names the socket wrapper reports a close with: a log off by the user, a loss of the server.
        LoggedOff = ClientDisconnect,
        ConnectionLost = ServerDisconnect
    }
}
