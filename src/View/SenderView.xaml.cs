/*
 * Displays payment notifications from SenderVM in a DevExpress grid and connects the grid and
 * toolbar to the view model. The constructor sets SenderVM as the DataContext and fills two
 * toolbar item lists with command wrappers: the main list holds the view-model commands plus a
 * local Excel export, and the second holds a single command that clears VM.SendMode. On Loaded,
 * the control takes focus, restores the saved grid layout and starts loading records. On Unloaded,
 * it writes the layout back under the same per-user setting key, so column arrangements survive
 * between sessions.
 */
using DevExpress.Xpf.Grid;
using Sage.PL.App.Interfaces.Commands;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    public partial class SenderView : UserControl, IDisposable, ICustomZoomAreas
    { 
        #region ICommands
        public System.Windows.Input.ICommand ExportExcelCommand { get; set; }
        public System.Windows.Input.ICommand BreakCommand { get; set; }
        #endregion 

        private readonly SenderVM VM;
        public List<ICommandPlugin<object>> MenuToolbarCommands;

        public SenderView(SenderVM VM)
        {
            InitializeComponent();
            this.VM = VM;
            DataContext = VM;

            #region Init ICommands
            MenuToolbarCommands = new List<ICommandPlugin<object>>();
            // CanExecute reads VM.Notifications.Count, so export is available only while at least
            // one notification is loaded.
            ExportExcelCommand = new DevExpress.Mvvm.DelegateCommand(ExportExcel, () => VM.Notifications.Count > 0);

            // Both delegates passed to each wrapper return true unconditionally. Any enabling
            // logic therefore comes from the wrapped command itself.
            MenuToolbarCommands.Add(new GesturedCommandWrapperPlugin<object>(VM.RefreshCommand, () => true, () => true)
            {
                ToolbarTipContent = "Odśwież",
                HeaderInfo = "Odśwież",
                ImageSourceName = "RefreshIcon2",
            });
            MenuToolbarCommands.Add(new GesturedCommandWrapperPlugin<object>(VM.ShowMessageCommand, () => true, () => true)
            {
                ToolbarTipContent = "Pokaż wiadomość",
                HeaderInfo = "Pokaż wiadomość",
                ImageSourceName = "PreviewIcon",
            });
            MenuToolbarCommands.Add(new GesturedCommandWrapperPlugin<object>(VM.SendCommand, () => true, () => true)
            {
                ToolbarTipContent = "Wyślij zaznaczone",
                HeaderInfo = "Wyślij zaznaczone",
                ImageSourceName = "MailIcon",
            });
            MenuToolbarCommands.Add(new GesturedCommandWrapperPlugin<object>(ExportExcelCommand, () => true, () => true)
            {
                ToolbarTipContent = "Eksport",
                HeaderInfo = "Eksport",
                ImageSourceName = "ExcelIcon",
            });
            toolbarButtons.ItemsSource = MenuToolbarCommands;

            var breakButtonsList = new List<ICommandPlugin<object>>();
            // This command has no CanExecute predicate. It only sets VM.SendMode to false, which
            // is also what Dispose does.
            BreakCommand = new DevExpress.Mvvm.DelegateCommand(() => VM.SendMode = false);
            breakButtonsList.Add(new GesturedCommandWrapperPlugin<object>(BreakCommand, () => true, () => true)
            {
                ToolbarTipContent = "Przerwij",
                HeaderInfo = "Przerwij",
                ImageSourceName = "CloseIcon",
            });
            breakButtons.ItemsSource = breakButtonsList;
            #endregion
        }

        /// <summary>
        /// Writes the grid's current view to an .xlsx file the user picks. It then offers to open
        /// the file, but only if Excel is registered on the machine.
        /// </summary>
        private void ExportExcel()
        {
            Stream gridStream = null;
            string filePath = "";

            using(System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
            {
                sfd.Filter = "*.xlsx|*.xlsx";
                sfd.FileName = "Powiadomienia";
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // OpenFile creates or overwrites the chosen file. The stream is closed right
                    // after export so the file handle is released before Excel tries to open it.
                    if ((gridStream = sfd.OpenFile()) != null)
                    {
                        filePath = sfd.FileName;
                        MainGrid.View.ExportToXlsx(gridStream);
                        gridStream.Close();
                    }
                    // GetTypeFromProgID returns null when no COM class is registered under that
                    // ProgID. In that case the user only gets a completion message instead of the
                    // open prompt.
                    if (Type.GetTypeFromProgID("Excel.Application") != null)
                    {
                        if (VM.showMessageService.ShowQuestion("Zakończono eksport danych do Excela.\nCzy chcesz otworzyć plik?") == MessageResult.Yes)
                            Process.Start("Excel.exe", "\"" + filePath + "\"");
                    }
                    else
                    {
                        VM.showMessageService.ShowMessage("Zakończono eksport danych do Excela.");
                    }
                }
            }
        }

        private void RestoreGridLayout()
        {
            var layoutSetting = VM.commonLayoutSettingsService.ReadLayoutSetting("FKF", "PaymentNotificationsModule_SenderViewGridLayout", true);
            // A missing setting or a null value both become an empty string. The grid then keeps
            // the layout defined in XAML.
            var layoutExpression = layoutSetting?.Value ?? "";
            if (!string.IsNullOrEmpty(layoutExpression))
            {
                // The layout is stored as text, so it is encoded back to UTF-8 bytes to give
                // RestoreLayoutFromStream a stream to read.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layoutExpression)))
                {
                    MainGrid.RestoreLayoutFromStream(stream);
                }
            }
        }

        private void SaveGridLayout()
        {
            var layout = "";
            // Zapisywanie layoutu
            using (var stream = new MemoryStream())
            {
                MainGrid.SaveLayoutToStream(stream);
                // SaveLayoutToStream leaves the position at the end of the stream. Without
                // rewinding, ReadToEnd would return an empty string and nothing would be saved.
                stream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(stream))
                    layout = reader.ReadToEnd();
            }
            // The setting needs a UserId, so the save is skipped when no user is logged in or when
            // the grid produced no layout text.
            if (layout != "" && VM.loginService.CurrentUser != null)
            {
                // App and SettingKey match the values RestoreGridLayout reads, which is what makes
                // the layout round-trip.
                var setting = new CommonUserSetting
                {
                    App = "FKF",
                    Irremovable = false,
                    LastUsed = true,
                    SettingKey = "PaymentNotificationsModule_SenderViewGridLayout",
                    SettingName = "DefaultView",
                    UserId = VM.loginService.CurrentUser.Id,
                    Value = layout
                };
                VM.commonLayoutSettingsService.SaveLayoutSetting(setting);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is taken first so that key presses inside the control reach the PreviewKeyDown
            // handler. The load call is not awaited, so Loaded returns while records are still
            // loading.
            Focus();
            RestoreGridLayout();
            VM.LoadNotificationRecordsAsync();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SaveGridLayout();
        }

        public void Dispose()
        {
            VM.SendMode = false;
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 does nothing while the loading panel is shown. This keeps a refresh from starting
            // on top of a load that is still running. The key event is not marked handled.
            if(!VM.ShowLoadingPanel)
            {
                if (e.Key == Key.F5)
                    VM.RefreshData();
            }
        }
    }
}
