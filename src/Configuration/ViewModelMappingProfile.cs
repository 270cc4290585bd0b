/*
 * Maps tags to and from the rename form, and the create form to tags.
 */
using AutoMapper;
using JoinWebUI.Models;

namespace Configuration;

public class ViewModelMappingProfile : Profile
{
    public ViewModelMappingProfile()
    {
        CreateMap<TagModel, TagRenameFormModel>()
            .ReverseMap();

        CreateMap<TagCreateFormModel, TagModel>();
    }
}
