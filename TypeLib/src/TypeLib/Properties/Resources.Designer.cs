namespace TypeLib.Properties {
    /// <summary>
    ///   The library's images, read from the manifest resource TypeLib.Properties.Resources
    ///   (Resources.resx; the pictures are blank placeholders).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("TypeLib.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap Logo_TelvoRa_128 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Logo_TelvoRa_128", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap symbol_error {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("symbol_error", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap symbol_question {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("symbol_question", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap symbol_information {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("symbol_information", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap symbol_stop {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("symbol_stop", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap copy {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("copy", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap settings {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("settings", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap folder {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("folder", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap list_add {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("list_add", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap add_dir {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("add_dir", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap kedit {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("kedit", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap edit {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("edit", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap deletered {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("deletered", resourceCulture)));
            }
        }
    }
}
