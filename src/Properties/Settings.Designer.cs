namespace bloated_image_finder_np.Properties {

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForLargeFormats {
            get {
                return ((bool)(this["CheckForLargeFormats"]));
            }
            set {
                this["CheckForLargeFormats"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForImagesAboveSize {
            get {
                return ((bool)(this["CheckForImagesAboveSize"]));
            }
            set {
                this["CheckForImagesAboveSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int KBSizeToCheckfor {
            get {
                return ((int)(this["KBSizeToCheckfor"]));
            }
            set {
                this["KBSizeToCheckfor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForImagesWithMoreThanPixels {
            get {
                return ((bool)(this["CheckForImagesWithMoreThanPixels"]));
            }
            set {
                this["CheckForImagesWithMoreThanPixels"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1200")]
        public int ImagesOverWidth {
            get {
                return ((int)(this["ImagesOverWidth"]));
            }
            set {
                this["ImagesOverWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        public int ImagesOverHeight {
            get {
                return ((int)(this["ImagesOverHeight"]));
            }
            set {
                this["ImagesOverHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OnlyShowEachImageOnceEvenIfItsOnMultiplePages {
            get {
                return ((bool)(this["OnlyShowEachImageOnceEvenIfItsOnMultiplePages"]));
            }
            set {
                this["OnlyShowEachImageOnceEvenIfItsOnMultiplePages"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowSameImageMulipleTimesIfItsOnMultiplePages {
            get {
                return ((bool)(this["ShowSameImageMulipleTimesIfItsOnMultiplePages"]));
            }
            set {
                this["ShowSameImageMulipleTimesIfItsOnMultiplePages"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastWebsiteEntered {
            get {
                return ((string)(this["LastWebsiteEntered"]));
            }
            set {
                this["LastWebsiteEntered"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int ConcurrentRequestTaskCount {
            get {
                return ((int)(this["ConcurrentRequestTaskCount"]));
            }
            set {
                this["ConcurrentRequestTaskCount"] = value;
            }
        }
    }
}
