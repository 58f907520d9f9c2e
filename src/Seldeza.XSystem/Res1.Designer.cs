namespace Seldeza.XSystem {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Res1 {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Res1() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seldeza.XSystem.Res1", typeof(Res1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Der Wert muss größer als 0 sein..
        /// </summary>
        internal static string MSG_VALUE_MUST_GREATER_THEN_0 {
            get {
                return ResourceManager.GetString("MSG_VALUE_MUST_GREATER_THEN_0", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to julDateValue.
        /// </summary>
        internal static string JULDATEVALUE {
            get {
                return ResourceManager.GetString("JULDATEVALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Antrag.
        /// </summary>
        internal static string Antrag {
            get {
                return ResourceManager.GetString("Antrag", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sitzung.
        /// </summary>
        internal static string Sitzung {
            get {
                return ResourceManager.GetString("Sitzung", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vorlage.
        /// </summary>
        internal static string Vorlage {
            get {
                return ResourceManager.GetString("Vorlage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Projekt.
        /// </summary>
        internal static string Projekt {
            get {
                return ResourceManager.GetString("Projekt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tagesordnung.
        /// </summary>
        internal static string Tagesordnung {
            get {
                return ResourceManager.GetString("Tagesordnung", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to öffentlich.
        /// </summary>
        internal static string OEffentlich {
            get {
                return ResourceManager.GetString("OEffentlich", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to nicht öffentlich.
        /// </summary>
        internal static string NichtOEffentlich {
            get {
                return ResourceManager.GetString("NichtOEffentlich", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to vertraulich.
        /// </summary>
        internal static string Vertraulich {
            get {
                return ResourceManager.GetString("Vertraulich", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to namentlich.
        /// </summary>
        internal static string Namentlich {
            get {
                return ResourceManager.GetString("Namentlich", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to gesperrt.
        /// </summary>
        internal static string Gesperrt {
            get {
                return ResourceManager.GetString("Gesperrt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to gemischt.
        /// </summary>
        internal static string Gemischt {
            get {
                return ResourceManager.GetString("Gemischt", resourceCulture);
            }
        }
    }
}
