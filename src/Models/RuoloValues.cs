/*
 * Role inheritance states, numbered from 1, so the zero default matches no member.
 */
namespace JoinWebUI.Models
{
    public enum RuoloValues
    {
        Inherited = 1,
        Inheritable = 2,
        NotInheritable = 3,
    }

}
