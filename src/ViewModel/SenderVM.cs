/*
 * Drives the payment notification sending screen: it loads pending notifications from the payment
 * notification service on a background task, flags those that cannot be sent, lets the user choose
 * items, then generates and sends the messages, previews a message or opens its source document.
 * Selection is held in two places kept in step, each item's IsSelected flag and the
 * NotificationsToSend collection, whose change handler sets the flag. The config is read in the
 * constructor and again on every refresh, and SendMode also serves as the flag that lets a running
 * send stop early.
 */
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System;
using System.Linq;
using Symfonia.Common.Subjects.Company;
using DevExpress.Mvvm;
using System.Windows.Automation;
using System.Threading.Tasks;
using Sage.PL.Users.Interfaces.Services;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.FK.Api.PaymentNotificationSender.View;
using Sage.PL.Common.Styles.Generic.Behaviors;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public class SenderVM : BasePropertyChanged
    {
        private string waitIndicatorText;
        private bool showLoadingPanel;
        private bool sendMode;
        private string reportTitle;
        private NotificationData selectedNotification;
        private IServiceFactory serviceFactory;
        private readonly App.Interfaces.IShellNavigator shellNavigator;
        public ICommonLayoutSettingsService commonLayoutSettingsService;
        public IShowMessage showMessageService;
        public ILoginService loginService;
        private readonly IFkNavigator fkNavigator;
        private readonly IPaymentNotificationService paymentNotificationService;
        /// <summary>
        /// HasNoDocumentTypesSelected is derived from this field, so it is re-raised every time the
        /// field is replaced.
        /// </summary>
        private NotificationConfig NotificationConfig;
        private ICompany companyInfo;
        public string WaitIndicatorText
        {
            get => waitIndicatorText;
            set
            {
                waitIndicatorText = value;
                OnPropertyChanged(nameof(WaitIndicatorText));
            }
        }

        public bool ShowLoadingPanel
        {
            get => showLoadingPanel;
            set
            {
                showLoadingPanel = value;
                OnPropertyChanged(nameof(ShowLoadingPanel));
            }
        }

        public bool SendMode
        {
            get => sendMode;
            set
            {
                sendMode = value;
                OnPropertyChanged(nameof(SendMode));
                OnPropertyChanged(nameof(ViewMode));
            }
        }

        public bool ViewMode => !SendMode;

        /// <summary>
        /// Also true before any config is loaded, because the null-conditional yields null.
        /// </summary>
        public bool HasNoDocumentTypesSelected => string.IsNullOrEmpty(NotificationConfig?.Globals.DocumentTypesFilter);

        public string ReportTitle
        {
            get => reportTitle;
            set
            {
                reportTitle = value;
                OnPropertyChanged(nameof(ReportTitle));
            }
        }

        public NotificationData SelectedNotification
        {
            get => selectedNotification;
            set
            {
                selectedNotification = value;
                OnPropertyChanged(nameof(SelectedNotification));
            }
        }


        public ObservableCollection<NotificationData> Notifications { get; set; }
        public ObservableCollection<NotificationData> NotificationsToSend { get; set; }

        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand SendCommand { get; set; }
        public DelegateCommand ShowMessageCommand { get; set; }
        public DelegateCommand<object> ShowDocumentCommand { get; set; }
        /// <summary>
        /// Lowered while LoadNotificationRecordsAsync swaps in new collections, so a Reset raised
        /// on NotificationsToSend meanwhile leaves IsSelected on the new items untouched.
        /// </summary>
        private bool allowResetCollection = true;

        public SenderVM(IServiceFactory serviceFactory, App.Interfaces.IShellNavigator shellNavigator, IShowMessage showMessage,
            ICommonLayoutSettingsService commonLayoutSettingsService, ILoginService loginService, IFkNavigator fkNavigator, IPaymentNotificationService paymentNotificationService)
        {
            this.serviceFactory = serviceFactory;
            this.shellNavigator = shellNavigator;
            this.showMessageService = showMessage;
            this.commonLayoutSettingsService = commonLayoutSettingsService;
            this.loginService = loginService;
            this.fkNavigator = fkNavigator;
            this.paymentNotificationService = paymentNotificationService;

            SendMode = false;
            Notifications = new ObservableCollection<NotificationData>();
            NotificationsToSend = new ObservableCollection<NotificationData>();
            NotificationsToSend.CollectionChanged += NotificationsToSend_CollectionChanged;

            WaitIndicatorText = "Trwa ładowanie danych...";
            ReportTitle = Common.Consts.SENDER_TITLE + " na dzień " + DateTime.Today.ToString("yyyy-MM-dd");

            // Sending is enabled only for a non-empty list; the command starts the async send
            // without awaiting it.
            SendCommand = new DelegateCommand(() => SendNotificationsAsync(), () => Notifications.Count > 0);
            RefreshCommand = new DelegateCommand(() => RefreshData(), () => true);
            ShowMessageCommand = new DelegateCommand(() => ShowMessage(), () => SelectedNotification != null);
            ShowDocumentCommand = new DelegateCommand<object>((o) => ShowDocument(o));

            NotificationConfig = paymentNotificationService.GetNotificationConfig();
            OnPropertyChanged(nameof(HasNoDocumentTypesSelected));

            // load company info to generate templates
            FCompany.GetCompany(out companyInfo);
        }

        /// <summary>
        /// Keeps IsSelected in line with membership: added items become selected and removed ones
        /// deselected. A Reset carries no list of old items, so it deselects every item of
        /// Notifications instead.
        /// </summary>
        private void NotificationsToSend_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                foreach (var item in e.NewItems)
                {
                   ((NotificationData)item).IsSelected = true;
                }
            if (e.Action == NotifyCollectionChangedAction.Remove)
                foreach (var item in e.OldItems)
                {
                    ((NotificationData)item).IsSelected = false;
                }
            if (e.Action == NotifyCollectionChangedAction.Reset && allowResetCollection)
                foreach (var item in Notifications)
                {
                    item.IsSelected = false;
                }
        }

        public void ShowMessage()
        {
            if (SelectedNotification == null)
            {
                showMessageService.ShowWarning("Wybierz wiadomość do pokazania");
                return;
            }

            MessageView msgControl = serviceFactory.Resolve<MessageView>();

            // Content is generated on demand only while it is empty; once filled, the stored text
            // is shown as is. Without a template nothing can be generated, so the view is not
            // opened.
            if (string.IsNullOrEmpty(SelectedNotification.Notification.Content))
            {
                if (!SelectedNotification.Notification.Definition.HasTemplate)
                {
                    showMessageService.ShowWarning("Brak szablonu do wygenerowania wiadomości");
                    return;
                }

                paymentNotificationService.GenerateMessage(SelectedNotification.Notification, companyInfo);
            }

            msgControl.VM.Notification = SelectedNotification.Notification;

            shellNavigator.ShowView(()=> msgControl);

            ViewHelper.SetTitle(msgControl, "Treść wiadomości");
        }

        public async Task SendNotificationsAsync()
        {
            // Selected items already flagged as errors are never sent; the question appears only
            // when such items exist, and any answer other than Yes cancels.
            if (Notifications.Any(x => x.IsError && x.IsSelected) &&
                showMessageService.ShowQuestion("Na liście są zaznaczone pozycje do wysłania, które nie spełniają wymagań do wysyłki.\nNie zostaną one wysłane. Czy kontynuować?") != MessageResult.Yes)
                return;

            // The mailbox setup is checked once before any work starts, so a bad setup sends
            // nothing.
            if (!paymentNotificationService.CheckSMTPEmailConfiguration())
            {
                showMessageService.ShowError("Konfiguracja skrzynki email jest nieprawidłowa.\nSkonfiguruj skrzynkę w Repozytorium Dokumentów w ustawieniach.");
                return;
            }

            // Loading and sending share one indicator, so the current text is kept and restored at
            // the end.
            var previousWaitIndicatorText = WaitIndicatorText;
            WaitIndicatorText = "Wysyłanie powiadomień";
            ShowLoadingPanel = true;
            SendMode = true;
            List<NotificationData> completed = new List<NotificationData>();

            await Task.Run(() =>
            {
                // Iterates a ToList snapshot of selected, error-free items; items without a
                // template or email are skipped and stay selected.
                foreach (var item in NotificationsToSend.Where(x => x.IsSelected && !x.IsError).ToList())
                {                   
                    if (item.Notification.Definition.HasTemplate && !string.IsNullOrEmpty(item.Notification.Email))
                        try
                        {
                            paymentNotificationService.GenerateMessage(item.Notification, companyInfo);

                            // Only a successful send updates the stored notification and queues
                            // the item for removal; a false result leaves it selected.
                            if (paymentNotificationService.SendMessage(item.Notification))
                            {
                                paymentNotificationService.UpdateNotification(item.Notification);
                                item.IsSelected = false;
                                completed.Add(item);                                
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure marks just this item with its message, and the loop goes
                            // on with the next one.
                            item.ErrorMsg = ex.Message ?? "";
                            item.IsError = true;
                        }

                    // Checked after each item, so setting SendMode to false elsewhere stops the
                    // loop at the next item.
                    if (!SendMode)
                        break;
                }
            });

            // Removal runs after the background loop has finished, on the context the await
            // resumes on, not inside Task.Run.
            foreach (var item in completed)
            {
                Notifications.Remove(item);
            }

            ShowLoadingPanel = false;
            SendMode = false;
            WaitIndicatorText = previousWaitIndicatorText;

            // A full refresh runs only when no error remains, so failed items and their messages
            // otherwise stay visible.
            if (Notifications.FirstOrDefault(x=>x.IsError)==null)
            {
                RefreshData();
            }
        }

        public async Task LoadNotificationRecordsAsync()
        {
            Notifications.Clear();
            var data = new List<NotificationData>();
            var dataToSend = new List<NotificationData>();

            ShowLoadingPanel = true;

            try
            {
                await Task.Run(() =>
                {
                // Settlements are read once and shared by the sent-notification lookup and every
                // active profile.
                var settlementsTable = paymentNotificationService.GetSettlements(NotificationConfig);
                var sent = paymentNotificationService.GetSentNotificationsInfo(NotificationConfig.NotificationProfiles.Where(x => x.IsActive), settlementsTable);

                foreach (var item in NotificationConfig.NotificationProfiles)
                {
                    if (item.IsActive)
                    {
                        foreach (Notification notification in paymentNotificationService.GetNotifications(item, settlementsTable, sent, NotificationConfig))
                        {
                            List<string> errors = new List<string>();
                            var notifData = new NotificationData() { Notification = notification, IsError = false, IsSelected = false };

                            // Problems are collected rather than stopping at the first, so one
                            // message can name them all.
                            if (string.IsNullOrEmpty(notification.Email))
                                errors.Add("brak adresu email");
                            if (notifData.Notification.Definition.SendInvoice && string.IsNullOrEmpty(notifData.Notification.InvoiceName))
                                errors.Add("brak wygenerowanego PDF dokumentu");

                            if (errors.Count > 0)
                            {
                                notifData.IsError = true;

                                var msg = String.Join(", ", errors);
                                // Joins the problems with commas and upper-cases only the first
                                // character: "brak adresu email" and "brak wygenerowanego PDF
                                // dokumentu" become "Brak adresu email, brak wygenerowanego PDF
                                // dokumentu".
                                notifData.ErrorMsg = msg.First().ToString().ToUpper() + msg.Substring(1);
                                notifData.IsSelected = false;
                            }

                            data.Add(notifData);

                            if (notifData.IsSelected)
                            {
                                dataToSend.Add(notifData);
                            }
                        }
                    }
                }
                });
            }
            catch (Exception ex)
            {
                // The exception text is cut to 500 characters plus "..."; afterwards the lists are
                // still rebuilt from whatever items were gathered before the failure.
                var msg = ex.ToString();
                var maxLength = 500;
                msg = msg.Length > maxLength ? msg.Substring(0, maxLength) + "..." : msg;
                showMessageService.ShowError("Błąd przy pobieraniu danych:\n" + msg);
            }

            Notifications = NotificationsToSend = new ObservableCollection<NotificationData>();
            Notifications = new ObservableCollection<NotificationData>(data);
            NotificationsToSend = new ObservableCollection<NotificationData>(dataToSend);
            // The handler is attached again because the constructor's subscription belongs to the
            // replaced collection, and the auto-properties raise no change events themselves,
            // hence the explicit OnPropertyChanged calls.
            allowResetCollection = false;
            NotificationsToSend.CollectionChanged += NotificationsToSend_CollectionChanged;
            OnPropertyChanged(nameof(Notifications));
            OnPropertyChanged(nameof(NotificationsToSend));
            allowResetCollection = true;

            ShowLoadingPanel = false;
        }

        public void RefreshData()
        {
            // The config is reloaded first so the load sees current profiles; the load is not
            // awaited, so this returns before data arrives.
            NotificationConfig = paymentNotificationService.GetNotificationConfig();
            OnPropertyChanged(nameof(HasNoDocumentTypesSelected));
            _ = LoadNotificationRecordsAsync();
        }

        private void ShowDocument(object o)
        {
            if (o == null)
                return;

            // The command parameter is expected to be a Notification; its year, source, document
            // id and position are passed to the navigator.
            Notification n = o as Notification;
            fkNavigator.OpenDocument(n.YearId, n.DocumentSource, n.DocumentId, n.PosNumber);
        }


    }
}
