namespace Tallavel.Access.BusinessLogic.SubscriptionHandling
{
    /// <summary>
    /// No explicit values, so reordering changes the underlying numbers.
    /// </summary>
    public enum SubscriptionType
    {
        Presence,

        DotNotDisturb,

        Redirection,

        SwitchContact,

        Doormatic,

        CallField,

        ContactList,

        CameraStatus,

        DoorVideoStatus,

        CallDetails,

        // The camera subscription kept under the "_DVS" key.
        Camera = DoorVideoStatus,

        // The automation (switch contact) subscription, as the softphone names it.
        Automation = SwitchContact,
    }
}
