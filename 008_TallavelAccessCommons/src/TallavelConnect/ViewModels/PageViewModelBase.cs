/*
 * Base for page view models that form a tree: each page builds its child pages on demand through
 * CreatePages, tracks one selected child, and passes open and close notifications down the tree.
 * Selecting a child closes the previous selection and opens the new one. Those calls set
 * IsCurrentPage on that page and tell its children through SuperPageWillBeOpened or
 * SuperPageWillBeClosed, which recurse to all descendants. CloseCommand raises RequestClose so an
 * owner can drop the page, and Dispose clears the selection before disposing every child.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    public abstract class PageViewModelBase : ViewModelBase
    {
        #region Fields

        private bool isCurrentPage;
        private RelayCommand closeCommand;
        private Collection<PageViewModelBase> pages;
        private PageViewModelBase selectedPage;

        #endregion Fields

        public abstract string DisplayName { get; }

        public abstract bool IsValid();

        /// <summary>
        /// Raised when this workspace should be removed from the UI.
        /// </summary>
        public event EventHandler RequestClose;

        #region Properties

        public bool IsCurrentPage
        {
            get { return this.isCurrentPage; }

            set
            {
                if (value == this.isCurrentPage)
                {
                    return;
                }

                this.isCurrentPage = value;

                this.OnPropertyChanged("IsCurrentPage");
            }
        }

        /// <summary>
        /// Returns the command that, when invoked, attempts
        /// to remove this workspace from the user interface.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance; its parameter is ignored and executing it only raises RequestClose.
                return this.closeCommand ?? (this.closeCommand = new RelayCommand(
                                                                    param => this.OnRequestClose()));
            }
        }

        public Collection<PageViewModelBase> Pages
        {
            get
            {
                if (this.pages != null)
                {
                    return this.pages;
                }

                // The field is assigned before CreatePages runs, so an override that reads Pages
                // gets this same collection instead of re-entering this branch.
                this.pages = new Collection<PageViewModelBase>();

                this.CreatePages();

                return this.pages;
            }
        }

        public PageViewModelBase SelectedPage
        {
            get { return this.selectedPage; }

            set
            {
                if (this.selectedPage == value)
                {
                    return;
                }

                // The old page is closed before the field changes and the new one is opened after
                // it. Either side may be null, and PropertyChanged fires only after both
                // notifications.
                this.selectedPage?.PageWillBeClosed();
                this.selectedPage = value;
                this.selectedPage?.PageWillBeOpened();

                this.OnPropertyChanged("SelectedPage");
            }
        }

        #endregion Properties

        protected Dispatcher Dispatcher
        {
            // Always the application's UI dispatcher, whichever thread reads it.
            get { return Application.Current.Dispatcher; }
        }

        /// <summary>
        /// In the base implementation, only this page's IsCurrentPage changes;
        /// SuperPageWillBeClosed just forwards to deeper pages.
        /// </summary>
        public virtual void PageWillBeClosed()
        {
            this.IsCurrentPage = false;

            if (this.Pages == null)
            {
                return;
            }

            // ToArray iterates a snapshot, so a child's handler can change Pages without breaking
            // the loop.
            foreach(var page in this.Pages.ToArray())
            {
                page.SuperPageWillBeClosed();
            }
        }

        public virtual void PageWillBeOpened()
        {
            this.IsCurrentPage = true;

            if (this.Pages == null)
            {
                return;
            }

            foreach (var page in this.Pages)
            {
                page.SuperPageWillBeOpened();
            }
        }

        public virtual void SuperPageWillBeClosed()
        {
            if (this.Pages == null)
            {
                return;
            }

            foreach (var page in this.Pages)
            {
                page.SuperPageWillBeClosed();
            }
        }

        public virtual void SuperPageWillBeOpened()
        {
            if (this.Pages == null)
            {
                return;
            }

            foreach (var page in this.Pages)
            {
                page.SuperPageWillBeOpened();
            }
        }

        /// <summary>
        /// Closes this page first, then recurses so every descendant also runs PageWillBeClosed and
        /// ends with IsCurrentPage set to false.
        /// </summary>
        public void CloseAllPages()
        {
            this.PageWillBeClosed();

            if (this.Pages == null)
            {
                return;
            }

            foreach (var page in this.Pages)
            {
                page.CloseAllPages();
            }
        }

        public virtual void Reset()
        { }

        #region Private Helpers

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the selection first sends PageWillBeClosed to the selected child before
                // it is disposed.
                this.SelectedPage = null;

                // Each child is detached from the collection before its own Dispose runs; the loop
                // ends when the collection is empty.
                while (this.Pages.Count > 0)
                {
                    var item = this.Pages[0];
                    this.Pages.Remove(item);
                    item.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Override to fill Pages; it runs once, on the first read of Pages.
        /// </summary>
        protected virtual void CreatePages()
        { }

        private void OnRequestClose()
        {
            this.RequestClose?.Invoke(this, EventArgs.Empty);
        }
        #endregion Private Helpers
    }
}
