/*
 * Holds a text message draft: the recipient text, header, body and a failure flag. Each property
 * raises a change notification only when its value really changes, using ordinal comparison for
 * strings. Dropping a contact onto the area appends that contact's display name to the
 * comma-separated recipient text, and cancelling resets every field. The can-execute checks of all
 * three commands return true.
 */
namespace Tallavel.Access.Commons.TextMessageArea.ViewModels
{
    using System;
    using System.Windows.Input;

    using Tallavel.Access.BusinessLogic.ContactHandling;
    using Tallavel.Access.Commons.TallavelConnect.ViewModels;
    using Tallavel.Access.ControlLibrary.Commands;
    using Tallavel.Access.ControlLibrary.Other.DragAndDrop;

    public class TextMessageAreaViewModel : PageViewModelBase
    {
        private string targetContactName;

        private string messageText;

        private string messageHeaderText;

        private string messageFailedText;

        private bool messageFailed;

        public TextMessageAreaViewModel()
        {
            // All three can-execute delegates return true, so the commands are always enabled.
            this.SendMessageCommand = new RelayCommand(_ => OnSendMessage(), _ => CanSendMessage());
            this.CancelWritingMessageCommand = new RelayCommand(_ => this.CancelWritingMessage(), _ => CanCancelWritingMessage());
            this.DroppedCommand = new RelayCommand(this.ExecuteDroppedCommand, _ => CanExecuteDroppedCommand());
        }

        public override string DisplayName => "TextMessageAreaViewModel";

        #region ICommands

        public ICommand SendMessageCommand { get; }

        public ICommand CancelWritingMessageCommand { get; }

        public ICommand DroppedCommand { get; }

        #endregion

        public string TargetContactName
        {
            get => this.targetContactName;

            set
            {
                // Ordinal comparison means a value that differs only in letter case still counts
                // as a change and raises a notification.
                if (string.Equals(this.targetContactName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.targetContactName = value;

                this.OnPropertyChanged(nameof(this.TargetContactName));
            }
        }

        public string MessageText
        {
            get => this.messageText;

            set
            {
                if (string.Equals(this.messageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.messageText = value;

                this.OnPropertyChanged(nameof(this.MessageText));
            }
        }

        public string MessageHeaderText
        {
            get => this.messageHeaderText;

            set
            {
                if (string.Equals(this.messageHeaderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.messageHeaderText = value;

                this.OnPropertyChanged(nameof(this.MessageHeaderText));
            }
        }

        public string MessageFailedText
        {
            get => this.messageFailedText;

            set
            {
                if (string.Equals(this.messageFailedText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.messageFailedText = value;

                this.OnPropertyChanged(nameof(this.MessageFailedText));
            }
        }

        public bool MessageFailed
        {
            get => this.messageFailed;

            set
            {
                if (this.messageFailed == value)
                {
                    return;
                }

                this.messageFailed = value;

                this.OnPropertyChanged(nameof(this.MessageFailed));
            }
        }

        public override bool IsValid()
        {
            return true;
        }

        private static bool CanSendMessage()
        {
            return true;
        }

        private static bool CanCancelWritingMessage()
        {
            return true;
        }

        private static bool CanExecuteDroppedCommand()
        {
            return true;
        }

        /// <summary>
        /// Appends the contact's display name to the comma-separated recipient text unless that
        /// text already lists it. E.g. "Anna" plus Bob gives "Anna, Bob", and dropping Bob again
        /// leaves it unchanged. A null or empty start gives just "Bob".
        /// </summary>
        private static string CreateTotalAddress(ContactViewModel viewModel, string actualTargetContactName)
        {
            var toReturn = actualTargetContactName ?? string.Empty;

            var addDisplayName = viewModel.DisplayName;
            // Each comma-separated segment is trimmed before comparison. For example, "Anna, Bob"
            // splits into "Anna" and " Bob", and " Bob" still matches Bob.
            if (Array.Exists(toReturn.Split(','), name => string.Equals(name.Trim(), addDisplayName, StringComparison.Ordinal)))
            {
                return toReturn;
            }

            // The separator is added only when there was existing text. A null start was already
            // mapped to empty above, so both checks agree.
            if (!string.IsNullOrEmpty(actualTargetContactName))
            {
                toReturn += ", ";
            }

            toReturn += addDisplayName;

            return toReturn;
        }

        private static void OnSendMessage()
        {
        }

        private void CancelWritingMessage()
        {
            if (!CanCancelWritingMessage())
            {
                return;
            }

            this.ClearInputedData();
        }

        /// <summary>
        /// Each assignment raises its own notification, but only for fields that were not already
        /// at the reset value.
        /// </summary>
        private void ClearInputedData()
        {
            this.MessageFailed = false;
            this.TargetContactName = string.Empty;
            this.MessageHeaderText = string.Empty;
            this.MessageText = string.Empty;
        }

        /// <summary>
        /// Ignores any drop whose payload is not a drag-drop object that carries a contact view
        /// model.
        /// </summary>
        private void ExecuteDroppedCommand(object parameter)
        {
            if (!CanExecuteDroppedCommand())
            {
                return;
            }

            if (!(parameter is DragDropObject ddb))
            {
                return;
            }

            if (!(ddb.DragObject is ContactViewModel contactsViewModelToAdd))
            {
                return;
            }

            // Feeds the current recipient text back in, so repeated drops accumulate names and
            // skip duplicates.
            this.TargetContactName = CreateTotalAddress(contactsViewModelToAdd, this.TargetContactName);
        }
    }
}
