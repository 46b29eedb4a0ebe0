/*
 * Message naming which setting changed. Create does not set BooleanValue, so it stays false unless
 * the sender assigns it afterwards.
 */
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class SettingsChangedMessage : MessagingParameter
{
    private SettingsChangedMessage(object sender, ChangedSetting changedSetting) : base(sender)
    {
        ChangedSetting = changedSetting;
    }

    public ChangedSetting ChangedSetting { get; }

    public bool BooleanValue { get; set; }

    public static SettingsChangedMessage Create(object sender, ChangedSetting changedSetting)
    {
        return new SettingsChangedMessage(sender, changedSetting);
    }
}
