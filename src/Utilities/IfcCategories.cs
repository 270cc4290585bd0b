/*
 * Maps the upper-case IFC class name reported by the viewer to its usual mixed-case spelling.
 */
namespace JoinWebUI.Utilities
{
    /// <summary>Display names of the IFC classes, as the viewer names them (in capitals).</summary>
    public static class IfcCategories
    {
        /// <summary>
        /// The key is the name in invariant upper case and the value is the name as listed, so
        /// IFCWALLSTANDARDCASE gives IfcWallStandardCase. Lookups are case-sensitive and need the
        /// upper-case form. A name listed twice would throw when the class first loads.
        /// </summary>
        public static readonly Dictionary<string, string> IfcCategoryFormattedNames = new[]
        {
            "IfcProject", "IfcSite", "IfcBuilding", "IfcBuildingStorey", "IfcSpace", "IfcZone", "IfcGroup",
            "IfcWall", "IfcWallStandardCase", "IfcCurtainWall", "IfcSlab", "IfcRoof", "IfcColumn", "IfcBeam",
            "IfcMember", "IfcPlate", "IfcFooting", "IfcPile", "IfcDoor", "IfcWindow", "IfcStair", "IfcStairFlight",
            "IfcRamp", "IfcRailing", "IfcCovering", "IfcFurnishingElement", "IfcBuildingElementProxy", "IfcOpeningElement"
        }.ToDictionary(n => n.ToUpperInvariant());
    }
}
