/*
 * Bindable pairing of a DocumentType with a selection flag. Both setters raise PropertyChanged on
 * every assignment, even for an unchanged value, so bound controls refresh each time.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class DocumentTypeFilter : BasePropertyChanged
    {
        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        DocumentType documentType;
        public DocumentType DocumentType
        {
            get => documentType;
            set
            {
                documentType = value;
                OnPropertyChanged(nameof(DocumentType));
            }
        }
    }
}
