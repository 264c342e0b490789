// Stand-in for the host program's Symfonia.Common API: identifiers and results, element kinds and
// their operations, dimensions and classifications, dictionaries and their elements, and the
// company. The static facades keep in-memory state that the caller fills.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Symfonia.Common.Defs
{
    public interface IIdentifier
    {
        int IntId { get; }
        Guid GuidId { get; }
    }

    public class CIdentifier : IIdentifier
    {
        public CIdentifier(int id)
        {
            IntId = id;
        }

        public CIdentifier(string guid)
        {
            GuidId = Guid.Parse(guid);
        }

        public int IntId { get; }
        public Guid GuidId { get; set; }
    }

    public interface IIdentifiable
    {
        IIdentifier Id { get; }
    }

    public class _CDataTargetFasade : IIdentifiable
    {
        public IIdentifier Id { get; set; }
    }

    public class CResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        internal static CResult Ok() => new CResult { Success = true };
        internal static CResult Fail(string message) => new CResult { Success = false, Message = message };
        internal static CResult Of(bool success, string failure) => success ? Ok() : Fail(failure);

        public override string ToString() => Message ?? "";
    }
}

namespace Symfonia.Common.Dictionaries
{
    using Symfonia.Common.Defs;

    public class CDict : IIdentifiable
    {
        public CIdentifier Id { get; set; }
        IIdentifier IIdentifiable.Id => Id;
        public string Shortcut { get; set; }
    }
}

namespace Symfonia.Common.StructTree.Struct
{
    using Symfonia.Common.Defs;
    using Symfonia.Common.Dictionaries;

    public interface IElementKind
    {
    }

    public class ElementKind : IElementKind, IIdentifiable
    {
        public IIdentifier Id { get; set; }
        public string Shortcut { get; set; }
    }

    public static class FElementKind
    {
        public static List<ElementKind> ElementKinds { get; } = new List<ElementKind>();

        public static CResult GetElementKindByShortcut(string shortcut, out IElementKind elementKind)
        {
            elementKind = ElementKinds.FirstOrDefault(x => x.Shortcut == shortcut);
            return CResult.Of(elementKind != null, "Nie znaleziono rodzaju elementu " + shortcut);
        }
    }

    public class COperation : _CDataTargetFasade
    {
        public string Name { get; set; }
        public IIdentifier ElementKindId { get; set; }
    }

    public class DREnumerable<T> : IEnumerable<T>
    {
        readonly List<T> items;

        public DREnumerable(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public static class FEKOperations
    {
        public static List<COperation> Operations { get; } = new List<COperation>();

        public static CResult GetAllOperationsForElementKind(IIdentifier elementKindId, out List<IIdentifier> identifiers)
        {
            identifiers = Operations.Where(x => x.ElementKindId.IntId == elementKindId.IntId).Select(x => x.Id).ToList();
            return CResult.Ok();
        }

        public static CResult GetOperationsByIdentifiers(List<IIdentifier> identifiers, out DREnumerable<COperation> operations)
        {
            operations = new DREnumerable<COperation>(Operations.Where(x => identifiers.Any(i => i.IntId == x.Id.IntId)));
            return CResult.Ok();
        }
    }

    public interface IDimension
    {
        string Name { get; }
    }

    /// <summary>The dimensions added so far, each under its id and name.</summary>
    public static class FDimensions
    {
        class Dimension : IDimension
        {
            public IIdentifier Id { get; set; }
            public string Name { get; set; }
        }

        static readonly List<Dimension> dimensions = new List<Dimension>();

        public static CResult GetAllDimensions(out List<IDimension> dimensions)
        {
            dimensions = FDimensions.dimensions.Cast<IDimension>().ToList();
            return CResult.Ok();
        }

        public static CResult AddDimension(string name, string description, Type valueType, out IIdentifier id)
        {
            id = new CIdentifier(dimensions.Count + 1);
            dimensions.Add(new Dimension { Id = id, Name = name });
            return CResult.Ok();
        }

        public static CResult GetDimension(IIdentifier id, out IDimension dimension)
        {
            dimension = dimensions.FirstOrDefault(x => x.Id.IntId == id.IntId);
            return CResult.Of(dimension != null, "Nie znaleziono wymiaru");
        }
    }

    public class CClasificationDimension : IDimension
    {
        public CClasificationDimension(IDimension dimension)
        {
            Name = dimension.Name;
        }

        public string Name { get; }
        public int DimOrder { get; set; }
    }

    public interface IClasificationDef
    {
        string Name { get; }
        string Application { get; }
        List<CClasificationDimension> ClasificationDimensions { get; }
    }

    /// <summary>The classification definitions saved so far.</summary>
    public static class FClasifications
    {
        static readonly List<IClasificationDef> defs = new List<IClasificationDef>();

        public static CResult GetAllClasificationDefs(out List<IClasificationDef> defs)
        {
            defs = FClasifications.defs.ToList();
            return CResult.Ok();
        }

        /// <summary>Stores a new definition, or keeps one read before with its changes.</summary>
        public static CResult SaveClasificationDef(IClasificationDef def)
        {
            if (!defs.Contains(def))
                defs.Add(def);
            return CResult.Ok();
        }
    }

    public class CElement : IIdentifiable
    {
        public IIdentifier Id { get; set; }
        public Guid KindId { get; set; }
        public string Account { get; set; }
    }

    public static class FDicts
    {
        public static List<CDict> Dicts { get; } = new List<CDict>();

        public static CResult GetDictByShortcut(string shortcut, out CDict dict)
        {
            dict = Dicts.FirstOrDefault(x => x.Shortcut == shortcut);
            return CResult.Of(dict != null, "Nie znaleziono słownika " + shortcut);
        }

        public static CResult GetDict(CIdentifier id, out CDict dict)
        {
            dict = Dicts.FirstOrDefault(x => x.Id.IntId == id.IntId);
            return CResult.Of(dict != null, "Nie znaleziono słownika " + id.IntId);
        }
    }

    public static class FElements
    {
        public static List<CElement> Elements { get; } = new List<CElement>();

        /// <summary>Finds the element of a dictionary by its account position.</summary>
        public static CResult GetElementByKindAndAccount(Guid kindId, string account, bool withArchived, out CElement element)
        {
            element = Elements.FirstOrDefault(x => x.KindId == kindId && x.Account == account);
            return CResult.Of(element != null, "Nie znaleziono elementu " + account);
        }
    }
}

namespace Symfonia.Common.Users
{
    public class OperationType
    {
        public int Id { get; set; }
    }

    /// <summary>The kinds of operation logged on a document.</summary>
    public static class OperationTypes
    {
        public static OperationType NotificationSent { get; } = new OperationType { Id = 1 };
    }
}

namespace Symfonia.Common.Subjects.Company
{
    using Symfonia.Common.Defs;

    public class PostOfficeAddress
    {
        public string Street { get; set; }
        public string HouseNo { get; set; }
        public string ApartmentNo { get; set; }
        public string PostCode { get; set; }
        public string Place { get; set; }
    }

    public class CompanyContact
    {
        public PostOfficeAddress MainPostOfficeAddress { get; set; } = new PostOfficeAddress();
    }

    public class BankAccount
    {
        public string AccountNo { get; set; }
    }

    public class CompanyBankingInfo
    {
        public BankAccount MainAccount { get; set; }
    }

    public interface ICompany
    {
        string Name { get; }
        CompanyContact Contact { get; }
        CompanyBankingInfo BankingInfo { get; }
    }

    public class Company : ICompany
    {
        public string Name { get; set; }
        public CompanyContact Contact { get; set; } = new CompanyContact();
        public CompanyBankingInfo BankingInfo { get; set; } = new CompanyBankingInfo();
    }

    public static class FCompany
    {
        public static ICompany Company { get; set; }

        public static CResult GetCompany(out ICompany company)
        {
            company = Company;
            return CResult.Of(company != null, "Brak danych firmy");
        }
    }
}
