namespace DraleRel.Properties {
    /// <summary>
    ///   En sterkt typet ressursklasse for å søke opp lokalisert streng osv.
    /// </summary>
    // Denne klassen ble automatisk generert av StronglyTypedResourceBuilder
    // -klassen via et verktøy som StResXFileCodeGenerator.
    // For å legge til eller fjerne et medlem, redigerer du .ResX-filen og kjører deretter ResGen
    // med Visual Studio-alternativet Egendefinert verktøy på nytt.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal Resources() {
        }
        
        /// <summary>
        ///   Returnerer den bufrede ResourceManager-instansen som brukes av denne klassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DraleRel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overstyrer den gjeldende trådens CurrentUICulture-egenskap for alle
        ///   ressurssøk ved hjelp av denne sterkt typede ressursklassen.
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
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap cancel_100px {
            get {
                object obj = ResourceManager.GetObject("cancel_100px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap green_filled_circle_50px {
            get {
                object obj = ResourceManager.GetObject("green_filled_circle_50px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap grey_filled_circle_50px {
            get {
                object obj = ResourceManager.GetObject("grey_filled_circle_50px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ImagePlaceholder {
            get {
                object obj = ResourceManager.GetObject("ImagePlaceholder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap left_60px {
            get {
                object obj = ResourceManager.GetObject("left_60px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.IO.UnmanagedMemoryStream.
        /// </summary>
        internal static System.IO.UnmanagedMemoryStream Notify {
            get {
                return ResourceManager.GetStream("Notify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ok_100px {
            get {
                object obj = ResourceManager.GetObject("ok_100px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ALTALIO_uten_boks {
            get {
                object obj = ResourceManager.GetObject("ALTALIO_uten_boks", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap red_filled_circle_50px {
            get {
                object obj = ResourceManager.GetObject("red_filled_circle_50px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Spinner_1s_110px {
            get {
                object obj = ResourceManager.GetObject("Spinner_1s_110px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Toggle_Arrows_Horizontal_64px {
            get {
                object obj = ResourceManager.GetObject("Toggle_Arrows_Horizontal_64px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Søker etter en lokalisert System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap yellow_filled_circle_50px {
            get {
                object obj = ResourceManager.GetObject("yellow_filled_circle_50px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
