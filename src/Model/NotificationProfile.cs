/*
 * Editable notification profile with WPF binding support. Setters raise PropertyChanged only when
 * the value changes, except Id, which raises on every set. Validation goes through IDataErrorInfo.
 * The indexer gives a specific message per field, and Error gives one general message if any field
 * fails. Both use the same private checks on the name, the template and the two comma-separated
 * address lists.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System;
using System.ComponentModel;
using System.Net.Mail;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class NotificationProfile : BasePropertyChanged, IDataErrorInfo, ICloneable
    {
        public const string ERROR_TEXT = "Dane profilu są nieprawidłowe.";

        int id;
        public int Id
        {
            get => id;
            set
            {
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }


        string name;
        public string Name
        {
            get => name;
            set
            {
                // The equality guard stops a repeated assignment of the same value from raising
                // PropertyChanged.
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }


        bool isActive;
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (value != isActive)
                {
                    isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        int dueDays;
        public int DueDays
        {
            get => dueDays;
            set
            {
                if (value != dueDays)
                {
                    dueDays = value;
                    OnPropertyChanged(nameof(DueDays));
                }
            }
        }

        string templateHtml;
        public string TemplateHtml
        {
            get => templateHtml;
            set
            {
                if(value != templateHtml)
                {
                    templateHtml = value;
                    OnPropertyChanged(nameof(TemplateHtml));
                    // HasTemplate is computed from TemplateHtml, so it is announced here too,
                    // letting its bindings and validation refresh.
                    OnPropertyChanged(nameof(HasTemplate));
                }
            }
        }

       string dependant;
        public string Dependant
        {
            get => dependant;
            set
            {
                if (value != dependant)
                {
                    dependant = value;
                    OnPropertyChanged(nameof(Dependant));
                }
            }
        }


        bool sendInvoice;
        public bool SendInvoice
        {
            get => sendInvoice;

            set
            {
                if (value != sendInvoice)
                {
                    sendInvoice = value;
                    OnPropertyChanged(nameof(SendInvoice));
                }
            }
        }

        string emailCC;
        public string EmailCC
        {
            get => emailCC;
            set
            {
                if(value != emailCC)
                {
                    emailCC = value;
                    OnPropertyChanged(nameof(EmailCC));
                }
            }
        }


        string emailBCC;
        public string EmailBCC
        {
            get => emailBCC;
            set
            {
                if(value != emailBCC)
                {
                    emailBCC = value;
                    OnPropertyChanged(nameof(EmailBCC));
                }
            }
        }


        public NotificationProfile()
        {
            Id = 0;
            // The chained assignment sets all five strings to "" rather than leaving them null.
            // ValidateEmail splits its input and ValidateName reads Name.Length, so both need
            // non-null values.
            TemplateHtml = Name = Dependant = EmailBCC = EmailCC = "";
            SendInvoice = false;
        }

        /// <summary>
        /// True once TemplateHtml holds any text; null or "" means no template.
        /// </summary>
        public bool HasTemplate => !string.IsNullOrEmpty(TemplateHtml);

        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Combines all four checks into the single ERROR_TEXT. Null means the whole profile is
        /// valid, following the IDataErrorInfo convention.
        /// </summary>
        public string Error
        {
            get
            {
                var nameError = ValidateName();
                if (!string.IsNullOrEmpty(nameError)
                    || !HasTemplate
                    || !ValidateEmail(EmailCC)
                    || !ValidateEmail(EmailBCC))
                {
                    return ERROR_TEXT;
                }

                return null;
            }
        }

        /// <summary>
        /// Per-field IDataErrorInfo message for Name, TemplateHtml, EmailCC and EmailBCC. Any other
        /// column name, or a valid field, returns null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Name):
                        var nameError = ValidateName();
                        if (!string.IsNullOrEmpty(nameError))
                        {
                            return nameError;
                        }
                        break;
                    case nameof(TemplateHtml):
                        if (!HasTemplate)
                        {
                            return "Brak ustawionego szablonu.";
                        }
                        break;
                    case nameof(EmailCC):
                        if (!ValidateEmail(EmailCC))
                        {
                            return "Adresy DW zawiera nieprawidłowe adresy email.";
                        }
                        break;
                    case nameof(EmailBCC):
                        if (!ValidateEmail(EmailBCC))
                        {
                            return "Adresy UDW zawiera nieprawidłowe adresy email.";
                        }
                        break;
                }

                return null;
            }
        }

        bool ValidateEmail(string fieldVal)
        {
            foreach (var email in fieldVal.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!IsValidEmail(email.Trim()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Requires a non-null Name, because Length is read after the empty check. The
        /// constructor's "" default keeps it non-null. A 101-character name gives the length
        /// message.
        /// </summary>
        string ValidateName()
        {
            var error = "";
            if (string.IsNullOrEmpty(Name))
            {
                error = "Nazwa jest wymagana.";
            }

            // Checked second, so for a non-empty name this message is the only one that can be
            // set.
            if (Name.Length > 100)
            {
                error = "Nazwa może mieć maks. 100 znaków.";
            }

            return error;
        }

        bool IsValidEmail(string email)
        {
            // Rejects a trailing dot up front, as the comment notes, before MailAddress parsing.
            if (email.Trim().EndsWith("."))
            {
                return false; // suffix cannot end with "."
            }
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy of every field, including those held in
        /// BasePropertyChanged. The fields declared here are all ints, bools or strings, so the
        /// copy's values can change without affecting the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

      
    }
}
