// Stand-in for the host program's ledger services (Sage.PL.FK.Api.*): evidence numbers, interest,
// the current year, the document navigator and the account-book initializers, with plain classes
// that the example start registers in their place.
using System;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces
{
    public interface IFkEvidenceNumbers
    {
        string GetNumerEwidencyjny(string documentType, int documentNumber, DateTime periodDate);
    }

    /// <summary>Gives the evidence numbers that the caller puts in Numbers; an unknown document has none.</summary>
    public class FkEvidenceNumbers : IFkEvidenceNumbers
    {
        public Dictionary<(string DocumentType, int DocumentNumber), string> Numbers { get; } = new Dictionary<(string, int), string>();

        public string GetNumerEwidencyjny(string documentType, int documentNumber, DateTime periodDate)
            => Numbers.TryGetValue((documentType, documentNumber), out var number) ? number : "";
    }

    public interface IInterestCalculationService
    {
        decimal GetInterestAmount(int settlementId, DateTime date);
    }

    /// <summary>Gives the interest that the caller puts in Amounts per settlement; an unknown one has none.</summary>
    public class InterestCalculationService : IInterestCalculationService
    {
        public Dictionary<int, decimal> Amounts { get; } = new Dictionary<int, decimal>();

        public decimal GetInterestAmount(int settlementId, DateTime date)
            => Amounts.TryGetValue(settlementId, out var amount) ? amount : 0m;
    }

    public interface IDateProvider
    {
        int GetCurrentYearId();
    }

    public class DateProvider : IDateProvider
    {
        public int CurrentYearId { get; set; }

        public int GetCurrentYearId() => CurrentYearId;
    }
}

namespace Sage.PL.FK.Api.ViewLayer.Interfaces.Services
{
    public interface IFkNavigator
    {
        void OpenDocument(int yearId, int source, int documentId, int position);
        void ChooseAccountFromPlan(object ownerWindow, string selectedAccount, Action<int, string> onSelectAction);
    }

    /// <summary>
    /// Keeps the documents it was asked to open. The chart-of-accounts dialog is the host's window
    /// and cannot open here, so nothing is chosen from it.
    /// </summary>
    public class FkNavigator : IFkNavigator
    {
        public List<(int YearId, int Source, int DocumentId, int Position)> Opened { get; } = new List<(int, int, int, int)>();

        public void OpenDocument(int yearId, int source, int documentId, int position) => Opened.Add((yearId, source, documentId, position));

        public void ChooseAccountFromPlan(object ownerWindow, string selectedAccount, Action<int, string> onSelectAction)
        {
        }
    }
}

namespace Sage.PL.FK.Api.DAL.ITG
{
    /// <summary>Hands out the opened account book of the Forte line.</summary>
    public class ITGInitializer
    {
        public MXDokFKForte.BtDatabase ITG { get; set; } = new MXDokFKForte.BtDatabase();
    }
}

namespace Sage.PL.FK.Api.DAL.Sage50.ITG
{
    /// <summary>Hands out the opened account book of the Sage 50 line, as the COM object it is.</summary>
    public class ITGInitializer
    {
        public object ITG { get; set; } = new MXDokSage50.BtDatabase();
    }
}
