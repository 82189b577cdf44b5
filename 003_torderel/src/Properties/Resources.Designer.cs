namespace torderel.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Tato trída byla automaticky vygenerována tøídou StronglyTypedResourceBuilder
    // pomocí nástroje, jako je ResGen nebo Visual Studio.
    // Chcete-li pøidat nebo odebrat èlena, upravte soubor .ResX a spusle znovu nástroj ResGen
    // s pøepínaèem /str nebo pøestavte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Vrací ukládanou instanci tøídy ResourceManager používanou touto tøídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torderel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Pøepíše aktuální vlastnost CurrentUICulture aktuálního
        ///   vlákna pro všechna vyhledání prostøedkù pomocí této silnì typované tøídy prostøedkù.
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
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap anchor {
            get {
                object obj = ResourceManager.GetObject("anchor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap anchor_remove {
            get {
                object obj = ResourceManager.GetObject("anchor_remove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap terrain_0 {
            get {
                object obj = ResourceManager.GetObject("terrain_0", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap terrain_1 {
            get {
                object obj = ResourceManager.GetObject("terrain_1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap terrain_2 {
            get {
                object obj = ResourceManager.GetObject("terrain_2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap terrain_3 {
            get {
                object obj = ResourceManager.GetObject("terrain_3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Vyhlednky místní prostøedek typu System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap terrain_4 {
            get {
                object obj = ResourceManager.GetObject("terrain_4", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
