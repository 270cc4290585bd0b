/*
 * Renders and edits one group of a nested filter expression. The group has a combo box for the
 * logical operator that joins its members, buttons to add a condition or a subgroup, and a remove
 * button on nested groups. Under these it shows one child per entry of
 * LogicalOperation.Parameters: a FiltroCondizioneComponent for a
 * FilterParameter<AttributoFiltroDto> and a recursive FiltroGruppoComponent for a
 * FilterLogicalOperation. Every edit changes the shared FilterLogicalOperation tree in place and
 * then calls StateHasChanged. Nested groups get their subgroup object, Level + 1, the same option
 * lists and a callback that removes them from this group. Option lists get defaults at
 * initialization, the component subscribes to window resizes after its first render, and Dispose
 * unsubscribes.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Blazored.SessionStorage;
using BlazorPro.BlazorSize;
using JoinWebUI.Extensions;
using JoinWebUI.Models.Filtri;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ModelData.Dto;
using ModelData.Model;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

namespace JoinWebUI.Components {
    #line default
    #line hidden
    #nullable restore
    /// <summary>
    /// Implements IDisposable so that the resize handler attached in OnAfterRenderAsync is detached
    /// when the component leaves the render tree.
    /// </summary>
    public class FiltroGruppoComponent : global::Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the group's markup on each render. The numeric sequence arguments identify each
        /// frame's call site, so Blazor's diff can match frames between renders, including those
        /// inside the conditional blocks and the loop.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The class includes the nesting depth so CSS can style each depth differently, for
            // example Level 2 gives "group-container-inner level-2".
            __builder.AddAttribute(1, "class", "group-container-inner level-" + (
#nullable restore
#line 15 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                Level

#line default
#line hidden
#nullable disable
            ));
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "firstline");
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfComboBox<string, string>>(4);
            __builder.AddComponentParameter(5, "CssClass", "filtro-gruppo-combobox");
            __builder.AddComponentParameter(6, "EnablePersistence", 
#nullable restore
#line 17 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                   true

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(7, "ShowClearButton", 
#nullable restore
#line 18 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                  true

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(8, "FloatLabelType", 
#nullable restore
#line 19 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                  FloatLabelType.Never

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(9, "Enabled", 
#nullable restore
#line 20 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                             true

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(10, "Placeholder", "Operatore logico");
            __builder.AddComponentParameter(11, "DataSource", 
#nullable restore
#line 22 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                 OperatoreLogicoOptions

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(12, "AllowFiltering", 
#nullable restore
#line 23 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                  true

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(13, "AllowCustom", 
#nullable restore
#line 24 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                 false

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(14, "FilterType", 
#nullable restore
#line 25 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                              FilterType.Contains

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(15, "Autofill", 
#nullable restore
#line 26 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                          true

#line default
#line hidden
#nullable disable
            );
            // The Value, ValueChanged and ValueExpression parameters together form a two-way
            // binding to LogicalOperationOperator. Reading Value here runs that property's getter,
            // which replaces a null LogicalOperation before the loop further down reads its
            // Parameters.
            __builder.AddComponentParameter(16, "Value", 
#nullable restore
#line 27 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                      LogicalOperationOperator

#line default
#line hidden
#nullable disable
            );
            // User changes go through the LogicalOperationOperator setter. Text that does not
            // parse as a ValoreConditionsGroupOperator, such as the null sent by the clear button,
            // leaves the group's operator unchanged.
            __builder.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, 
#nullable restore
#line 28 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                           __value => LogicalOperationOperator = __value

#line default
#line hidden
#nullable disable
            , LogicalOperationOperator)));
            __builder.AddComponentParameter(18, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(
#nullable restore
#line 29 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                           () => LogicalOperationOperator

#line default
#line hidden
#nullable disable
            ));
            // Replaces the placeholder instance from the field initializer with the combo box
            // actually rendered, so WindowResized can close the popup the user sees.
            __builder.AddComponentReferenceCapture(19, (__value) => {
#nullable restore
#line 31 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                         _sfOperatoreComboBox = (SfComboBox<string, string>)__value;

#line default
#line hidden
#nullable disable
            }
            );
            __builder.CloseComponent();
#nullable restore
#line 35 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
         // Add buttons appear only at depths 0 to 8. The root is Level 0, so a group created from
         // a Level 8 group sits at Level 9, is still rendered, but offers no way to add further
         // conditions or groups.
         if (Level < 9)
        {

#line default
#line hidden
#nullable disable
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(20);
            __builder.AddComponentParameter(21, "CssClass", "e-btn-grey condition-button");
            __builder.AddComponentParameter(22, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 37 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                                  AddCondition

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(23, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            __builder.AddComponentParameter(24, "IsPrimary", true);
            __builder.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // Both labels are always emitted; the style block at the end shows the short one
                // and hides the long one on narrow screens.
                __builder2.AddMarkupContent(26, "<span class=\"long-text\">Aggiungi condizione</span>\r\n                ");
                __builder2.AddMarkupContent(27, "<span class=\"short-text\">Condizione</span>");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(28, "\r\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(29);
            __builder.AddComponentParameter(30, "CssClass", "e-btn-grey group-button");
            __builder.AddComponentParameter(31, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 46 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                          AddGroup

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(32, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            __builder.AddComponentParameter(33, "IsPrimary", true);
            __builder.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(35, "<span class=\"long-text\">Aggiungi gruppo</span>\r\n                ");
                __builder2.AddMarkupContent(36, "<span class=\"short-text\">Gruppo</span>");
            }
            ));
            __builder.CloseComponent();
#nullable restore
#line 55 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 57 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
         // Only nested groups can be removed. The root (Level 0) never shows this button, and for
         // nested groups the click runs the RemoveGroup callback supplied by the parent.
         if (!IsFirstBlock)
        {

#line default
#line hidden
#nullable disable
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(37);
            __builder.AddComponentParameter(38, "CssClass", "e-btn-grey remove-button");
            __builder.AddComponentParameter(39, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 59 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                          RemoveGroup

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(40, "IconCss", "icon-elimina");
            __builder.AddComponentParameter(41, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            __builder.CloseComponent();
#nullable restore
#line 60 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
        }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 64 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
     // Pairs each entry with its position. The position is used as the key when storing child
     // references in the two dictionaries.
     foreach (var (item, index) in LogicalOperation.Parameters.Select((item, index) => (item, index)))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 66 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
         // The runtime type of the entry decides which child is rendered. Entries that are neither
         // a FilterParameter<AttributoFiltroDto> nor a FilterLogicalOperation render nothing.
         if (item is FilterParameter<AttributoFiltroDto> parameter)
        {

#line default
#line hidden
#nullable disable
            __builder.OpenComponent<JoinWebUI.Components.FiltroCondizioneComponent>(42);
            __builder.AddComponentParameter(43, "AttributiFiltriSelezionabili", 
#nullable restore
#line 68 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                     parameter.AttributiFiltriSelezionabili

#line default
#line hidden
#nullable disable
            );
            // Conditions get this group's condition list, which OnInitializedAsync guarantees is
            // non-empty when the parent passes none.
            __builder.AddComponentParameter(44, "ValoreConditionEnums", 
#nullable restore
#line 69 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                  ValoreConditionOptions

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(45, "AttributoFiltroSelezionatoInput", 
#nullable restore
#line 70 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                        parameter.AttributoFiltroSelezionato

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(46, "AttributoFiltroSelezionatoChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<AttributoFiltroDto>(this, 
#nullable restore
#line 71 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                                                     value => OnAttributoFiltroSelezionatoChanged(parameter, value)

#line default
#line hidden
#nullable disable
            ));
            // Wraps the parameter's stored condition in a new ValoreConditionObj on every render,
            // so the child always receives the value currently held in the tree.
            __builder.AddComponentParameter(47, "CondizioneSelezionataInput", 
#nullable restore
#line 72 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                  new ValoreConditionObj {ValoreCondition= parameter.Condition }

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(48, "CondizioneSelezionataChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ValoreConditionObj>(this, 
#nullable restore
#line 73 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                                          value => OnCondizioneSelezionataChanged(parameter, value)

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(49, "ValoreAttributoSelezionatoInput", 
#nullable restore
#line 74 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                           parameter.ValoreAttributoSelezionato

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(50, "ValoreAttributoSelezionatoChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, 
#nullable restore
#line 75 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                                                                            value => OnValoreAttributoSelezionatoChanged(parameter, value)

#line default
#line hidden
#nullable disable
            ));
            // The child's argument is ignored. The parameter captured in this loop iteration is
            // removed, and RemoveCondition matches it by Id.
            __builder.AddComponentParameter(51, "OnRemove", new System.Action<JoinWebUI.Models.Filtri.IFilterLogicalComponent>((JoinWebUI.Models.Filtri.IFilterLogicalComponent _) => RemoveCondition(parameter)));
            // Keys the child by its entry's hash code so that after an insertion or a removal the
            // diff keeps each child component bound to the same entry rather than matching
            // children by position.
            __builder.SetKey(
#nullable restore
#line 77 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
           item.GetHashCode()

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentReferenceCapture(52, (__value) => {
#nullable restore
#line 76 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                 // Records the child under its current position.
                                 // CallMethodOnAllChildren later walks these entries.
                                 _filtroCondizioneComponents[index] = (FiltroCondizioneComponent)__value;

#line default
#line hidden
#nullable disable
            }
            );
            __builder.CloseComponent();
#nullable restore
#line 78 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 79 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
         else if (item is FilterLogicalOperation subGroup)
        {

#line default
#line hidden
#nullable disable
            // Recursion: a subgroup is rendered by this same component, one level deeper and with
            // the parent's option lists, so the whole tree is drawn by nesting.
            __builder.OpenComponent<JoinWebUI.Components.FiltroGruppoComponent>(53);
            __builder.AddComponentParameter(54, "LogicalOperation", subGroup);
            __builder.AddComponentParameter(55, "Level", 
#nullable restore
#line 81 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                             Level + 1

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(56, "OperatoreLogicoOptions", 
#nullable restore
#line 82 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                    OperatoreLogicoOptions

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(57, "ValoreConditionOptions", 
#nullable restore
#line 83 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                 ValoreConditionOptions

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(58, "AttributiFiltroOptions", 
#nullable restore
#line 84 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                 AttributiFiltroOptions

#line default
#line hidden
#nullable disable
            );
            // Passed to the child group as its RemoveGroup action. The child's remove button calls
            // it, and this group then deletes the subgroup from its own Parameters and re-renders.
            __builder.AddComponentParameter(59, "RemoveGroup", new System.Action(
#nullable restore
#line 85 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                            () => RemoveCondition(subGroup)

#line default
#line hidden
#nullable disable
            ));
            // Subgroups are keyed by hash code as well, so a removal does not shift a child
            // group's state onto the next sibling.
            __builder.SetKey(
#nullable restore
#line 86 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                         subGroup.GetHashCode()

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentReferenceCapture(60, (__value) => {
#nullable restore
#line 80 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
                                   // Stores the child group under its position, parallel to the
                                   // condition references above.
                                   _filtroGruppoComponents[index] = (FiltroGruppoComponent)__value;

#line default
#line hidden
#nullable disable
            }
            );
            __builder.CloseComponent();
#nullable restore
#line 87 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 88 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
    }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n\r\n");
            // A style sheet is emitted with every group instance. Its media queries switch the
            // button labels to the short text below 600px and narrow the combo box popup width on
            // small screens.
            __builder.AddMarkupContent(62, "<style>\r\n\r\n    .firstline {\r\n        display: flex;\r\n        flex-wrap: nowrap;\r\n        align-items: stretch;\r\n        gap: 0.5rem;\r\n    }\r\n\r\n    /* Combobox */\r\n    .filtro-gruppo-combobox {\r\n        flex: 1 1 0; /* Cresce e si riduce, con base zero */\r\n        min-width: 2rem;\r\n        max-width: 100%;\r\n        box-sizing: border-box;\r\n    }\r\n\r\n        .filtro-gruppo-combobox .e-dropdownbase .e-popup {\r\n            width: 300px; /* Larghezza di default del popup */\r\n        }\r\n\r\n        /* Input field combobox */\r\n        .filtro-gruppo-combobox .e-input {\r\n            height: 100%;\r\n        }\r\n\r\n        .filtro-gruppo-combobox.e-input-group.e-input-focus:not(.e-success):not(.e-warning):not(.e-error):not(.e-disabled),\r\n        .e-outline.e-input-group.e-input-focus.e-control-wrapper:not(.e-success):not(.e-warning):not(.e-error):not(.e-disabled),\r\n        .e-outline.e-input-group.e-input-focus:not(.e-success):not(.e-warning):not(.e-error):not(.e-disabled),\r\n        .e-outline.e-input-group.e-control-wrapper.e-input-focus:not(.e-success):not(.e-warning):not(.e-error):not(.e-disabled) {\r\n            border-color: none !important;\r\n            box-shadow: none !important;\r\n        }\r\n\r\n    /* Nascondi il testo breve per schermi grandi */\r\n    .short-text {\r\n        display: none;\r\n    }\r\n\r\n\r\n    /* Mostra il testo completo per schermi grandi */\r\n    .long-text {\r\n        display: inline;\r\n    }\r\n\r\n    .condition-button, .group-button, .remove-button {\r\n        flex: 0 0 auto; /* Dimensione fissa basata sul contenuto */\r\n        white-space: nowrap; /* Testo su una sola riga */\r\n        padding: 0 1rem; /* Regola il padding per l'altezza */\r\n        min-width: max-content; /* Larghezza minima basata sul contenuto */\r\n        box-sizing: border-box;\r\n        height: auto; /* Altezza automatica */\r\n    }\r\n\r\n    /* Modifica la larghezza del popup con le media query */\r\n    @media (max-width: 768px) {\r\n        .filtro-gruppo-combobox .e-dropdownbase .e-popup {\r\n            width: 100%; /* Larghezza adattata su schermi più piccoli */\r\n        }\r\n    }\r\n\r\n    @media (max-width: 500px) {\r\n        .filtro-gruppo-combobox .e-dropdownbase .e-popup {\r\n            width: 250px; /* Larghezza ridotta per container ancora più piccoli */\r\n        }\r\n    }\r\n\r\n    .e-btn-grey {\r\n        flex-shrink: 1; /* Permette ai pulsanti di ridursi */\r\n        white-space: nowrap; /* Evita la divisione del testo */\r\n    }\r\n\r\n    @media (max-width: 600px) {\r\n        .filtro-gruppo-combobox {\r\n            min-width: 2rem; /* Modifica il minimo per schermi molto piccoli */\r\n        }\r\n    }\r\n\r\n    /* Media query basata sulla dimensione del container \"firstline\" */\r\n    @media (max-width: 500px) {\r\n        .long-text {\r\n            display: none;\r\n        }\r\n\r\n        .short-text {\r\n            display: inline;\r\n        }\r\n    }\r\n\r\n    /* Quando la larghezza dello schermo è inferiore a 600px */\r\n    @media only screen and (max-width: 600px) {\r\n        /* Mostra il testo breve */\r\n        .short-text {\r\n            display: inline;\r\n        }\r\n        /* Nascondi il testo lungo */\r\n        .long-text {\r\n            display: none;\r\n        }\r\n    }\r\n</style>");
        }
        #pragma warning restore 1998
#nullable restore
#line 491 "/src/JoinWebUI/Components/FiltroGruppoComponent.razor"
       
    /// <summary>
    /// The group this component edits in place, shared by reference with the parent's tree. If it
    /// is null, the LogicalOperationOperator getter fills it with a new AND group during the first
    /// render.
    /// </summary>
    [Parameter]
    public FilterLogicalOperation LogicalOperation { get; set; }
    /// <summary>
    /// Nesting depth: 0 for the root group, and each child group receives its parent's Level + 1.
    /// </summary>
    [Parameter]
    public int Level { get; set; }
    /// <summary>
    /// When this is null or empty, OnInitializedAsync replaces it with every
    /// ValoreConditionsGroupOperator name except NONE.
    /// </summary>
    [Parameter]
    public List<string>? OperatoreLogicoOptions { get; set; }
    [Parameter]
    public List<AttributoFiltroDto>? AttributiFiltroOptions { get; set; }
    /// <summary>
    /// When this is null or empty, OnInitializedAsync replaces it with a single EQUAL entry.
    /// </summary>
    [Parameter]
    public ObservableCollection<ValoreConditionObj> ValoreConditionOptions { get; set; }
    /// <summary>
    /// Supplied by the parent group, and bound directly to the remove button's click.
    /// </summary>
    [Parameter]
    public Action RemoveGroup { get; set; }

    private bool IsFirstBlock => Level == 0;

    /// <summary>
    /// Popup size strings in pixels. They keep these defaults until SetContainerDim computes values
    /// from the window size.
    /// </summary>
    public string ComboPopupWidthFloored { get; set; } = "80%";
    public string ComboPopupHeightFloored { get; set; } = "500px";

    /// <summary>
    /// Each instance gets a new Guid when it is created.
    /// </summary>
    public Guid Id { get; private set; } = Guid.NewGuid();

    /// <summary>
    /// Child references keyed by their position in Parameters, filled by the reference captures in
    /// the render loop.
    /// </summary>
    public ObservableDictionary<int, FiltroCondizioneComponent> _filtroCondizioneComponents { get; set; } = new ObservableDictionary<int, FiltroCondizioneComponent>();
    public ObservableDictionary<int, FiltroGruppoComponent> _filtroGruppoComponents { get; set; } = new ObservableDictionary<int, FiltroGruppoComponent>();

    /// <summary>
    /// A placeholder until the reference capture assigns the rendered combo box. This keeps the
    /// field non-null when WindowResized runs before the first render.
    /// </summary>
    private SfComboBox<string, string> _sfOperatoreComboBox = new SfComboBox<string, string>();

    private int componentKey = 0;

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;
    [Inject]
    private JoinWebUI.Utilities.Log Log { get; set; } = null!;
    /// <summary>
    /// Source of the resize events that trigger WindowResized.
    /// </summary>
    [Inject]
    private IResizeListener _listener { get; set; } = null!;
    [Inject]
    private ISessionStorageService SessionStorage { get; set; } = null!;
    [Inject]
    private NavigationManager _navigation { get; set; } = null!;
    [Inject]
    private JoinWebApiClient _apiClient { get; set; } = null!;

    /// <summary>
    /// Fills in option lists the parent did not provide. An exception is logged, not rethrown, so
    /// rendering continues with whatever values were already set.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            if ((OperatoreLogicoOptions == null) || (!OperatoreLogicoOptions.Any()))
            {
                // Turns the enum into display strings, dropping NONE so users can only pick a real
                // operator. The setter parses these same strings back into enum values.
                OperatoreLogicoOptions = Enum.GetNames(typeof(ValoreConditionsGroupOperator)).Where(e => e != ValoreConditionsGroupOperator.NONE.ToString()).ToList();
            }

            if ((ValoreConditionOptions == null) || (!ValoreConditionOptions.Any()))
            {
                // The fallback condition list has exactly one option, EQUAL, which matches the
                // condition given to new parameters in CreateNewFilterParameter.
                ValoreConditionObj valueCondition = new ValoreConditionObj();
                valueCondition.ValoreCondition = ValoreConditionEnum.EQUAL;
                ValoreConditionOptions = new ObservableCollection<ValoreConditionObj>();
                ValoreConditionOptions.Add(valueCondition);
            }
        }
        catch (Exception ex)
        {
            #region E | LOG
            Log.Error(ex.Message);
            #endregion E | LOG
        }
    }

    /// <summary>
    /// JavaScript interop needs the page rendered, so the dimension query waits for the first
    /// render. Subscribing only on that first render attaches the handler once per instance.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                _listener.OnResized += WindowResized;
                await SetContainerDim();
            }
            catch (Exception ex)
            {
                Log.Error($"Errore di inizializzazione modulo filtro - condizione. Dettaglio eccezione: {ex.Message}");
            }
        }
    }
    /// <summary>
    /// Bridges the enum operator stored on the group to the string values used by the combo box.
    /// </summary>
    private string LogicalOperationOperator
    {
        get
        {
            if (LogicalOperation == null)
            {
                // The getter also sets LogicalOperation, so a group with no tree from its parent
                // still has an AND group to render and edit.
                LogicalOperation = new FilterLogicalOperation(ValoreConditionsGroupOperator.AND);
            }
            return LogicalOperation.Operator.ToString();
        }
        set
        {
            // TryParse is case-sensitive by default. Null, empty or unknown text fails to parse
            // and leaves the operator as it was.
            if (Enum.TryParse(value, out ValoreConditionsGroupOperator parsedValue))
            {
                LogicalOperation.Operator = parsedValue;
            }
        }
    }
    /// <summary>
    /// Appends a new empty condition to the group and re-renders so the loop in BuildRenderTree
    /// shows its FiltroCondizioneComponent. Errors are logged and the tree is left as it was.
    /// </summary>
    void AddCondition()
    {
        try
        {
            FilterParameter<AttributoFiltroDto> filterParameter = CreateNewFilterParameter();
            LogicalOperation.AddComponent(filterParameter);
            StateHasChanged();
        }
        catch (Exception ex)
        {
            #region E | LOG
            Log.Error(ex.Message);
            #endregion E | LOG
        }
    }

    /// <summary>
    /// New subgroups start with the AND operator. The re-render draws them as nested
    /// FiltroGruppoComponents one level deeper.
    /// </summary>
    void AddGroup()
    {
        try
        {
            var newGroup = new FilterLogicalOperation(ValoreConditionsGroupOperator.AND);
            LogicalOperation.AddComponent(newGroup);
            StateHasChanged();
        }
        catch (Exception ex)
        {
            #region E | LOG
            Log.Error(ex.Message);
            #endregion E | LOG
        }
    }

    /// <summary>
    /// Serves both conditions and subgroups, since both are IFilterLogicalComponent. Matching uses
    /// Id, not reference, and if no entry matches, nothing is removed but the group still
    /// re-renders.
    /// </summary>
    async void RemoveCondition(IFilterLogicalComponent component)
    {
        try
        {
            var componentToRemove = LogicalOperation.Parameters.FirstOrDefault(c => c.Id == component.Id);
            if (componentToRemove != null)
            {
                LogicalOperation.RemoveComponent(componentToRemove);
            }
            StateHasChanged();
        }
        catch (Exception ex)
        {
            #region E | LOG
            Log.Error(ex.Message);
            #endregion E | LOG
        }
    }

    /// <summary>
    /// Asks each child recorded in the two reference dictionaries to re-render. A child group's
    /// RefreshComponent only re-renders that group and does not walk its own children.
    /// </summary>
    void CallMethodOnAllChildren()
    {
        foreach (var child in _filtroCondizioneComponents)
        {
            child.Value.RefreshComponent();
        }

        foreach (var child in _filtroGruppoComponents)
        {
            child.Value.RefreshComponent();
        }
    }

    /// <summary>
    /// Lets a parent, or CallMethodOnAllChildren, force this group to re-render from outside.
    /// </summary>
    public void RefreshComponent()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Writes the selected condition straight into the shared parameter, then re-renders so the
    /// wrapper at CondizioneSelezionataInput carries the new value.
    /// </summary>
    private void OnCondizioneSelezionataChanged(FilterParameter<AttributoFiltroDto> parameter, ValoreConditionObj value)
    {
        parameter.Condition = value.ValoreCondition;
        StateHasChanged();
    }

    /// <summary>
    /// Sizes the popup from the browser window using a page-level JavaScript function. In portrait,
    /// where height is greater than width, 400x800 gives 0.28*400 = 112px wide and 0.5*800 = 400px
    /// high. Otherwise 1920x1080 gives 0.8*1920 = 1536px and 0.7*1080 = 756px. A square window
    /// takes the second branch. If the call fails, the error is logged and the previous sizes are
    /// kept.
    /// </summary>
    private async Task SetContainerDim()
    {
        try
        {
            //Determiniamo correttamente le dimensioni della combobox a seconda della grandezza dello schermo
            BrowserWindowSize dimensions = await _jsRuntime.InvokeAsync<BrowserWindowSize>("window.getWindowDimensions");
            double comboWidth = dimensions.Height > dimensions.Width ? 0.28 * dimensions.Width : 0.8 * dimensions.Width;
            double comboHeight = dimensions.Height > dimensions.Width ? 0.50 * dimensions.Height : 0.7 * dimensions.Height;

            // Math.Floor drops fractions, so 0.28*1001 = 280.28 becomes "280px".
            ComboPopupWidthFloored = $"{Math.Floor(comboWidth)}px";
            ComboPopupHeightFloored = $"{Math.Floor(comboHeight)}px";

        }
        catch (Exception ex)
        {
            #region E | LOG
            Log.Error($"Errore di impostazione dimensioni combobox modulo gruppo - condizione. Dettaglio eccezione: {ex.Message}");
            #endregion E | LOG
        }
    }

    /// <summary>
    /// The first instance is a fallback: if building the configured parameter throws, the caller
    /// still gets an EQUAL condition with an empty attribute.
    /// </summary>
    private FilterParameter<AttributoFiltroDto> CreateNewFilterParameter()
    {
        var filterParameter = new FilterParameter<AttributoFiltroDto>(new AttributoFiltroDto(), ValoreConditionEnum.EQUAL);
        try
        {
            filterParameter = new FilterParameter<AttributoFiltroDto>(new AttributoFiltroDto(), ValoreConditionEnum.EQUAL)
            {
                AttributiFiltriSelezionabili = AttributiFiltroOptions ?? new List<AttributoFiltroDto>(),
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
        }
        return filterParameter;
    }

    /// <summary>
    /// Stores the attribute picked in the child on the shared parameter and re-renders. Failures
    /// are logged and the parameter keeps its old attribute.
    /// </summary>
    private void OnAttributoFiltroSelezionatoChanged(FilterParameter<AttributoFiltroDto> parameter, AttributoFiltroDto value)
    {
        try
        {
            parameter.AttributoFiltroSelezionato = value;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
        }        
    }

    /// <summary>
    /// Stores the typed value on the shared parameter. It works the same way as the attribute
    /// handler above.
    /// </summary>
    private void OnValoreAttributoSelezionatoChanged(FilterParameter<AttributoFiltroDto> parameter, string value)
    {
        try
        {
            parameter.ValoreAttributoSelezionato = value;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// Each group instance handles resizes on its own. It recalculates the popup size, closes this
    /// group's operator popup so it is not left sized for the old window, and re-renders.
    /// </summary>
    private async void WindowResized(object _, BrowserWindowSize window)
    {
        await SetContainerDim();
        _sfOperatoreComboBox?.HidePopupAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Detaches the handler so the resize listener no longer calls into this instance after it is
    /// gone.
    /// </summary>
    public void Dispose()
    {
        _listener.OnResized -= WindowResized;
    }
#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
