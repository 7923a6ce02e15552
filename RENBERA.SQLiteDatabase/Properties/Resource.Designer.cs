namespace RENBERA.SQLiteDatabase.Properties
{
    /// <summary>
    ///   Třída pro vyhledávání shodných tagů, místních atd.
    /// </summary>
    // Tato třída byla automaticky vygenerována pomocí nástroje Třída zdroje StronglyTypedResourceBuilder,
    // verze 17.0.0.0 pomocí programu ResGen nebo Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a potom spusťte program ResGen
    // s argumentem /str nebo přestavte projekty VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Resource
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource()
        {
        }

        /// <summary>
        ///   Vrátí testovací objekt ResourceManager použitý touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RENBERA.SQLiteDatabase.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Přepíše vlastnost CurrentUICulture aktuálního
        ///   testovacího prostředku pomocí tohoto testovacího prostředku.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Vyhledá zdroj, jehož typ je řetězec.
        /// </summary>
        public static string Init
        {
            get
            {
                return ResourceManager.GetString("Init", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá zdroj, jehož typ je řetězec.
        /// </summary>
        public static string Migrace_0000_0001
        {
            get
            {
                return ResourceManager.GetString("Migrace_0000_0001", resourceCulture);
            }
        }
        
    }
}
