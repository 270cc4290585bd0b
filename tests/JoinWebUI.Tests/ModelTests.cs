/*
 * Checks model rules without rendering any page. A filter tree of AND/OR groups renders its
 * complete conditions as text, and its Clone is cut off from later edits.
 * DataStorageHelper.GenerateKey gives the same key the markup component computes privately.
 * AttributiConfig offers only EQUAL for known attribute types and null for unknown ones. The
 * mapper from Program.AddServices sets the container and licence flags.
 */
using System.Reflection;
using AutoMapper;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Models.Filtri;
using JoinWebUI.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ModelData.Dto;
using ModelData.Model;
using ModelData.Utilities;
using Xunit;

namespace JoinWebUI.Tests;

/// <summary>The rules of the models the pages rest on: filter trees, cache keys, condition lists, mapping actions.</summary>
public class ModelTests
{
    /// <summary>
    /// Builds one EQUAL condition on an attribute code. A null value leaves the condition
    /// incomplete, and Evaluate then renders it as an empty string.
    /// </summary>
    private static FilterParameter<AttributoFiltroDto> Condizione(string codice, string? valore) =>
        new(new AttributoFiltroDto { Codice = codice }, ValoreConditionEnum.EQUAL) { ValoreAttributoSelezionato = valore };

    [Fact]
    public void A_filter_tree_evaluates_its_complete_conditions_and_its_clone_keeps_the_old_tree()
    {
        var or = new FilterLogicalOperation(ValoreConditionsGroupOperator.OR);
        or.AddComponent(Condizione("Materiale", "Gesso"));
        or.AddComponent(Condizione("Livello", "Piano terra"));
        var and = new FilterLogicalOperation(ValoreConditionsGroupOperator.AND);
        var capitolo = Condizione("Capitolo", "Intonaci");
        and.AddComponent(capitolo);
        and.AddComponent(or);
        // Each leaf renders as (code  EQUAL  value), with two spaces around the operator. Each
        // group joins its parts with its operator inside one more pair of parentheses.
        Assert.Equal("((Capitolo  EQUAL  Intonaci) AND ((Materiale  EQUAL  Gesso) OR (Livello  EQUAL  Piano terra)))", and.Evaluate());
        Assert.Equal("", Condizione("Capitolo", null).Evaluate());

        // The clone is taken before the leaf value, its attribute code and the OR group's children
        // are changed. Its unchanged text below shows that none of those edits reach the copy.
        var copia = and.Clone();
        capitolo.ValoreAttributoSelezionato = "Murature";
        ((AttributoFiltroDto)capitolo.AttributoFiltroSelezionato).Codice = "Altro";
        or.RemoveComponent(or.Parameters.First());
        // The copy keeps the Id of the tree it came from instead of getting a new one.
        Assert.Equal(and.Id, copia.Id);
        Assert.Equal("((Capitolo  EQUAL  Intonaci) AND ((Materiale  EQUAL  Gesso) OR (Livello  EQUAL  Piano terra)))", copia.Evaluate());
    }

    [Fact]
    public void The_cache_key_is_the_one_the_markup_component_reads()
    {
        // GenerateKey on the component is non-public, so it is found by reflection and invoked on
        // an instance. It is then compared with the public helper for an RTF string and for one-,
        // two- and three-character inputs.
        var own = typeof(DataToMarkupComponent<object>).GetMethod("GenerateKey", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var component = new DataToMarkupComponent<object>();
        foreach (var testo in new[] { @"{\rtf1 Testo}", "a", "ab", "abc" })
            Assert.Equal(own.Invoke(component, [testo]), DataStorageHelper.GenerateKey(testo));
        // Anagrams give different keys, so the key depends on the order of characters and not only
        // on which ones occur.
        Assert.NotEqual(DataStorageHelper.GenerateKey("ab"), DataStorageHelper.GenerateKey("ba"));
        Assert.Equal("", DataStorageHelper.GenerateKey(""));
    }

    [Fact]
    public void Known_attribute_types_filter_by_equality_and_unknown_ones_by_nothing()
    {
        // Text attributes offer exactly one condition, EQUAL, and for Reale the EQUAL condition
        // sits at position 0 of its list.
        Assert.Equal([ValoreConditionEnum.EQUAL], AttributiConfig.GetConditionsForType(BuiltInCodes.DefinizioneAttributo.Testo)!.Select(c => c.ValoreCondition));
        Assert.Equal(0, AttributiConfig.GetEnumPositionForType(BuiltInCodes.DefinizioneAttributo.Reale, ValoreConditionEnum.EQUAL));
        // An unknown or empty type code gives null rather than an empty list, so callers must
        // handle null.
        Assert.Null(AttributiConfig.GetConditionsForType("Sconosciuto"));
        Assert.Null(AttributiConfig.GetEnumPositionForType("", ValoreConditionEnum.EQUAL));
    }

    [Fact]
    public void Sectors_and_works_map_as_containers_and_a_team_without_licence_as_unlicensed()
    {
        var services = new ServiceCollection();
        // The application's own service registration runs with an empty configuration, so the
        // IMapper under test carries the real profiles.
        Program.AddServices(services, new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build());
        var mapper = services.BuildServiceProvider().GetRequiredService<IMapper>();
        Assert.True(mapper.Map<SettoreModel>(new SettoreDto()).IsContainerOnly);
        Assert.True(mapper.Map<OperaModel>(new OperaDto()).IsContainerOnly);
        // An empty sector or work DTO maps to a container-only model, while a project with an
        // OperaId does not.
        Assert.False(mapper.Map<ProgettoModel>(new ProgettoDto { OperaId = Guid.NewGuid().ToString() }).IsContainerOnly);
        // A null IsLicensed on the DTO maps to false.
        Assert.False(mapper.Map<TeamModel>(new TeamDto { IsLicensed = null }).IsLicensed);
    }
}
