/*
 * Drives IfcViewerWrapper, and the FragmentsHelper behind it, over a seeded IFC model and over a
 * small inline STEP text. Open signs in and renders the wrapper with a work, a project and a
 * callback that stores in _boq the GlobalIds sent to the bill. The small helpers find tree rows,
 * buttons, viewer items and the properties panel, and they route clicks through Agisci so
 * rendering settles before any assert. The later tests use FragmentsHelper directly: AddModel
 * parses text into a spatial tree, Select and HideSelected change the selected and shown sets, and
 * LoadProperties fills property and quantity groups for one element.
 */
using System.Globalization;
using Bunit;
using JoinWebUI.Components;
using JoinWebUI.Utilities;
using ModelData.Model;
using Xunit;

namespace JoinWebUI.Tests;

/// <summary>Jobs 39-40: the project's 3D model tab, on the seeded Ampliamento.ifc of the project Ampliamento.</summary>
public class ModelloTests : JoinTestContext
{
    /// <summary>
    /// Model key shared by the tree row ids (#spaziale_{key}-{expressId}) and by
    /// GlobalIdPair.IfcModelKey.
    /// </summary>
    private const string Modello = "90000000-0000-0000-0000-000000000010";
    /// <summary>
    /// Set only by the OnShowInBoQ callback that Open wires, so it stays null until Mostra nel
    /// computo is pressed.
    /// </summary>
    private List<GlobalIdPair>? _boq;

    /// <summary>
    /// Passing visible false renders the tab hidden, which lets Job40 ask for a highlight before
    /// the viewer shows.
    /// </summary>
    private IRenderedComponent<IfcViewerWrapper> Open(bool visible = true, string progetto = "80000000-0000-0000-0000-000000000003")
    {
        SignIn("mario.rossi@example.com");
        return Render<IfcViewerWrapper>(p => p
            .Add(x => x.DivId, "openBimViewer")
            .Add(x => x.OperaId, Guid.Parse("60000000-0000-0000-0000-000000000002"))
            .Add(x => x.ProgettoId, Guid.Parse(progetto))
            .Add(x => x.Visible, visible)
            .Add(x => x.OnShowInBoQ, (List<GlobalIdPair> s) => _boq = s));
    }

    /// <summary>
    /// Second cell of the tree row for one express id of the seeded model; clicking it selects that
    /// element.
    /// </summary>
    private static string Row(long id) => $"#spaziale_{Modello}-{id} td:nth-child(2)";
    private static void Click(IRenderedComponent<IfcViewerWrapper> cut, Func<AngleSharp.Dom.IElement> find) => Agisci(cut, () => find().Click());
    private static void Click(IRenderedComponent<IfcViewerWrapper> cut, string selector) => Click(cut, () => cut.Find(selector));
    private static void Press(IRenderedComponent<IfcViewerWrapper> cut, string text) => Click(cut, () => cut.FindAll("button").First(b => b.TextContent == text));
    /// <summary>
    /// The viewer renders one li per shown element, with its IFC type and name, so this array
    /// stands for what is currently visible.
    /// </summary>
    private static string[] Viewer(IRenderedComponent<IfcViewerWrapper> cut) => cut.FindAll("#openBimViewer li").Select(l => l.TextContent).ToArray();
    private static string Panel(IRenderedComponent<IfcViewerWrapper> cut) => cut.Find("#propertiesTab").TextContent;

    [Fact]
    public void Job39_open_the_model_select_an_element_hide_and_show_it_and_the_spaces()
    {
        var cut = Open();
        // The tree loads asynchronously, so the row for express id 4 is awaited for up to ten
        // seconds before anything is clicked.
        cut.WaitForElement($"#spaziale_{Modello}-4", TimeSpan.FromSeconds(10));
        Assert.Equal(["IFCWALL Muro nord", "IFCWALL Muro sud", "IFCWALL Tramezzo", "IFCWALL Muro nord", "IFCWALL Muro sud"], Viewer(cut));

        // Row 4 is expanded first, so that row 12 beneath it is rendered and can be clicked.
        Click(cut, $"#spaziale_{Modello}-4 i.icon-espandi-verticale");
        Click(cut, Row(12));
        // Selecting in the tree marks the same express id in the viewer with ifc-highlighted and
        // loads its properties and quantities into the panel.
        Assert.Contains("ifc-highlighted", cut.Find("#openBimViewer li[data-express-id='12']").ClassName);
        Assert.Contains("EI 60", Panel(cut));
        Assert.Contains("12 m²", Panel(cut));

        // Nascondi removes the selected wall from the viewer list, and Mostra tutto brings every
        // element back.
        Press(cut, "Nascondi");
        Assert.DoesNotContain("IFCWALL Tramezzo", Viewer(cut));
        Press(cut, "Mostra tutto");
        Assert.Contains("IFCWALL Tramezzo", Viewer(cut));

        // Turning on the spaces checkbox puts the IFCSPACE items first in the viewer list.
        // Clicking one there selects it and shows its GlobalId in the panel.
        Agisci(cut, () => cut.Find(".ifc-spaces input").Change(true));
        Assert.Equal(["IFCSPACE Soggiorno", "IFCSPACE Cucina"], Viewer(cut)[..2]);
        Click(cut, "#openBimViewer li[data-express-id='21']");
        Assert.Contains("2LocalePT0Cucina000002", Panel(cut));
    }

    [Fact]
    public void Job40_highlight_by_GlobalId_before_the_tab_shows_then_send_to_the_bill()
    {
        var cut = Open(visible: false);
        // The highlight is asked for by GlobalId while the tab is hidden. Express ids 12 and 14
        // are checked only after Visible turns true, so the request has to be kept until the
        // viewer exists.
        Agisci(cut, () => cut.Instance.HighlightByGlobalIDs(
            [new() { IfcModelKey = Modello, GlobalId = "1MuroPT0Tramezzo000003" }, new() { IfcModelKey = Modello, GlobalId = "1MuroP10Sud00000000005" }]));
        cut.Render(p => p.Add(x => x.Visible, true));
        cut.WaitForAssertion(() => Assert.Equal(["12", "14"], cut.FindAll("#openBimViewer li.ifc-highlighted").Select(l => l.GetAttribute("data-express-id"))),
            TimeSpan.FromSeconds(10));

        // The bill receives the selection as GlobalId pairs in selection order, each carrying the
        // model key.
        Press(cut, "Mostra nel computo");
        Assert.Equal(["1MuroPT0Tramezzo000003", "1MuroP10Sud00000000005"], _boq!.Select(g => g.GlobalId));
        Assert.All(_boq!, g => Assert.Equal(Modello, g.IfcModelKey));
    }

    [Fact]
    public void Property_links_go_back_through_the_history_and_empty_values_toggle()
    {
        var cut = Open();
        cut.WaitForElement($"#spaziale_{Modello}-4", TimeSpan.FromSeconds(10));
        Click(cut, "#openBimViewer li[data-express-id='10']");
        // Element 10 has an empty property, shown as NullPlaceHolder until the hide-empty button,
        // the parent of its icon, drops such rows.
        Assert.Contains(FragmentsHelper.NullPlaceHolder, Panel(cut));
        Click(cut, () => cut.Find(".icon-nascondi-vuoto").ParentElement!);
        Assert.DoesNotContain(FragmentsHelper.NullPlaceHolder, Panel(cut));

        // A property link opens the linked object in the panel, and the back button returns to the
        // element seen before it.
        Click(cut, "#propertiesTab a");
        Assert.Contains("0VillaColliPianoTerra0", Panel(cut));
        Click(cut, () => cut.Find(".icon-precedente").ParentElement!);
        Assert.Contains("1MuroPT0Nord0000000001", Panel(cut));
    }

    [Fact]
    public void A_project_without_a_converted_model_says_so()
    {
        var cut = Open(progetto: "80000000-0000-0000-0000-000000000004");
        cut.WaitForAssertion(() => Assert.Contains("Nessun modello convertito per questo progetto", cut.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Minimal STEP text. A project aggregates a storey; the storey contains wall #3 and aggregates
    /// space #4. The wall gets a property set with a boolean and an empty value, and a quantity set
    /// with a volume and a count. Its name uses a doubled quote and an escape, and the test below
    /// checks the decoded form.
    /// </summary>
    private const string Ifc = """
        ISO-10303-21;
        DATA;
        #1=IFCPROJECT('0000000000000000000001',$,'Progetto',$,$,$,$,$,$);
        #2=IFCBUILDINGSTOREY('0000000000000000000002',$,'Piano',$,$,$,$,$,.ELEMENT.,0.);
        #3=IFCWALL('0000000000000000000003',$,'Muro l''est \X2\00E8\X0\',$,$,$,$,$,$);
        #4=IFCSPACE('0000000000000000000004',$,'Vano',$,$,$,$,$,.ELEMENT.,.INTERNAL.,$);
        #5=IFCRELAGGREGATES('0000000000000000000005',$,$,$,#1,(#2));
        #6=IFCRELCONTAINEDINSPATIALSTRUCTURE('0000000000000000000006',$,$,$,(#3),#2);
        #7=IFCRELAGGREGATES('0000000000000000000007',$,$,$,#2,(#4));
        #8=IFCPROPERTYSET('0000000000000000000008',$,'Pset',$,(#9,#10));
        #9=IFCPROPERTYSINGLEVALUE('Esterno',$,IFCBOOLEAN(.T.),$);
        #10=IFCPROPERTYSINGLEVALUE('Vuoto',$,$,$);
        #11=IFCRELDEFINESBYPROPERTIES('0000000000000000000011',$,$,$,(#3),#8);
        #12=IFCELEMENTQUANTITY('0000000000000000000012',$,'Qto',$,$,(#13,#14));
        #13=IFCQUANTITYVOLUME('Volume',$,$,2.5,$);
        #14=IFCQUANTITYCOUNT('Numero',$,$,3.,$);
        #15=IFCRELDEFINESBYPROPERTIES('0000000000000000000015',$,$,$,(#3),#12);
        ENDSEC;
        """;

    [Fact]
    public void Reading_the_ifc_containment_aggregation_property_sets_and_quantities()
    {
        var culture = CultureInfo.CurrentCulture;
        // Italian culture makes the boolean read Vero and the volume use a decimal comma. It is
        // put back before the checks on the space.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("it-IT");
        var h = new FragmentsHelper();
        h.AddModel("m", Ifc);

        // The project is the single root and the storey its only child. The storey's children list
        // the contained wall before the aggregated space.
        var piano = Assert.Single(h.SpatialTree).Children.Single();
        Assert.Equal(["Muro l'est è", "Vano"], piano.Children.Select(c => c.Name));
        Assert.True(piano.Children[1].IsIfcSpace);

        // LoadProperties takes an ObjectKey of model key and express id. Group 0 holds relations,
        // here the containing storey with LinkKey 2 for navigation; group 1 holds the property
        // set.
        h.LoadProperties(new("m", 3), true);
        Assert.Contains(h.Properties[0].Properties, p => p.Name == "Contenuto in" && p.Value == "Piano" && p.LinkKey == 2);
        Assert.Equal("Pset", h.Properties[1].Collection);
        Assert.Equal(["Vero", FragmentsHelper.NullPlaceHolder], h.Properties[1].Properties.Select(p => p.Value));
        // Quantities carry their unit: the volume 2.5 becomes 2,5 m³, while the count 3. shows as
        // a bare 3.
        Assert.Equal(["2,5 m³", "3"], Assert.Single(h.Quantities).Properties.Select(p => p.ValueAndUnit));
        CultureInfo.CurrentCulture = culture;

        // The space's relation reads Parte di because it is aggregated rather than contained. With
        // no quantity set, Quantities is empty.
        h.LoadProperties(new("m", 4), true);
        Assert.Contains(h.Properties[0].Properties, p => p.Name == "Parte di" && p.LinkKey == 2);
        Assert.Empty(h.Quantities);
    }

    [Fact]
    public void Hiding_the_selection_greys_out_its_rows_in_the_tree()
    {
        var h = new FragmentsHelper();
        h.AddModel("m", Ifc);
        var piano = h.SpatialTree[0].Children[0];
        // ModelNavTabItem builds row ids from IdPrefix, model key and express id, so #t_m-3 is the
        // wall's row.
        var cut = Render<ModelNavTabItem>(p => p.Add(x => x.IdPrefix, "t").Add(x => x.DataSource, h.SpatialTree).Add(x => x.FragmentsHelper, h));
        // The storey is expanded and selected inside Agisci so the wall row renders. Before any
        // hiding, that row has no class.
        Agisci(cut, () => { piano.Expanded = true; h.Select(piano, true); });
        cut.WaitForAssertion(() => Assert.Equal("", cut.Find("#t_m-3 span").ClassName ?? ""));

        // After HideSelected, the rows of hidden objects are greyed with color-text-greyed.
        Agisci(cut, h.HideSelected);
        cut.WaitForAssertion(() => Assert.Equal("color-text-greyed", cut.Find("#t_m-3 span").ClassName));
    }

    [Fact]
    public void Selecting_a_storey_highlights_what_it_holds_and_hiding_spaces_drops_them()
    {
        var h = new FragmentsHelper();
        h.AddModel("m", Ifc);
        var piano = h.SpatialTree[0].Children[0];
        h.IfcSpacesShown = true;

        // Selecting the storey also selects everything it holds: express ids 2, 3 and 4, with one
        // GlobalId each.
        h.Select(piano, true);
        Assert.Equal([2L, 3L, 4L], h.SelectedExpressIDs.Select(k => k.ExpressID).Order());
        Assert.Equal(3, h.SelectedGlobalIds().Count);

        // After the space is passed to Select with false and spaces are hidden, only the storey
        // node stays selected and express id 4 leaves the shown set.
        h.Select(piano.Children[1], false);
        h.IfcSpacesShown = false;
        Assert.Equal([piano], h.SelectedNodes);
        Assert.DoesNotContain(new ObjectKey("m", 4), h.ShownExpressIDs);
    }
}
