// Stand-in for the host program's document repository (Sage.PL.Documents, Sage.PL.CommonDocuments,
// Sage.PL.DocumentsSystem): documents with their attachments and operation history, kept in
// memory and filled by the caller or by ClientFacade.InsertDocument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Symfonia.Common.Defs;

namespace Sage.PL.Documents
{
    public enum AttachmentType
    {
        HtmlContent
    }

    public class Attachment
    {
        public Attachment(AttachmentType type, string name, string filePath, Stream content, string description)
        {
            Name = name;
            Content = content;
            Description = description;
        }

        public string Name { get; }
        public Stream Content { get; }
        public string Description { get; }
    }

    public interface IDocument
    {
        void AddAttachment(Attachment attachment);
    }

    public class Document : IDocument, IIdentifiable
    {
        public IIdentifier Id { get; set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();
        public int SavedAttachments { get; set; }

        public void AddAttachment(Attachment attachment) => Attachments.Add(attachment);
    }
}

namespace Sage.PL.Documents.Services
{
    public static class FDocuments
    {
        public static List<Document> Documents { get; } = new List<Document>();

        static Document Find(IIdentifier id) => Documents.FirstOrDefault(x => x.Id.GuidId == id.GuidId);

        public static CResult DocumentExists(CIdentifier id, out bool exists)
        {
            exists = Find(id) != null;
            return CResult.Ok();
        }

        public static CResult GetDocument(CIdentifier id, out IDocument document)
        {
            document = Find(id);
            return CResult.Of(document != null, "Nie znaleziono dokumentu");
        }

        /// <summary>Stores the attachments added so far.</summary>
        public static CResult SaveDocument(IDocument document)
        {
            var stored = document as Document;
            if (stored == null || !Documents.Contains(stored))
                return CResult.Fail("Nie znaleziono dokumentu");
            stored.SavedAttachments = stored.Attachments.Count;
            return CResult.Ok();
        }
    }

    public static class FDocumentsHistory
    {
        public static List<(IIdentifier DocumentId, string Text, int OperationType)> Entries { get; } = new List<(IIdentifier, string, int)>();

        public static CResult LogOnDocumentOperation(IIdentifier documentId, string text, int operationType)
        {
            if (!FDocuments.Documents.Any(x => x.Id.GuidId == documentId.GuidId))
                return CResult.Fail("Nie znaleziono dokumentu");
            Entries.Add((documentId, text, operationType));
            return CResult.Ok();
        }
    }
}

namespace Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own
{
    public static class SaleDocuments
    {
        public static readonly Guid Guid = new Guid("7d0d3e52-3b4e-4c63-9b0e-1a1f2f6a0001");
    }
}

namespace Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Foreign
{
    public static class PurchaseDocuments
    {
        public static readonly Guid Guid = new Guid("7d0d3e52-3b4e-4c63-9b0e-1a1f2f6a0002");
    }
}

namespace Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Others
{
    public static class UnknownDocuments
    {
        public static readonly Guid Guid = new Guid("7d0d3e52-3b4e-4c63-9b0e-1a1f2f6a0003");
    }
}

namespace Sage.PL.CommonDocuments.Client
{
    using Sage.PL.Documents;
    using Sage.PL.Documents.Services;

    public static class ClientFacade
    {
        /// <summary>Files a new document under the given node of the repository.</summary>
        public static CResult InsertDocument(Guid nodeId, Guid documentId, Guid parentId, string number, string description)
        {
            FDocuments.Documents.Add(new Document { Id = new CIdentifier(documentId.ToString()) });
            return CResult.Ok();
        }
    }
}
