/*
 * Type selector for OzCalendarDay with a type-choice form prompt.
 */
namespace Ozeki;

[OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
public class OzTypeSelector_SpecialDay : OzTypeSelector_Reg<OzCalendarDay>
{
}
