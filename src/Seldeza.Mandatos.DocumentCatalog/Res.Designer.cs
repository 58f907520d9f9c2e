namespace Seldeza.Mandatos.DocumentCatalog {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Res {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Res() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seldeza.Mandatos.DocumentCatalog.Res", typeof(Res).Assembly);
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
        ///   Looks up a localized string similar to Der Import des Dokumentkatalogs ist beendet.  Kopierte Dokumente: {0} Nicht kopierte Dokumente: {1} Nicht kopierte Dokumente (vorhandenes Dokument ist aktueller): {2} Kopierte XML-Dateien: {3}.
        /// </summary>
        internal static string EndMessage {
            get {
                return ResourceManager.GetString("EndMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Import erfolgreich.
        /// </summary>
        internal static string ImportSuccessful {
            get {
                return ResourceManager.GetString("ImportSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Beim Import des Dokumentkatalogs ist ein Fehler aufgetreten..
        /// </summary>
        internal static string ErrorImport {
            get {
                return ResourceManager.GetString("ErrorImport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Import fehlgeschlagen.
        /// </summary>
        internal static string ImportUnsuccessful {
            get {
                return ResourceManager.GetString("ImportUnsuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wählen Sie das Verzeichnis des Dokumentkatalogs aus. Es muss das Verzeichnis doc enthalten..
        /// </summary>
        internal static string HintFolderDialog {
            get {
                return ResourceManager.GetString("HintFolderDialog", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Das gewählte Verzeichnis enthält kein Verzeichnis doc..
        /// </summary>
        internal static string ErrorDocPath {
            get {
                return ResourceManager.GetString("ErrorDocPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Falsches Verzeichnis.
        /// </summary>
        internal static string WrongDirectory {
            get {
                return ResourceManager.GetString("WrongDirectory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Die Datei {0} konnte nicht kopiert werden. ({1}).
        /// </summary>
        internal static string ErrorCopyFile {
            get {
                return ResourceManager.GetString("ErrorCopyFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fehler beim Kopieren.
        /// </summary>
        internal static string ErrorCopyFileTitle {
            get {
                return ResourceManager.GetString("ErrorCopyFileTitle", resourceCulture);
            }
        }
    }
}
