namespace Cabinet.Portable.Enumerations
{
    // Pairs of names that mean one thing to the app share one value.
    public enum enumRights
    {
        Create = 1,
        Write = Create,
        enumRights_Add = Create,
        folderCreate = Create,
        Update = 2,
        enumRights_Edit = Update,
        folderEdit = Update,
        DocumentSecurity = 3
    }

    public enum FolderAction
    {
        Edit = 1
    }

    public enum FolderSortOn
    {
        DefaultIndexAscending = 0,
        Idx1 = DefaultIndexAscending,
        DefaultIndexDescending = 1,
        Idx2 = DefaultIndexDescending
    }

    public enum DocumentSortOn
    {
        DocumentType = 0,
        Title = 1,
        Author = 2,
        FileSize = 3,
        DateCreated = 4,
        DateUpdated = 5,
        LastAccessedDate = 6,
        TemplateName = 7,
        DocumentPages = 8,
        DocumentIDandPageID = 9,
        // The document settings page also offers these.
        TabName = 10,
        OriginalDate = 11
    }

    public enum NoteType
    {
        FolderNote = 1
    }

    /// <summary>Status of a workflow item.</summary>
    public enum Status
    {
        New = 0,
        Available = 1,
        InProcess = 2,
        OnHold = 3,
        Hold = OnHold,
        Rejected = 4,
        Complete = 5
    }

    public enum TraceAction
    {
        Routed = 1,
        Approved = Routed,
        Forwarded = 2,
        ForceRouteForward = Forwarded,
        Rejected = 3,
        FileAndForward = 4
    }

    // The names go into the preview URL and are matched by the settings page: keep them.
    public enum ExtractionColorMode
    {
        Original = 0,
        BlackAndWhite = 1,
        Grayscale = 2,
        Color = 3
    }

    public enum ExtractionSizeMode
    {
        Size640x480 = 0,
        Size800x600 = 1,
        Size1024x768 = 2,
        Size1280x1024 = 3,
        Size1400x1050 = 4,
        SizeOriginal = 5
    }
}

namespace Cabinet.Portable.Models
{
    /// <summary>A class (not a namespace): the app writes Enumerations.Status with only Models imported.</summary>
    public static class Enumerations
    {
        /// <summary>Status of a folder or document (StatusID).</summary>
        public enum Status
        {
            CheckedIn = 0,
            Private = 3,
            Public = 4,
            Locked = 5,
            InProcess = 6,
            Complete = 7,
            CheckedOut = 13
        }
    }
}

namespace Cabinet.Portable.Models.FolderIndexingSupportModel
{
    /// <summary>Values match IndiciesModel.TypeID / FolderInfoIndexesModel.Type.</summary>
    public enum FieldType
    {
        Numeric = 2,
        Double = 3,
        Amount = 4,
        Date = 5,
        Percentage = 7,
        Single = 8
    }
}

namespace Cabinet.Portable.Models.Workflow
{
    /// <summary>A class (the app uses `using static` and Enumerations.WorkFlowType).</summary>
    public static class Enumerations
    {
        public enum WorkFlowType
        {
            Document = 0,
            Folder = 1,
            Bundle = 2,
            Distribution = 3,
            Envelope = 4,
            Document_Reply = 5,
            Signature_Request = 6,
            Signature_Result = 7
        }

        public enum WorkflowActionType
        {
            Approve = 0,
            ApproveStep = Approve,
            Reject = 1,
            RejectStep = Reject,
            ApproveAndFile = 2,
            RejectAndFile = 3,
            ApproveFileAndLock = 4,
            ApproveAndFileNew = 5
        }

        public enum WorkflowStepType
        {
            LookupStrategy = 0,
            IsSubRuleToRun = LookupStrategy,
            StaticUser = 1,
            Direct = StaticUser,
            Choice = 2,
            UserChoiceFromPickList = Choice,
            StaticValue = 3,
            UserInput = StaticValue
        }

        public enum WorkflowDestinationType
        {
            User = 0,
            Group = 1,
            Rule = 2,
            Folder = 3
        }
    }
}
