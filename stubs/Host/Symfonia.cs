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

        public int IntId { get; set; }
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

        public static CResult Ok() => new CResult { Success = true };
        public static CResult Fail(string message) => new CResult { Success = false, Message = message };
        public static CResult Of(bool success, string failure) => success ? Ok() : Fail(failure);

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
        string Shortcut { get; }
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

    public class CDimension : IDimension, IIdentifiable
    {
        public IIdentifier Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type ValueType { get; set; }
    }

    public static class FDimensions
    {
        public static List<CDimension> Dimensions { get; } = new List<CDimension>();

        public static CResult GetAllDimensions(out List<IDimension> dimensions)
        {
            dimensions = Dimensions.Cast<IDimension>().ToList();
            return CResult.Ok();
        }

        public static CResult AddDimension(string name, string description, Type valueType, out IIdentifier id)
        {
            id = new CIdentifier(Dimensions.Count + 1);
            Dimensions.Add(new CDimension { Id = id, Name = name, Description = description, ValueType = valueType });
            return CResult.Ok();
        }

        public static CResult GetDimension(IIdentifier id, out IDimension dimension)
        {
            dimension = Dimensions.FirstOrDefault(x => x.Id.IntId == id.IntId);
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

    public class CClasificationDef : IClasificationDef
    {
        public string Name { get; set; }
        public string Application { get; set; }
        public List<CClasificationDimension> ClasificationDimensions { get; } = new List<CClasificationDimension>();
        public bool Saved { get; set; }
    }

    public static class FClasifications
    {
        public static List<CClasificationDef> Defs { get; } = new List<CClasificationDef>();

        public static CResult GetAllClasificationDefs(out List<IClasificationDef> defs)
        {
            defs = Defs.Cast<IClasificationDef>().ToList();
            return CResult.Ok();
        }

        public static CResult SaveClasificationDef(IClasificationDef def)
        {
            var stored = def as CClasificationDef;
            if (stored == null || !Defs.Contains(stored))
                return CResult.Fail("Nie znaleziono definicji klasyfikacji " + def.Name);
            stored.Saved = true;
            return CResult.Ok();
        }
    }

    public class CElement : IIdentifiable
    {
        public IIdentifier Id { get; set; }
        public Guid KindId { get; set; }
        public string Account { get; set; }
        public bool Archived { get; set; }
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

        /// <summary>Finds the element of a dictionary by its account position; archived ones only when asked.</summary>
        public static CResult GetElementByKindAndAccount(Guid kindId, string account, bool withArchived, out CElement element)
        {
            element = Elements.FirstOrDefault(x => x.KindId == kindId && x.Account == account && (withArchived || !x.Archived));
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
