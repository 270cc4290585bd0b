/*
 * Blazor page that lists and edits the domains linked to one client, identified by the route's
 * guid. On initialization, OnClickRefresh loads the client through the API client, maps it to
 * ClienteModel and copies its domain list into the collection bound to the list-box card; the
 * breadcrumbs are then built from the loaded name. Adding goes through the input popup, where the
 * text is trimmed, format-checked, screened against generic providers, checked as free on the
 * server, then saved by PUTting the whole mapped client. Deleting saves the single selected
 * domain's removal the same way, and errors reach the user through PageHeader's error flag and
 * message.
 */
using AutoMapper;
using ModelData.Dto;
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Popups;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Authorization;
using System.Text.RegularExpressions;
using System.Net;

namespace JoinWebUI.Pages;

/// <summary>
/// The guid constraint means only well-formed guids reach ClienteId; Guid.Empty still passes the
/// constraint, which is why the methods below check for it too.
/// </summary>
[Route("/clienti/{ClienteId:guid}/domini")]
[Authorize(Roles = "UtenteRegistrato")]
public class ClienteDomains : ComponentBase
{
	private bool _editMode;
	private ClienteModel _cliente = new ClienteModel();
	/// <summary>
	/// Once loaded this holds a copy of _cliente.DominiAssociati, so add and delete must update
	/// both this collection and the model.
	/// </summary>
	private ObservableCollection<string> _domains = new ObservableCollection<string>();
	/// <summary>
	/// Holds a domain only while exactly one item is selected; with two or more selected it is null
	/// and delete does nothing.
	/// </summary>
	private string? _selectedDomain = null;
	private bool _newDomainPopupVisible = false;

	/// <summary>
	/// Each entry is compared case-sensitively, as a whole string, with the label just before the
	/// last dot.
	/// </summary>
	private static List<string> forbiddenDomains = new List<string>()
	{
		"gmail", "googlemail", "outlook", "hotmail", "alice", "tin", "libero", "iol", "inwind", "email", "poste", "aruba"
	};

	[Inject] private SfDialogService _dialogService { get; set; } = null!;
	[Inject] private NavigationManager _navMan { get; set; } = null!;
	[Inject] private IMapper _mapper { get; set; } = null!;
	[Inject] private JoinWebApiClient _apiClient { get; set; } = null!;

	[Parameter] public Guid? ClienteId { get; set; }

	private IEnumerable<(string Name, string Url)> _breadcrumbs = new List<(string Name, string Url)>();
	private bool _requestError = false;
	private string _requestErrorMessage = "";

	/// <summary>
	/// Sequence numbers are fixed literals that Blazor uses to diff renders; each must stay
	/// constant and unique within this method when editing.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
		{
			titleBuilder.AddContent(2, "JoinWeb - Domini associati a Cliente");
		}));
		builder.CloseComponent();

		builder.OpenComponent<PageHeader>(3);
		builder.AddComponentParameter(4, "Title", "Domini associati");
		builder.AddComponentParameter(5, "ObjectType", "Cliente");
		// Until the client loads, this shows the Info of a default ClienteModel.
		builder.AddComponentParameter(6, "ObjectName", _cliente.Info);
		builder.AddComponentParameter(7, "Breadcrumbs", _breadcrumbs);
		builder.AddComponentParameter(8, "RequestError", _requestError);
		builder.AddComponentParameter(9, "RequestMessage", _requestErrorMessage);
		builder.CloseComponent();

		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "id", "domains");
		builder.AddAttribute(12, "class", "control-section row");
		builder.AddAttribute(13, "style", "min-height:300px");
		builder.OpenComponent<ListBoxCard>(14);
		builder.AddComponentParameter(15, "StringDataSource", _domains);
		builder.AddComponentParameter(16, "OnClickNew", EventCallback.Factory.Create(this, OnClickAdd));
		builder.AddComponentParameter(17, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnClickDelete));
		builder.AddComponentParameter(18, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickRefresh));
		builder.AddComponentParameter(19, "OnValueChanged", EventCallback.Factory.Create<string[]>(this, OnSelectedChanged));
		builder.AddComponentParameter(20, "MultiSelect", true);
		builder.AddComponentParameter(21, "Title", "Domini associati al Cliente");
		builder.AddComponentParameter(22, "NoRecordsString", "Nessun dominio trovato");
		builder.AddComponentParameter(23, "Width", "100%");
		builder.AddComponentParameter(24, "Height", "stretch");
		builder.AddComponentParameter(25, "MinHeight", "180px");
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenComponent<StringInputPopup>(26);
		builder.AddComponentParameter(27, "PopupTitle", "Associa dominio");
		builder.AddComponentParameter(28, "ValidFormat", StringInputPopup.ValidFormats.Email);
		builder.AddComponentParameter(29, "OnSubmit", EventCallback.Factory.Create<string>(this, SubmitNewDomainHandlerAsync));
		builder.AddComponentParameter(30, "OnCancel", EventCallback.Factory.Create(this, CancelNewDomainHandler));
		// Read from the field on each render, so the popup shows after OnClickAdd sets it and
		// hides after submit or cancel clears it.
		builder.AddComponentParameter(31, "IsVisible", _newDomainPopupVisible);
		builder.CloseComponent();
	}

	protected override async Task OnInitializedAsync()
	{
		// Refresh runs first so that _cliente.Info in the breadcrumbs is the loaded name; if
		// loading failed it is the default model's value.
		await OnClickRefresh();
		if (ClienteId != null && ClienteId != Guid.Empty)
		{
			_breadcrumbs = new List<(string Name, string Url)>()
			{
				new ("Amministrazione Clienti", "/clienti"),
				new (_cliente.Info, $"/clienti/{ClienteId}"),
				new ("Domini associati", $"/clienti/{ClienteId}/domini"),
			};
		}
	}


	private async Task OnClickRefresh()
	{
		_requestError = false;
		_requestErrorMessage = "";
		if (ClienteId != null && ClienteId != Guid.Empty)
		{
			_editMode = true;

			var clienteResult = await _apiClient.JsonGetAsync<ClienteDto>("clienti", ClienteId.ToString() ?? "");
			if (!clienteResult.Success)
			{
				_requestError = true;
				_requestErrorMessage = "Errore #1 - Cliente";
				return;
			}
			// Replaces the whole model, so later PUTs send back every mapped field as the server
			// returned it.
			_cliente = _mapper.Map<ClienteModel>(clienteResult.ResponseContentData);
			_domains = new(_cliente.DominiAssociati);
		}
		else
		{
			_requestError = true;
			_requestErrorMessage = "Errore #0 - Parametri cliente";
			return;
		}
	}

	private void OnSelectedChanged(string[] selectedValues)
	{
		if (selectedValues != null && selectedValues.Count() == 1)
		{
			_selectedDomain = selectedValues.First();
		}
		else
		{
			_selectedDomain = null;
		}
		StateHasChanged();
	}

	private void CancelNewDomainHandler()
	{
		_newDomainPopupVisible = false;
	}

	private async Task SubmitNewDomainHandlerAsync(string value)
	{
		// Trimming happens before validation, so " example.com " is checked and stored as
		// "example.com".
		if (!string.IsNullOrEmpty(value)) value = value.Trim();
		_newDomainPopupVisible = false;
		// Each label is 1 to 63 letters, digits or hyphens, not starting or ending with a hyphen
		// and followed by a dot, then a final label of 2 to 6 letters: "my-shop.example.it"
		// matches, while "-shop.it" and "shop.i" do not.
		var regex = new Regex("^((?!-)[A-Za-z0-9-]{1,63}(?<!-)\\.)+[A-Za-z]{2,6}$");

		//Controllo formato dominio
		string[] valueSplit = value.Split('.');
		if (!regex.IsMatch(value) || valueSplit.Length < 2)
		{
			await _dialogService.AlertAsync("Non è stato inserito un dominio valido", "Errore", DialogOptions.AlertOptions);
			return;
		}
		// Only the label before the last dot is checked, and as a whole: "shop.gmail.com" gives
		// "gmail" and is rejected, while "mygmail.it" passes; "gmail.co.uk" gives "co" and passes.
		if (forbiddenDomains.Any(d => valueSplit[valueSplit.Length - 2] == d))
		{
			await _dialogService.AlertAsync("Dominio generico non inseribile", "Errore", DialogOptions.AlertOptions);
			return;
		}
		//Controllo se già nel db
		var resultCheck = await _apiClient.JsonGetAsync<List<GruppoUtentiModel>>("clienti/check-domain-free", null, new Dictionary<string, string>
		{
			{ "domain", value }
		});
		// The returned list is not used; only success and status code decide whether the domain
		// may be added.
		if (!resultCheck.Success)
		{
			_requestError = true;
			if (resultCheck.ResponseStatusCode == HttpStatusCode.Conflict)
			{
				try
				{
					// If the error data is missing or has no Reason entry, the exception is
					// swallowed and the generic message below is shown instead.
					if (resultCheck.ResponseContentErrorData!["Reason"] == "DuplicateKey")
					{
						_requestErrorMessage = "Il dominio indicato è già in uso";
						return;
					}
				}
				catch (Exception) { }
			}
			_requestErrorMessage = "Operazione fallita";
			return;
		}

		//Aggiorno database
		_cliente.DominiAssociati.Add(value);
		var dto = _mapper.Map<ClienteDto>(_cliente);
		// The whole client is sent, not only its domain list.
		var result = await _apiClient.JsonPutAsync("clienti", _cliente.IdString, dto);
		if (!result.Success)
		{
			_cliente.DominiAssociati.Remove(value);
			_requestError = true;
			if (result.ResponseStatusCode == HttpStatusCode.Conflict)
			{
				try
				{
					if (result.ResponseContentErrorData!["Reason"] == "DuplicateKey")
					{
						_requestErrorMessage = "Esiste già un Cliente con il nome specificato";
						return;
					}
				}
				catch (Exception) { }
			}
			_requestErrorMessage = "Operazione fallita";
			return;
		}
		// The displayed collection changes only after the server has accepted the update.
		if (_domains == null)
		{
			_domains = new() { value };
		}
		else
		{
			_domains.Add(value);
		}
		StateHasChanged();
	}

	private async Task OnClickAdd()
	{
		_newDomainPopupVisible = true;
	}

	private async Task OnClickDelete()
	{
		// The condition short-circuits, so the confirmation dialog appears only when one domain is
		// selected and the model has a domain list.
		if (_cliente?.DominiAssociati != null && _selectedDomain != null &&
					await _dialogService.ConfirmAsync("Eliminare il dominio '" + _selectedDomain + "'?\r\nATTENZIONE: " +
						"l'operazione non potrà essere annullata", "Conferma eliminazione", DialogOptions.ConfirmOptions))
		{
			_cliente.DominiAssociati.Remove(_selectedDomain);
			var dto = _mapper.Map<ClienteDto>(_cliente);
			var result = await _apiClient.JsonPutAsync("clienti", _cliente.IdString, dto);
			if (result.Success)
			{
				_domains.Remove(_selectedDomain);
				_selectedDomain = null;
			}
			else
			{
				// Restores the model after a failed PUT so it again matches what the server holds.
				_cliente.DominiAssociati.Add(_selectedDomain);
				_requestError = true;
				_requestErrorMessage = "Errore eliminazione settore";
			}
			StateHasChanged();
		}
	}
}
