/*
 * Code-behind for the notification options editor. It takes its view model from DataContext,
 * starts loading the configuration when loaded, and offers to save pending edits when unloaded.
 * For the account filter grid it adds blank rows, fills accounts from the chart-of-accounts
 * picker, and checks entered accounts with the view model's validator, setting
 * CanSaveConfiguration and per-row error flags. Rows of the document-type grid can change
 * selection only in edit mode.
 */
using DevExpress.Xpf.Grid;

using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;

using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    /// <summary>
    /// Logika interakcji dla klasy GlobalOptionsConfigurationView.xaml
    /// </summary>
    public partial class GlobalOptionsConfigurationView : UserControl
    {
        /// <summary>
        /// Assigned only in DataContextChanged, and only when DataContext is a
        /// GlobalOptionsConfigurationVM; every handler below reads it.
        /// </summary>
        GlobalOptionsConfigurationVM VM;
        public GlobalOptionsConfigurationView()
        {
            InitializeComponent();
        }

        private void MainCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            VM.LoadConfigAsync();
        }

        private void MainCtrl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                if (this.DataContext is GlobalOptionsConfigurationVM)
                {
                    VM = (this.DataContext as GlobalOptionsConfigurationVM);
                }
            }
        }

        private void MainCtrl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The question is asked only in edit mode because of short-circuit evaluation. Yes
            // runs SaveCommand; any other answer drops the edits. Edit mode is cleared in both
            // cases.
            if (VM.EditMode && VM.showMessage.ShowQuestion("Czy zapisać konfigurację powiadomień?") == Sage.PL.Common.Interfaces.MessageResult.Yes)
            {
                VM.SaveCommand.Execute(null);
            }
            VM.EditMode = false;
        }

        private void NewAccountFilterRowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Keeps at most one blank row: if any row's Account is null or empty, the click adds
            // nothing.
            if (VM.EditedAccountsFilter.Any(x => string.IsNullOrEmpty(x.Account)))
                return;

            VM.EditedAccountsFilter.Add(new AccountFilter());
        }

        private void BtnChooseAccountFromPlan_Click(object sender, RoutedEventArgs e)
        {
            string accForEditor = VM.SelectedAccount.Account;
            // Prefers the value typed in the open cell editor over the committed row value, so the
            // picker starts from what the user currently sees.
            if (AccountsGrid.View.ActiveEditor is not null && AccountsGrid.View.ActiveEditor.EditValue is not null)
            {
                accForEditor = AccountsGrid.View.ActiveEditor.EditValue?.ToString();
            }

            VM.fkNavigator.ChooseAccountFromPlan(ownerWindow: this,
                                                 selectedAccount: accForEditor,
                                                 onSelectAction: (accountId, accountCode) =>
                                                 {
                                                     if (!string.IsNullOrEmpty(accountCode))
                                                     {
                                                         // Removes every "-x" occurrence from the chosen code
                                                         // before it is stored.
                                                         accountCode = accountCode.Replace("-x", "");
                                                     }
                                                     // With an editor open, the code goes through the
                                                     // editor and CommitEditing, like a typed value.
                                                     // Otherwise it is written straight to the selected
                                                     // row's Account.
                                                     if (AccountsGrid.View.ActiveEditor is not null)
                                                     {
                                                         AccountsGrid.View.ActiveEditor.EditValue = accountCode;
                                                         AccountsGrid.View.CommitEditing();
                                                     }
                                                     else
                                                     {
                                                         VM.SelectedAccount.Account = accountCode;
                                                     }
                                                 });
        }

        private void Account_Validate(object sender, GridCellValidationEventArgs e)
        {
            // Saving is disabled first and re-enabled only when the validator finds the account in
            // the chart of accounts, so the flag reflects the last validated cell.
            VM.CanSaveConfiguration = false;
            var valueRow = e.Row as AccountFilter;
            var account = (string)e.Value;
            if (!VM.accountValidatorService.AccountExistsInPK(account))
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = "Konto nie występuje w planie kont";
                if (valueRow != null)
                    valueRow.IsError = true;
            }            
            else
            {
                VM.CanSaveConfiguration = true;
                if (valueRow != null)
                    valueRow.IsError = false;
            }
        }

        private void AccountsFilterView_HiddenEditor(object sender, EditorEventArgs e)
        {
            // Closing the Account editor re-enables saving and clears the row's error flag.
            if(e.Column.FieldName == "Account")
            {
                VM.CanSaveConfiguration = true;
                var valueRow = e.Row as AccountFilter;
                if (valueRow != null)
                    valueRow.IsError = false;
            }
        }

        private void DocumentTypesFilterView_CanSelectRow(object sender, CanSelectRowEventArgs e)
        {
            // Outside edit mode, rows can be neither selected nor deselected.
            e.CanSelectRow = VM.EditMode;
        }

        private void DocumentTypesFilterView_CanUnselectRow(object sender, CanUnselectRowEventArgs e)
        {
            e.CanUnselectRow = VM.EditMode;
        }
    }    
}
