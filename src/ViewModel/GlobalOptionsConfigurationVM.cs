/*
 * View model for the general settings tab. It manages two global notification filters: a
 * comma-separated list of accounts and a comma-separated list of document-type shortcuts.
 * LoadConfigAsync fetches the stored globals and the available document types, then
 * ResetEditedData copies them into editable collections. Edit and Cancel both rebuild those copies
 * from the cached globals. Save joins the copies back into strings and updates the cache only when
 * the service reports success. A CollectionChanged handler keeps each
 * DocumentTypeFilter.IsSelected flag in step with membership in SelectedEditedDocumentTypesFilter.
 */
using DevExpress.Mvvm;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public abstract class BasePropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is given. The
        /// setters in this file pass nameof explicitly. The null-conditional invoke makes raising
        /// safe when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    public class GlobalOptionsConfigurationVM : BasePropertyChanged, ITab
    {
        #region Commands
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand EditCommand { get; set; }
        public DelegateCommand<AccountFilter> RemoveAccountFilterItemCommand { get; set; }
        #endregion
        #region Properties
        public string Name => "Ogólne";
        public bool EditMode
        {
            get => editMode;
            set
            {
                // ViewMode is computed from editMode and has no setter of its own, so change
                // notification is raised for it here as well. Both notifications fire even when
                // the value does not change.
                editMode = value;
                OnPropertyChanged(nameof(EditMode));
                OnPropertyChanged(nameof(ViewMode));
            }
        }

        public bool CanSaveConfiguration
        {
            get => canSaveConfiguration;
            set
            {
                canSaveConfiguration = value;
                OnPropertyChanged(nameof(CanSaveConfiguration));
            }
        }
        #endregion

        #region Parameters
        private bool editMode;
        private bool canSaveConfiguration;
        /// <summary>
        /// Holds the last loaded or successfully saved filter strings. The Edited collections are
        /// working copies rebuilt from it.
        /// </summary>
        private NotificationGlobals globals;

        public ObservableCollection<DocumentTypeFilter> EditedDocumentTypesFilter { get; set; }
        /// <summary>
        /// Holds the subset of EditedDocumentTypesFilter items that are selected. Adding to or
        /// removing from it flips IsSelected through the CollectionChanged handler.
        /// </summary>
        public ObservableCollection<DocumentTypeFilter> SelectedEditedDocumentTypesFilter { get; set; }
        public ObservableCollection<AccountFilter> EditedAccountsFilter { get; set; }
        private AccountFilter selectedAccount;
        public AccountFilter SelectedAccount
        {
            get => selectedAccount;
            set
            {
                selectedAccount = value;
                OnPropertyChanged(nameof(SelectedAccount));
            }
        }
        /// <summary>
        /// Stays empty until LoadConfigAsync finishes. A reset before that produces no
        /// document-type rows.
        /// </summary>
        private List<DocumentType> documentTypes;
        #endregion

        #region Services
        public IPaymentNotificationService paymentNotificationService;
        public IShowMessage showMessage;
        public IFkNavigator fkNavigator;
        public IAccountValidatorService accountValidatorService;
        #endregion

        public bool ViewMode => !EditMode;

        public GlobalOptionsConfigurationVM(IShowMessage showMessage, IFkNavigator fkNavigator, IAccountValidatorService accountValidatorService,IPaymentNotificationService paymentNotificationService)
        {
            this.paymentNotificationService = paymentNotificationService;
            this.showMessage = showMessage;
            this.fkNavigator = fkNavigator;
            this.accountValidatorService = accountValidatorService;

            accountValidatorService.AccountExistsInPK("001");

            EditMode = false;
            CanSaveConfiguration = false;
            #region Commands init
            // Save is executable only while in edit mode.
            SaveCommand = new DelegateCommand(SaveConfig, () => EditMode);
            EditCommand = new DelegateCommand(() => 
            {
                // The copies are rebuilt before edit mode starts, so editing always begins from
                // the last saved values.
                ResetEditedData();
                EditMode = CanSaveConfiguration = true;
            });
            CancelCommand = new DelegateCommand(() => 
            {
                EditMode = false;
                // Rebuilding from globals throws away any unsaved changes made during editing.
                ResetEditedData();
            });
            RemoveAccountFilterItemCommand = new DelegateCommand<AccountFilter>((item) =>
            {
                EditedAccountsFilter.Remove(item);
            });
            #endregion
            globals = new NotificationGlobals();
            EditedAccountsFilter = new ObservableCollection<AccountFilter>(); 
            EditedDocumentTypesFilter = new ObservableCollection<DocumentTypeFilter>();
            SelectedEditedDocumentTypesFilter = new ObservableCollection<DocumentTypeFilter>();
            // The handler is attached before any items are added, so the adds made in
            // ResetEditedData also set IsSelected.
            SelectedEditedDocumentTypesFilter.CollectionChanged += SelectedEditedDocumentTypesFilter_CollectionChanged;
            documentTypes = new List<DocumentType>();
        }

        private void SelectedEditedDocumentTypesFilter_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (DocumentTypeFilter item in e.NewItems)
                {
                    item.IsSelected = true;
                }
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (DocumentTypeFilter item in e.OldItems)
                {
                    item.IsSelected = false;
                }
            }
            // Clear on an ObservableCollection raises Reset without OldItems. Because of that,
            // every item in EditedDocumentTypesFilter is unmarked instead of only the removed
            // ones. Replace and Move actions are ignored.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in this.EditedDocumentTypesFilter)
                {
                    item.IsSelected = false;
                }
            }
        }

        private void ResetEditedData()
        {
            EditedAccountsFilter.Clear();
            // Empty entries are dropped, but whitespace is not trimmed. For example,
            // "202,201,,203" becomes 202, 201, 203, which is then sorted to 201, 202, 203.
            List<string> customFilterAccounts = new List<string>(globals.AccountsFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            customFilterAccounts.Sort();
            customFilterAccounts.ForEach(x => EditedAccountsFilter.Add(new AccountFilter() { Account = x }));

            EditedDocumentTypesFilter.Clear();
            // EditedDocumentTypesFilter has already been cleared at this point. The Reset handler
            // therefore finds nothing to unmark, and the old filter objects are discarded.
            SelectedEditedDocumentTypesFilter.Clear();
            List<string> customFilterDocTypes = new List<string>(globals.DocumentTypesFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (var documentType in documentTypes)
            {
                var isSelected = false;
                // Shortcuts are matched by exact string. With "FV,KP", only the types whose
                // Shortcut equals "FV" or "KP" start out selected.
                if (customFilterDocTypes.Contains(documentType.Shortcut))
                {
                    isSelected = true;
                }
                var documentTypeFilter = new DocumentTypeFilter { DocumentType = documentType, IsSelected = isSelected };
                EditedDocumentTypesFilter.Add(documentTypeFilter);
                if (isSelected) 
                {
                    SelectedEditedDocumentTypesFilter.Add(documentTypeFilter);
                }
            }


        }


        public async Task LoadConfigAsync()
        {
            // The two service calls run one after the other on thread-pool threads. When this
            // method is awaited from the UI thread, ResetEditedData runs back on that thread,
            // where the observable collections can be changed.
            globals = await Task.Run(() => paymentNotificationService.GetGlobals());

            documentTypes = await Task.Run(() => paymentNotificationService.GetRepositoryDocumentTypes());

            ResetEditedData();
        }

        private void SaveConfig()
        {
            var toSave = new NotificationGlobals
            {
                AccountsFilter = string.Join(",", EditedAccountsFilter.Where(x => !string.IsNullOrEmpty(x.Account)).GroupBy(x => x.Account).Select(x => x.First().Account)),
                DocumentTypesFilter = string.Join(",", EditedDocumentTypesFilter.Where(x => x.IsSelected).Select(x => x.DocumentType.Shortcut))
            };
            // On a false result, the cached globals stay unchanged and edit mode stays on with the
            // edits intact. Exceptions from the service are not caught here.
            if (paymentNotificationService.UpdateGlobals(toSave))
            {
                globals.AccountsFilter = toSave.AccountsFilter;
                globals.DocumentTypesFilter = toSave.DocumentTypesFilter;
                EditMode = false;
            }
        }
    }
}
