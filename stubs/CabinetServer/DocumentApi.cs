// Stand-in for the document-management server: the document calls (documents, preview, download, checkout, tabs,
// templates, managers, search) and FileTransfer.aspx (getdocument, getpreview, createdocument, checkindocument).
using System.IO.Compression;
using System.Text;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Document;
using Cabinet.Portable.Models.Search;
using Cabinet.Portable.Models.TemplateModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using ItemStatus = Cabinet.Portable.Models.Enumerations.Status;

namespace CabinetServer;

public static partial class ServerHost
{
    const int CheckedOut = (int)ItemStatus.CheckedOut;

    static partial void MapDocuments(WebApplication app, ServerState state)
    {
        // Documents
        app.Api(state, "Document", "GetDocuments", call =>
        {
            int cabinetID = call.Arg<int>("CabinetID"), folderID = call.Arg<int>("FolderID"), tabID = call.Arg<int>("TabID");
            int page = Math.Max(1, call.Arg<int>("PageNumber")), pageSize = call.Arg<int>("PageSize");
            CabinetFor(call, cabinetID);
            var match = CriteriaMatcher(call.Arg<string>("Criteria"));
            var docs = state.Documents.Where(d => d.CabinetID == cabinetID && d.FolderID == folderID && d.ParentID == 0
                && (tabID == 0 || d.TabID == tabID) && match(d.Title));
            var sorted = SortDocuments(state, docs, (DocumentSortOn)call.Arg<int>("SortOn")).ToList();
            // 1 = descending.
            if (call.Arg<int>("SortDirection") == 1)
                sorted.Reverse();
            var rows = pageSize > 0 ? sorted.Skip((page - 1) * pageSize).Take(pageSize) : sorted;
            return rows.Select(d => ToModel(state, call.User, d, sorted.Count)).ToList();
        });
        app.Api(state, "Document", "GetChildDocuments", call =>
        {
            int cabinetID = call.Arg<int>("CabinetID"), parentID = call.Arg<int>("ParentDocumentID");
            CabinetFor(call, cabinetID);
            var children = state.Documents.Where(d => d.CabinetID == cabinetID && d.ParentID == parentID && parentID != 0).OrderBy(d => d.Title).ToList();
            return children.Select(d => ToModel(state, call.User, d, children.Count)).ToList();
        });
        app.Api(state, "Document", "GetDocument", call =>
        {
            var doc = RequireDocument(state, call);
            doc.LastAccessedDateTime = DateTime.Now;
            return ToModel(state, call.User, doc, 1);
        });
        app.Api(state, "Document", "GetDocumentInfo", call => DocumentInfo(state, call.User, RequireDocument(state, call)));
        app.Api(state, "Document", "GetDocumentPageCount", call => RequireDocument(state, call).PageCount);
        app.Api(state, "Document", "GetDocumentsClasses", call =>
        {
            int cabinetID = call.Arg<int>("CabinetID");
            // Nothing can be filed in a read-only cabinet.
            if (state.FindCabinet(cabinetID)?.IsReadOnly != false)
                return new List<RightsModel>();
            return state.DocumentClasses
                .Where(c => (c.CabinetIDs.Count == 0 || c.CabinetIDs.Contains(cabinetID)) && MayFileIn(c, call.User))
                .Select(c => new RightsModel { ClassID = c.ClassID, TypeID = c.TypeID, Description = c.Description })
                .ToList();
        });
        app.Api(state, "Document", "GetDocumentsRetention", call =>
            state.Retention.Select(r => new RetentionModel { RetentionID = r.RetentionID, Description = r.Description }).ToList());
        app.Api(state, "Document", "SetDocumentKeywords", call =>
        {
            var doc = RequireDocument(state, call);
            var keywords = call.Arg<List<DocumentKeywordModel>>("Keywords") ?? [];
            doc.Keywords = keywords.Select(k => k.Keyword?.Trim()).Where(k => !string.IsNullOrEmpty(k)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            state.AddDocumentTrace(doc, "Keywords Changed", call.User.UserName, string.Join("; ", doc.Keywords), StatusName(doc.StatusID));
            return true;
        });
        app.Api(state, "Document", "CreateDocumentFromTemplate", call =>
        {
            int templateID = call.Arg<int>("TemplateID");
            var template = state.Templates.FirstOrDefault(t => t.TemplateID == templateID)
                ?? throw new ApiException(404, $"Template {templateID} does not exist.");
            byte[] content = string.IsNullOrEmpty(template.File) ? [] : File.ReadAllBytes(Path.Combine(state.SeedFilesFolder, template.File));
            string title = call.Arg<string>("Title");
            string title2 = call.Arg<string>("Title2");
            if (!string.IsNullOrWhiteSpace(title2))
                title = $"{title} {title2}";
            var doc = NewDocument(state, call.User, call.Arg<int>("CabinetID"), call.Arg<int>("FolderID"), title,
                call.Arg<int>("ManagerID"), call.Arg<int>("ExtensionID"), 0, call.Arg<int>("TabID"), call.Arg<int>("SecurityID"),
                templateID, call.Arg<int>("RetentionID"), content, $"Created from template {template.Description}");
            return doc.DocumentID;
        });

        // Checkout
        app.Api(state, "Checkout", "GetCheckoutItems", call =>
            state.Documents.Where(d => d.StatusID == CheckedOut && d.StatusUserID == call.User.UserID).OrderBy(d => d.Title)
                .Select(d => new CheckoutModel
                {
                    CabinetID = d.CabinetID,
                    FolderID = d.FolderID,
                    DocumentID = d.DocumentID,
                    BookmarkID = BookmarkOf(state, call.User, d),
                    Title = d.Title,
                    ExtensionName = "." + d.Extension
                }).ToList());
        app.Api(state, "Checkout", "CheckoutDocument", call =>
        {
            var doc = RequireDocument(state, call);
            // Refused (false) when it is out already, by anyone.
            if (doc.StatusID == CheckedOut)
                return false;
            doc.StatusID = CheckedOut;
            doc.StatusUserID = call.User.UserID;
            state.AddDocumentTrace(doc, "Checked Out", call.User.UserName, call.Arg<string>("Comment"), StatusName(doc.StatusID));
            return true;
        });
        app.Api(state, "Checkout", "UndoCheckoutDocument", call =>
        {
            var doc = RequireDocument(state, call);
            // Refused (false) unless this user has it out.
            if (doc.StatusID != CheckedOut || doc.StatusUserID != call.User.UserID)
                return false;
            doc.StatusID = (int)ItemStatus.CheckedIn;
            doc.StatusUserID = 0;
            state.AddDocumentTrace(doc, "Undo Checkout", call.User.UserName, call.Arg<string>("Comment"), StatusName(doc.StatusID));
            return true;
        });

        // Tabs, managers, extensions
        app.Api(state, "Tab", "GetTabs", call =>
        {
            int cabinetID = call.Arg<int>("CabinetID");
            var tabs = state.Tabs.Where(t => t.CabinetID == cabinetID).OrderBy(t => t.TabOrder)
                .Select(t => new TabModel { TabID = t.TabID, CabinetID = t.CabinetID, TabOrder = t.TabOrder, Name = t.Name, Description = t.Description })
                .ToList();
            tabs.Add(new TabModel { TabID = 0, CabinetID = cabinetID, TabOrder = tabs.Count + 1, Name = "All", Description = "All tabs" });
            return tabs.ToArray();
        });
        app.Api(state, "Managers", "GetExtensions", call =>
            state.Extensions.Select(e => new ExtensionModel { ExtensionID = e.ExtensionID, Extension = e.Extension }).ToList());
        app.Api(state, "Managers", "GetManagers", call =>
            state.Managers);

        // Templates
        app.Api(state, "Template", "GetTemplates", call =>
        {
            int cabinetID = call.Arg<int>("CabinetID");
            var templates = state.Templates.Where(t => t.CabinetID == cabinetID).OrderBy(t => t.Description).ToList();
            string fileExtension = call.Arg<string>("FileExtension");
            if (fileExtension != null)
            {
                // The templates that take this file type, each with that type as its "first listed" one.
                var wanted = ServerState.TrimExtension(fileExtension);
                var result = new List<Document.Template>();
                foreach (var t in templates)
                {
                    var format = t.Formats.FirstOrDefault(f => ServerState.TrimExtension(state.Extensions.FirstOrDefault(e => e.ExtensionID == f.ExtensionID)?.Extension) == wanted);
                    if (format != null)
                        result.Add(ToTemplateModel(t, format));
                }
                return result;
            }
            var document = new Document { Templates = templates.Select(t => ToTemplateModel(t, t.Formats.FirstOrDefault() ?? new TemplateFormatRecord())).ToList() };
            if (!call.Arg<bool>("TemplatesOnly"))
                document.Extensions = templates.SelectMany(t => t.Formats.Select(f =>
                {
                    var manager = state.Managers.FirstOrDefault(m => m.ManagerID == f.ManagerID);
                    return new Document.Extension
                    {
                        TemplateID = t.TemplateID,
                        ManagerID = f.ManagerID,
                        ExtensionID = f.ExtensionID,
                        RetentionID = t.RetentionID,
                        SecurityID = t.SecurityID,
                        ManagerName = manager?.Name,
                        Type = manager?.Type,
                        ExtensionName = state.Extensions.FirstOrDefault(e => e.ExtensionID == f.ExtensionID)?.Extension
                    };
                })).ToList();
            return document;
        });
        app.Api(state, "Template", "GetTemplateDataSet", call =>
        {
            int templateID = call.Arg<int>("TemplateID");
            var template = state.Templates.FirstOrDefault(t => t.TemplateID == templateID)
                ?? throw new ApiException(404, $"Template {templateID} does not exist.");
            return new DocumentSegments
            {
                Segments = template.Segments.Select(s => new DocumentSegments.Segment
                {
                    SegmentID = s.SegmentID,
                    Name = s.Name,
                    Sample = s.Sample,
                    RegularExpression = s.RegularExpression,
                    IsRequired = s.IsRequired,
                    ListType = s.ListType
                }).ToList(),
                SegmentLists = template.Segments.SelectMany(s => s.List.Select((text, i) => new DocumentSegments.SegmentList
                {
                    ID = s.SegmentID * 1000 + i + 1,
                    SegmentID = s.SegmentID,
                    SegmentText = text
                })).ToList(),
                Tabs = template.TabIDs.Select(id => state.Tabs.FirstOrDefault(t => t.TabID == id)).Where(t => t != null)
                    .Select(t => new DocumentSegments.Tab { TabID = t.TabID, Name = t.Name }).ToList()
            };
        });
        app.Api(state, "Template", "SetPrePopulatedSegmentValues", call =>
        {
            int cabinetID = call.Arg<int>("CabinetID"), folderID = call.Arg<int>("FolderID"), tabID = call.Arg<int>("TabID");
            var segments = call.Arg<List<DocumentSegments.Segment>>("Segments") ?? [];
            foreach (var segment in segments)
            {
                var rule = state.Templates.SelectMany(t => t.Segments).FirstOrDefault(s => s.SegmentID == segment.SegmentID)?.PrePopulate;
                if (string.IsNullOrEmpty(rule))
                    continue;
                segment.PrePopulated = rule.ToLowerInvariant() switch
                {
                    "today" => DateTime.Today.ToString("yyyy-MM-dd"),
                    "folder" => FolderName(state, cabinetID, folderID),
                    "user" => call.User.UserName,
                    "tab" => state.Tabs.FirstOrDefault(t => t.TabID == tabID)?.Name ?? "",
                    _ => rule
                };
            }
            return segments;
        });

        // Search
        app.Api(state, "Search", "DoSearch", call => Search(state, call.User, call.Arg<SearchModel.SearchInputModel>("SearchInput")
            ?? throw new ApiException(400, "No search was given.")));

        // Files
        app.MapMethods("/transfer/FileTransfer.aspx", ["GET", "POST"], async (HttpContext ctx) =>
        {
            byte[] body = [];
            if (HttpMethods.IsPost(ctx.Request.Method))
            {
                using var buffer = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(buffer);
                body = buffer.ToArray();
            }
            var q = ctx.Request.Query;
            lock (state.Gate)
            {
                var session = state.FindSession(q["Token"].ToString());
                if (session == null)
                    return Results.Text("The token is not valid or has expired.", statusCode: 401);
                try
                {
                    return FileTransfer(state, session.User, q["Action"].ToString().ToLowerInvariant(), q, body, ctx);
                }
                catch (ApiException e)
                {
                    return Results.Text(e.Message, statusCode: e.Status);
                }
            }
        });
    }

    static IResult FileTransfer(ServerState state, UserRecord user, string action, IQueryCollection q, byte[] body, HttpContext ctx)
    {
        int Int(string name) => int.TryParse(q[name].ToString(), out int v) ? v : 0;
        DocumentRecord Require()
        {
            var doc = state.FindDocument(Int("CabinetID"), Int("DocumentID"));
            return doc != null && MayOpen(state, state.FindCabinet(doc.CabinetID), user) ? doc
                : throw new ApiException(404, $"Document {Int("DocumentID")} does not exist.");
        }
        switch (action)
        {
            case "getdocument":
            {
                var doc = Require();
                doc.LastAccessedDateTime = DateTime.Now;
                return Results.Bytes(doc.Content, "application/octet-stream", $"{doc.Title}.{doc.Extension}");
            }
            case "getpreview":
            {
                var doc = Require();
                int page = Int("PageNumber");
                if (page < 1 || page > doc.PageCount)
                    throw new ApiException(404, $"Page {page} of '{doc.Title}' does not exist.");
                if (ServerState.IsImage(doc.Extension))
                    return Results.Bytes(doc.Content, doc.Extension is "png" ? "image/png" : "image/" + (doc.Extension is "jpg" ? "jpeg" : doc.Extension));
                return Results.Bytes(BlankPage(q["SizeMode"].ToString()), "image/png");
            }
            case "createdocument":
            {
                int extensionID = Int("ExtensionID");
                if (!state.Extensions.Any(e => e.ExtensionID == extensionID))
                    throw new ApiException(400, $"Extension {extensionID} does not exist.");
                var doc = NewDocument(state, user, Int("CabinetID"), Int("FolderID"), q["Title"].ToString(), Int("ManagerID"), extensionID,
                    Int("ParentID"), Int("TabID"), Int("SecurityID"), Int("TemplateID"), Int("RetentionID"), body, "Uploaded");
                ctx.Response.Headers["DocumentID"] = doc.DocumentID.ToString();
                return Results.Text(doc.DocumentID.ToString());
            }
            case "checkindocument":
            {
                var doc = Require();
                // A check-in refused (the document is checked out by another user) answers false, as the app's bool expects.
                if (doc.StatusID == CheckedOut && doc.StatusUserID != user.UserID)
                    return Results.Content("false", "application/json");
                if (body.Length == 0)
                    throw new ApiException(400, "The checked-in file is empty.");
                string extension = ServerState.TrimExtension(q["FileExtension"].ToString());
                if (extension != "")
                    doc.Extension = extension;
                doc.Content = body;
                doc.PageCount = ServerState.PageCountOf(doc.Extension, body);
                doc.ModifyUserID = user.UserID;
                doc.ModifyDateTime = DateTime.Now;
                doc.StatusID = (int)ItemStatus.CheckedIn;
                doc.StatusUserID = 0;
                state.AddDocumentTrace(doc, "Checked In", user.UserName, q["Comment"].ToString(), StatusName(doc.StatusID));
                return Results.Content("true", "application/json");
            }
            default:
                throw new ApiException(400, $"Unknown action '{action}'.");
        }
    }

    static DocumentRecord RequireDocument(ServerState state, Call call)
    {
        int documentID = call.Arg<int>("DocumentID");
        var doc = state.FindDocument(call.Arg<int>("CabinetID"), documentID) ?? throw new ApiException(404, $"Document {documentID} does not exist.");
        CabinetFor(call, doc.CabinetID);
        return doc;
    }

    static DocumentRecord NewDocument(ServerState state, UserRecord user, int cabinetID, int folderID, string title, int managerID, int extensionID,
        int parentID, int tabID, int securityID, int templateID, int retentionID, byte[] content, string remarks)
    {
        if (string.IsNullOrWhiteSpace(title))
            throw new ApiException(400, "A document needs a title.");
        RequireFolder(state, user, cabinetID, folderID);
        if (state.FindCabinet(cabinetID).IsReadOnly)
            throw new ApiException(403, $"Cabinet {state.FindCabinet(cabinetID).Name} is read-only.");
        var extension = state.Extensions.FirstOrDefault(e => e.ExtensionID == extensionID)?.Extension ?? "";
        var now = DateTime.Now;
        var doc = new DocumentRecord
        {
            DocumentID = ServerState.NextId(state.Documents.Select(d => d.DocumentID)),
            CabinetID = cabinetID,
            FolderID = folderID,
            ParentID = parentID,
            TabID = tabID,
            Title = title.Trim(),
            Extension = extension,
            ManagerID = managerID != 0 ? managerID : state.Extensions.FirstOrDefault(e => e.ExtensionID == extensionID)?.ManagerID ?? 0,
            SecurityID = securityID,
            TemplateID = templateID,
            RetentionID = retentionID,
            Content = content,
            PageCount = ServerState.PageCountOf(extension, content),
            CreateUserID = user.UserID,
            ModifyUserID = user.UserID,
            CreateDateTime = now,
            ModifyDateTime = now,
            OriginalDateTime = now,
            LastAccessedDateTime = now
        };
        state.Documents.Add(doc);
        state.AddDocumentTrace(doc, "Created", user.UserName, remarks, StatusName((int)ItemStatus.CheckedIn));
        return doc;
    }

    static DocumentModel ToModel(ServerState state, UserRecord user, DocumentRecord d, int total) => new()
    {
        CabinetID = d.CabinetID,
        FolderID = d.FolderID,
        DocumentID = d.DocumentID,
        Title = d.Title,
        ExtensionName = "." + d.Extension,
        StatusID = d.StatusID,
        StatusUserID = d.StatusUserID,
        StatusUserName = d.StatusUserID == 0 ? "" : UserName(state, d.StatusUserID),
        FileSize = d.Content.LongLength,
        BookmarkID = BookmarkOf(state, user, d),
        DocumentCount = total,
        TotalDocumentCount = total,
        HasAttachments = state.Documents.Any(c => c.ParentID == d.DocumentID && c.CabinetID == d.CabinetID)
    };

    static DocumentInfoModel DocumentInfo(ServerState state, UserRecord user, DocumentRecord d)
    {
        var retention = state.Retention.FirstOrDefault(r => r.RetentionID == d.RetentionID);
        var documentClass = state.DocumentClasses.FirstOrDefault(c => c.ClassID == d.SecurityID);
        return new DocumentInfoModel
        {
            Info =
            [
                new DocumentInfoModel.DocumentInformationModel
                {
                    DocumentTitle = d.Title,
                    RepositoryName = RepositoryName(state, d.CabinetID),
                    CabinetName = CabinetName(state, d.CabinetID),
                    DefaultFolderName = FolderName(state, d.CabinetID, d.FolderID),
                    TabName = state.Tabs.FirstOrDefault(t => t.TabID == d.TabID)?.Name ?? "",
                    CreateUserName = UserName(state, d.CreateUserID),
                    ModifyUserName = UserName(state, d.ModifyUserID),
                    Extension = "." + d.Extension,
                    CreateDateTime = d.CreateDateTime,
                    ModifyDateTime = d.ModifyDateTime,
                    OriginalDateTime = d.OriginalDateTime,
                    ManagerName = state.Managers.FirstOrDefault(m => m.ManagerID == d.ManagerID)?.Name ?? "",
                    RetentionID = (retention == null || retention.Years == 0 ? 0 : d.RetentionID).ToString(),
                    RetentionExpireDate = retention == null || retention.Years == 0 ? default : d.CreateDateTime.AddYears(retention.Years),
                    FormattedFileSize = FormatSize(d.Content.LongLength),
                    SecurityName = documentClass?.Description ?? "None",
                    StatusID = d.StatusID.ToString(),
                    StatusName = StatusName(d.StatusID),
                    StatusUserName = d.StatusUserID == 0 ? "" : UserName(state, d.StatusUserID),
                    UserRights = documentClass == null || MayFileIn(documentClass, user) ? "Read, Write, Delete" : "Read",
                    TemplateID = d.TemplateID.ToString(),
                    TemplateName = state.Templates.FirstOrDefault(t => t.TemplateID == d.TemplateID)?.Description ?? ""
                }
            ],
            Keywords = d.Keywords.Select(k => new DocumentKeywordModel { Keyword = k }).ToList(),
            Trace = d.Trace.OrderByDescending(t => t.CreateDateTime).Select(t => t.ToModel()).ToList()
        };
    }

    static Document.Template ToTemplateModel(TemplateRecord t, TemplateFormatRecord first) => new()
    {
        TemplateID = t.TemplateID,
        Description = t.Description,
        FirstListedManagerID = first.ManagerID,
        FirstListedExtensionID = first.ExtensionID,
        RetentionID = t.RetentionID,
        SecurityID = t.SecurityID
    };

    static bool MayFileIn(DocumentClassRecord c, UserRecord user) => c.UserIDs.Count == 0 || c.UserIDs.Contains(user.UserID);

    static string StatusName(int statusID) => (ItemStatus)statusID switch
    {
        ItemStatus.CheckedIn => "Checked In",
        ItemStatus.Private => "Private Route",
        ItemStatus.Public => "Public Route",
        ItemStatus.Locked => "Locked",
        ItemStatus.InProcess => "In Process",
        ItemStatus.Complete => "Complete",
        ItemStatus.CheckedOut => "Checked Out",
        _ => $"Status {statusID}"
    };

    static string FormatSize(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} bytes",
        < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
        _ => $"{bytes / (1024.0 * 1024):0.#} MB"
    };

    /// <summary>"cmd:like:contains:x" / "cmd:like:startswith:x" (or plain text = contains) as a case-blind test on a title.</summary>
    static Func<string, bool> CriteriaMatcher(string criteria)
    {
        criteria ??= "";
        bool startsWith = false;
        const string contains = "cmd:like:contains:", starts = "cmd:like:startswith:";
        if (criteria.StartsWith(contains, StringComparison.OrdinalIgnoreCase))
            criteria = criteria[contains.Length..];
        else if (criteria.StartsWith(starts, StringComparison.OrdinalIgnoreCase))
        {
            criteria = criteria[starts.Length..];
            startsWith = true;
        }
        criteria = criteria.Trim();
        if (criteria == "")
            return _ => true;
        return title => startsWith
            ? (title ?? "").StartsWith(criteria, StringComparison.OrdinalIgnoreCase)
            : (title ?? "").Contains(criteria, StringComparison.OrdinalIgnoreCase);
    }

    static IEnumerable<DocumentRecord> SortDocuments(ServerState state, IEnumerable<DocumentRecord> docs, DocumentSortOn sortOn) => sortOn switch
    {
        DocumentSortOn.DocumentType => docs.OrderBy(d => d.Extension).ThenBy(d => d.Title, StringComparer.OrdinalIgnoreCase),
        DocumentSortOn.Author => docs.OrderBy(d => UserName(state, d.CreateUserID), StringComparer.OrdinalIgnoreCase).ThenBy(d => d.Title, StringComparer.OrdinalIgnoreCase),
        DocumentSortOn.FileSize => docs.OrderBy(d => d.Content.LongLength),
        DocumentSortOn.DateCreated => docs.OrderBy(d => d.CreateDateTime),
        DocumentSortOn.DateUpdated => docs.OrderBy(d => d.ModifyDateTime),
        DocumentSortOn.LastAccessedDate => docs.OrderBy(d => d.LastAccessedDateTime),
        DocumentSortOn.TemplateName => docs.OrderBy(d => state.Templates.FirstOrDefault(t => t.TemplateID == d.TemplateID)?.Description ?? "", StringComparer.OrdinalIgnoreCase).ThenBy(d => d.Title, StringComparer.OrdinalIgnoreCase),
        DocumentSortOn.DocumentPages => docs.OrderBy(d => d.PageCount).ThenBy(d => d.Title, StringComparer.OrdinalIgnoreCase),
        DocumentSortOn.DocumentIDandPageID => docs.OrderBy(d => d.DocumentID),
        DocumentSortOn.TabName => docs.OrderBy(d => state.Tabs.FirstOrDefault(t => t.TabID == d.TabID)?.Name ?? "", StringComparer.OrdinalIgnoreCase).ThenBy(d => d.Title, StringComparer.OrdinalIgnoreCase),
        DocumentSortOn.OriginalDate => docs.OrderBy(d => d.OriginalDateTime).ThenBy(d => d.Title, StringComparer.OrdinalIgnoreCase),
        _ => docs.OrderBy(d => d.Title, StringComparer.OrdinalIgnoreCase).ThenBy(d => d.DocumentID)
    };

    static SearchModel.SearchResultModel Search(ServerState state, UserRecord user, SearchModel.SearchInputModel input)
    {
        string text = (input.ItemSearchString ?? "").Trim();
        if (text == "")
            throw new ApiException(400, "Nothing to search for.");
        int limit = input.LimitHits > 0 ? input.LimitHits : int.MaxValue;
        var cabinetIDs = CabinetIDsNamed(state, user, input.CabinetSearchString ?? "");
        var result = new SearchModel.SearchResultModel();
        var docs = state.Documents.Where(d => cabinetIDs.Contains(d.CabinetID)).OrderBy(d => d.Title, StringComparer.OrdinalIgnoreCase).ToList();
        SearchModel.DocumentHit Hit(DocumentRecord d) => new()
        {
            CabinetID = d.CabinetID,
            FolderID = d.FolderID,
            DocumentID = d.DocumentID,
            Title = d.Title,
            Extension = "." + d.Extension,
            StatusID = d.StatusID,
            BookmarkID = BookmarkOf(state, user, d)
        };
        if (input.DoDocumentTitleSearch)
            result.DocumentTitle = docs.Where(d => d.Title.Contains(text, StringComparison.OrdinalIgnoreCase)
                    || (input.SearchKeyWords && d.Keywords.Any(k => k.Contains(text, StringComparison.OrdinalIgnoreCase))))
                .Take(limit).Select(Hit).ToList();
        if (input.DoDocumentFTSSearch)
            result.DocumentText = docs.Where(d => ServerState.TextOf(d).Contains(text, StringComparison.OrdinalIgnoreCase))
                .Take(limit).Select(Hit).ToList();
        if (input.DoFolderSearch)
            result.FolderIndexes = FolderHits(state, user, cabinetIDs, text).Take(limit).ToList();
        return result;
    }

    static IEnumerable<SearchModel.FolderHit> FolderHits(ServerState state, UserRecord user, HashSet<int> cabinetIDs, string text) =>
        state.Folders.Where(f => cabinetIDs.Contains(f.CabinetID) && f.IndexValues.Values.Any(v => (v ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)))
            .Select(f => new SearchModel.FolderHit
            {
                CabinetID = f.CabinetID,
                FolderID = f.FolderID,
                DefaultFolderName = state.DefaultFolderName(f),
                ReferenceFolderName = state.ReferenceFolderName(f),
                StatusID = f.StatusID,
                BookmarkID = state.BookmarkOf(user.UserID, f.CabinetID, f.FolderID, 0)
            })
            .OrderBy(h => h.DefaultFolderName, StringComparer.OrdinalIgnoreCase);

    /// <summary>The cabinets the user may open whose name contains <paramref name="name"/> (all of them for "").</summary>
    static HashSet<int> CabinetIDsNamed(ServerState state, UserRecord user, string name) =>
        state.Cabinets.Where(c => c.Name.Contains(name.Trim(), StringComparison.OrdinalIgnoreCase) && MayOpen(state, c, user))
            .Select(c => c.CabinetID).ToHashSet();

    static string UserName(ServerState state, int userID) => state.UserNameOf(userID);

    static int BookmarkOf(ServerState state, UserRecord user, DocumentRecord d) => state.BookmarkOf(user.UserID, d.CabinetID, d.FolderID, d.DocumentID);

    static FolderRecord RequireFolder(ServerState state, UserRecord user, int cabinetID, int folderID)
    {
        var cabinet = state.FindCabinet(cabinetID);
        if (cabinet == null || !MayOpen(state, cabinet, user))
            throw new ApiException(404, $"Cabinet {cabinetID} does not exist.");
        return state.FindFolder(cabinetID, folderID) ?? throw new ApiException(404, $"Folder {folderID} does not exist in cabinet {cabinet.Name}.");
    }

    static string FolderName(ServerState state, int cabinetID, int folderID)
    {
        var folder = state.FindFolder(cabinetID, folderID);
        return folder == null ? "" : state.DefaultFolderName(folder);
    }

    static string CabinetName(ServerState state, int cabinetID) => state.FindCabinet(cabinetID)?.Name ?? "";

    static string RepositoryName(ServerState state, int cabinetID) =>
        state.Repositories.FirstOrDefault(r => r.RepositoryID == state.FindCabinet(cabinetID)?.RepositoryID)?.Name ?? "";

    static readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> BlankPages = new();

    /// <summary>A plain white portrait page as PNG, fitted into the box the size mode names (e.g. Size800x600).</summary>
    static byte[] BlankPage(string sizeMode)
    {
        int boxHeight = 1100;
        var m = System.Text.RegularExpressions.Regex.Match(sizeMode ?? "", @"(\d+)x(\d+)");
        if (m.Success)
            boxHeight = Math.Min(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
        int height = boxHeight, width = boxHeight * 85 / 110;
        string key = $"{width}x{height}";
        if (BlankPages.TryGetValue(key, out var png))
            return png;
        var raw = new byte[(width + 1) * height];
        for (int y = 0; y < height; y++)
            Array.Fill(raw, (byte)0xFF, y * (width + 1) + 1, width);
        using var packed = new MemoryStream();
        using (var z = new ZLibStream(packed, CompressionLevel.Optimal, leaveOpen: true))
            z.Write(raw);
        using var file = new MemoryStream();
        file.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        WriteBigEndian(header, 0, (uint)width);
        WriteBigEndian(header, 4, (uint)height);
        header[8] = 8; // bit depth; colour type 0 = grey, compression, filter, interlace 0
        PngChunk(file, "IHDR", header);
        PngChunk(file, "IDAT", packed.ToArray());
        PngChunk(file, "IEND", []);
        return BlankPages[key] = file.ToArray();
    }

    static void PngChunk(Stream file, string type, byte[] data)
    {
        var length = new byte[4];
        WriteBigEndian(length, 0, (uint)data.Length);
        file.Write(length);
        var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        file.Write(typeAndData);
        var crc = new byte[4];
        WriteBigEndian(crc, 0, Crc32(typeAndData));
        file.Write(crc);
    }

    static void WriteBigEndian(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }
}
