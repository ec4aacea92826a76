using System;
using Cabinet.Portable.Enumerations;
using Plugin.Settings;

namespace IxbeLio.Common
{
    /// <summary>
    /// Device-wide choices made on the options and preview settings pages, kept through
    /// CrossSettings. Enum values are stored by member name; a missing or unknown name reads as the
    /// default.
    /// </summary>
    public static class LocalSettingsHelper
    {
        private const string InitialPageTypeToShowKey = "InitialPageTypeToShow";
        private const string LoadLastPageKey = "LoadLastPage";
        private const string DocumentPreviewColorModeKey = "DocumentPreviewColorMode";
        private const string DocumentPreviewSizeModeKey = "DocumentPreviewSizeMode";

        /// <summary>
        /// The section shown after sign-in; Cabinet until another is stored.
        /// </summary>
        public static IxbeLioPages GetInitialPageTypeToShow()
        {
            return GetEnum(InitialPageTypeToShowKey, IxbeLioPages.Cabinet);
        }

        public static void SetInitialPageTypeToShow(IxbeLioPages PageType)
        {
            CrossSettings.Current.AddOrUpdateValue(InitialPageTypeToShowKey, PageType.ToString());
        }

        /// <summary>
        /// When true, each section opened from the menu becomes the section shown after the next
        /// sign-in.
        /// </summary>
        public static bool GetLoadLastPage()
        {
            return CrossSettings.Current.GetValueOrDefault(LoadLastPageKey, false);
        }

        public static void SetLoadLastPage(bool LoadLastPage)
        {
            CrossSettings.Current.AddOrUpdateValue(LoadLastPageKey, LoadLastPage);
        }

        /// <summary>
        /// Black and white until another is stored, as the preview settings page's defaults.
        /// </summary>
        public static ExtractionColorMode GetDocumentPreviewColorMode()
        {
            return GetEnum(DocumentPreviewColorModeKey, ExtractionColorMode.BlackAndWhite);
        }

        public static void SetDocumentPreviewColorMode(ExtractionColorMode ColorMode)
        {
            CrossSettings.Current.AddOrUpdateValue(DocumentPreviewColorModeKey, ColorMode.ToString());
        }

        /// <summary>
        /// 1280x1024 until another is stored, as the preview settings page's defaults.
        /// </summary>
        public static ExtractionSizeMode GetDocumentPreviewSizeMode()
        {
            return GetEnum(DocumentPreviewSizeModeKey, ExtractionSizeMode.Size1280x1024);
        }

        public static void SetDocumentPreviewSizeMode(ExtractionSizeMode SizeMode)
        {
            CrossSettings.Current.AddOrUpdateValue(DocumentPreviewSizeModeKey, SizeMode.ToString());
        }

        private static T GetEnum<T>(string Key, T DefaultValue) where T : struct
        {
            string stored = CrossSettings.Current.GetValueOrDefault(Key, DefaultValue.ToString());
            T result;
            if (Enum.TryParse(stored, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return DefaultValue;
        }
    }
}
