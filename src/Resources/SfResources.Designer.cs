namespace JoinWebUI.Resources {
    using System.Globalization;
    using System.Resources;

    // The half of SfResources that the property getters in SfResources.cs read from.
    public partial class SfResources {

        private static ResourceManager resourceMan;

        // Null: lookups follow the current UI culture.
        private static CultureInfo resourceCulture = null;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("JoinWebUI.Resources.SfResources", typeof(SfResources).Assembly);
    }
}
