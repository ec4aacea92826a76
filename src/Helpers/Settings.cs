/*
 * Keeps the app's sign-in, list and preview preferences on the device. Every property is a thin
 * pair over CrossSettings.Current, and its key is the property's own name through nameof. Renaming
 * a property therefore moves it to a new key, and its earlier stored value then reads back as the
 * default. This class holds no values of its own.
 */
using Plugin.Settings;

namespace IxbeLio.Helpers
{
    /// <summary>
    /// The app's own settings, kept on the device through CrossSettings. Each property reads its
    /// stored value, or its default when nothing has been stored yet, and stores on every set.
    /// </summary>
    public static class Settings
    {
        #region Sign in

        /// <summary>
        /// Empty until a server address is stored. Being plain text, nothing here checks its form.
        /// </summary>
        public static string ServerURL
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(ServerURL), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(ServerURL), value); }
        }

        /// <summary>
        /// The database name the person signs in to.
        /// </summary>
        public static string ConnectTo
        {
            // Like the other sign-in strings, this reads empty until a value is stored.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(ConnectTo), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(ConnectTo), value); }
        }

        /// <summary>
        /// UserName and Password read as empty text, not null, while nothing has been stored.
        /// </summary>
        public static string UserName
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(UserName), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(UserName), value); }
        }

        public static string Password
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(Password), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(Password), value); }
        }

        /// <summary>
        /// RememberPassword and LastLoginAttemptFailed both read false until they are first stored.
        /// </summary>
        public static bool RememberPassword
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(RememberPassword), false); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(RememberPassword), value); }
        }

        public static bool LastLoginAttemptFailed
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(LastLoginAttemptFailed), false); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(LastLoginAttemptFailed), value); }
        }

        /// <summary>
        /// Stored as text rather than as a Guid, so its format is whatever the writer stored. It
        /// reads empty when unset.
        /// </summary>
        public static string ActiveUserGuid
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(ActiveUserGuid), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(ActiveUserGuid), value); }
        }

        /// <summary>
        /// The fingerprint flag reads false until set. The two fingerprint credentials below are
        /// separate keys from UserName and Password, so their values can differ from them.
        /// </summary>
        public static bool IsFingerPrintUnlockEnabled
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(IsFingerPrintUnlockEnabled), false); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(IsFingerPrintUnlockEnabled), value); }
        }

        public static string FingerPrintUnlockUsername
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(FingerPrintUnlockUsername), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(FingerPrintUnlockUsername), value); }
        }

        public static string FingerPrintUnlockPassword
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(FingerPrintUnlockPassword), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(FingerPrintUnlockPassword), value); }
        }

        #endregion

        #region Folder list

        /// <summary>
        /// Rows asked for per page; 50 until the folder settings page stores another.
        /// </summary>
        public static int PageSizeForFolderList
        {
            // The default of 50 applies only until a value is stored. Any int, including 0 or a
            // negative one, is stored as given.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(PageSizeForFolderList), 50); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(PageSizeForFolderList), value); }
        }

        /// <summary>
        /// The criteria prefix the search box text is appended to: "cmd:like:contains:" or
        /// "cmd:like:startswith:".
        /// </summary>
        public static string SearchTypeForFolderList
        {
            // The prefix ends with a colon, so appending the box text "ab" gives
            // "cmd:like:contains:ab", the criteria form GetFoldersAsync expects.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(SearchTypeForFolderList), "cmd:like:contains:"); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(SearchTypeForFolderList), value); }
        }

        /// <summary>
        /// "Ascending" or "Descending".
        /// </summary>
        public static string SortDirectionForFolderList
        {
            // Kept as text, not as an enum, so a misspelt value is stored and read back unchanged.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(SortDirectionForFolderList), "Ascending"); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(SortDirectionForFolderList), value); }
        }

        /// <summary>
        /// Breadcrumb visibility for folders, documents and previews uses three separate keys, and
        /// each defaults to true.
        /// </summary>
        public static bool FolderBreadCrumbsIsVisible
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(FolderBreadCrumbsIsVisible), true); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(FolderBreadCrumbsIsVisible), value); }
        }

        #endregion

        #region Document list and preview

        /// <summary>
        /// Separate from PageSizeForFolderList, with the same default of 50.
        /// </summary>
        public static int PageSizeForDocumentList
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(PageSizeForDocumentList), 50); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(PageSizeForDocumentList), value); }
        }

        /// <summary>
        /// The position chosen in the document settings sort picker.
        /// </summary>
        public static int SortDirectionForDocumentList
        {
            // The default, 0, is the first picker position.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(SortDirectionForDocumentList), 0); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(SortDirectionForDocumentList), value); }
        }

        public static bool DocumentBreadCrumbsIsVisible
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(DocumentBreadCrumbsIsVisible), true); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(DocumentBreadCrumbsIsVisible), value); }
        }

        public static bool DocumentPreviewBreadCrumbsIsVisible
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(DocumentPreviewBreadCrumbsIsVisible), true); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(DocumentPreviewBreadCrumbsIsVisible), value); }
        }

        /// <summary>
        /// UseIosInternalPreviewer and UseAndroidIntentToPreview are independent keys, both false
        /// until set. This class does not tie either one to the running platform.
        /// </summary>
        public static bool UseIosInternalPreviewer
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(UseIosInternalPreviewer), false); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(UseIosInternalPreviewer), value); }
        }

        public static bool UseAndroidIntentToPreview
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(UseAndroidIntentToPreview), false); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(UseAndroidIntentToPreview), value); }
        }

        /// <summary>
        /// Downloads at or over this many megabytes ask before they start; the defaults match
        /// App.MaxMBLimitForDownloads and App.MessageForDownloadOverageIsEnabled.
        /// </summary>
        public static int MaxSizeForDownloadMessageMb
        {
            // The default is 5, so under the rule above a download of exactly 5 MB already asks
            // first.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(MaxSizeForDownloadMessageMb), 5); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(MaxSizeForDownloadMessageMb), value); }
        }

        public static bool MessageForDownloadOverageIsEnabled
        {
            // Reads true until false is stored.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(MessageForDownloadOverageIsEnabled), true); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(MessageForDownloadOverageIsEnabled), value); }
        }

        #endregion
    }
}
