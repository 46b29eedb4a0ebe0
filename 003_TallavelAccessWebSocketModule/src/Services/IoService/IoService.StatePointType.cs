/*
 * IO state-point kinds; NotImplemented is value 0, so an unset field reads as NotImplemented. This
 * is a separate type from Protocol.Payload.StatePointType despite the shared name.
 */
namespace Tallavel.Access.WebSocketModule.Services.IoService
{
    public enum StatePointType
    {
        NotImplemented,
        Uniprog1,
        Uniprog2,
        UniprogButtonPress,
        UniprogButtonHold,
        Operating,
        Dooropener,
        Lock,
        Bolt,
        ZkNv,
        Zk12V,
        Impuls,
        Delta,
        Ima,
        AughDim,
        Output5,
        Buzzer
    }
}
