/*
 * Names four link kinds, valued zero through three in declared order.
 */
namespace Galtarix.SellaLixMobile.Enums
{
    public enum LinkTypes
    {
        PrivacyPolicy,
        TermsOfUse,
        SupportPortal,
        Documentation
    }
}
