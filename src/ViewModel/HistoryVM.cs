/*
 * Backs a history screen that lists the payment notifications sent within a date range. The
 * constructor reads the notification configuration once, and LoadHistoryRecordsAsync asks the
 * service for each configured profile's history between StartDate and EndDate. It gathers the
 * results off the calling thread, then replaces the contents of Notifications. ShowMessage opens
 * the selected notification in a message view, and ShowDocument opens the document a notification
 * refers to. Both work on notification instances taken from that collection.
 */
using DevExpress.Mvvm;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Styles.Generic.Behaviors;
using Sage.PL.FK.Api.PaymentNotificationSender.Common;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.View;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public class HistoryVM : BasePropertyChanged
    {
        public ICommonLayoutSettingsService commonLayoutSettingsService;
        public ILoginService loginService;
        public IShowMessage showMessageService;
        private IServiceFactory serviceFactory;
        private IShellNavigator shellNavigator;
        private IFkNavigator fkNavigator;

        private string reportTitle;
        public string ReportTitle
        {
            get { return reportTitle; }
            set
            {
                reportTitle = value;
                OnPropertyChanged("ReportTitle");
            }
        }

        private string waitIndicatorText;
        public string WaitIndicatorText
        {
            get { return waitIndicatorText; }
            set
            {
                waitIndicatorText = value;
                OnPropertyChanged("WaitIndicatorText");
            }
        }

        private bool showLoadingPanel;
        public bool ShowLoadingPanel
        {
            get { return showLoadingPanel; }
            set
            {
                showLoadingPanel = value;
                OnPropertyChanged("ShowLoadingPanel");
            }
        }

        private Notification selectedNotification;
        public Notification SelectedNotification
        {
            get { return selectedNotification; }
            set
            {
                selectedNotification = value;
                OnPropertyChanged("SelectedNotification");
            }
        }

        private DateTime startDate;
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                // Raises the change only on a real change, so assigning the same date again sends
                // no notification.
                if (value != startDate)
                {
                    startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        private DateTime endDate;
        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                if (value != endDate)
                {
                    endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        public ObservableCollection<Notification> Notifications { get; set; }
        public DelegateCommand ShowCommand { get; set; }
        public DelegateCommand<object> ShowDocumentCommand { get; set; }

        private IPaymentNotificationService paymentNotificationService;
        /// <summary>
        /// Read once in the constructor, so later loads use this profile list and not a fresh one.
        /// </summary>
        private NotificationConfig NotificationConfig;

        public HistoryVM(IServiceFactory serviceFactory, IShellNavigator shellNavigator, IShowMessage showMessage,
            ICommonLayoutSettingsService commonLayoutSettingsService, ILoginService loginService, IFkNavigator fkNavigator, IPaymentNotificationService paymentNotificationService)
        {
            this.serviceFactory = serviceFactory;
            this.shellNavigator = shellNavigator;
            this.showMessageService = showMessage;
            this.commonLayoutSettingsService = commonLayoutSettingsService;
            this.loginService = loginService;
            this.fkNavigator = fkNavigator;
            this.paymentNotificationService = paymentNotificationService;

            Notifications = new ObservableCollection<Notification>();
            WaitIndicatorText = "Trwa ładowanie danych...";
            ReportTitle = Consts.HISTORY_TITLE;
            NotificationConfig = paymentNotificationService.GetNotificationConfig();
            ShowCommand = new DelegateCommand(ShowMessage);
            ShowDocumentCommand = new DelegateCommand<object>(ShowDocument);

            // Today is midnight, so StartDate is 23:59:59 of the previous day and EndDate is
            // 23:59:59 of today; for today at 00:00 the range covers just under one day.
            StartDate = DateTime.Today.AddSeconds(-1);
            EndDate = DateTime.Today.AddDays(1).AddSeconds(-1);
        }

        public async Task LoadHistoryRecordsAsync()
        {
            // Results go into this local list inside the worker task, so the bound Notifications
            // collection is not modified from the worker thread.
            List<Notification> data = new List<Notification>();
            ShowLoadingPanel = true;
            try
            {
                await Task.Run(() =>
                {
                    // Each profile's history is appended in configuration order, with no sorting
                    // or removal of duplicates across profiles.
                    foreach (var x in NotificationConfig.NotificationProfiles)
                    {
                        data.AddRange(paymentNotificationService.GetNotificationHistory(x, StartDate, EndDate));
                    }
                });
            }
            catch (Exception ex)
            {
                // Shows only the first 500 characters of the exception text, so a 1200-character
                // trace is cut to 500. Profiles queried before the failure keep their rows in
                // data, and those rows are still shown below.
                string errorMessage = ex.ToString();
                int maxCharacters = 500;
                errorMessage = errorMessage.Length > maxCharacters ? errorMessage.Substring(0, maxCharacters) : errorMessage;
                showMessageService.ShowError("Błąd przy pobieraniu danych:\n" + errorMessage);
            }

            // Cleared only after the await, so a load that overlaps another shows one result.
            Notifications.Clear();
            foreach (var item in data)
            {
                Notifications.Add(item);
            }
            // Reached on success and after a handled failure alike, so the panel is always hidden
            // once the load ends.
            ShowLoadingPanel = false;
        }

        public void RefreshData()
        {
            // Starts the load without awaiting it, so this returns before the data arrives and
            // callers cannot see when it finishes.
            LoadHistoryRecordsAsync();
        }

        public void ShowMessage()
        {
            if (SelectedNotification == null)
            {
                showMessageService.ShowWarning("Wybierz wiadomość do pokazania");
                return;
            }
            MessageView msgControl = serviceFactory.Resolve<MessageView>();
            // Content is decoded from the Base64 UTF-8 text in ContentEnc only when empty. It is
            // stored back on the notification, so later openings skip the decoding.
            if (string.IsNullOrEmpty(SelectedNotification.Content))
            {
                SelectedNotification.Content = Encoding.UTF8.GetString(Convert.FromBase64String(SelectedNotification.ContentEnc));
            }
            // The view model receives the same instance held in Notifications.
            msgControl.VM.Notification = SelectedNotification;

            shellNavigator.ShowView(() => msgControl);
            ViewHelper.SetTitle(msgControl, "Treść wiadomości");
        }

        private void ShowDocument(object o)
        {
            // The command parameter is expected to be a Notification; a null parameter does
            // nothing.
            if (o != null)
            {
                Notification notification = o as Notification;
                fkNavigator.OpenDocument(notification.YearId, notification.DocumentSource, notification.DocumentId, notification.PosNumber);
            }
        }
    }
}
