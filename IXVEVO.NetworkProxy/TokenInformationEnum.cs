/*
 * Token information classes counted from TokenUser = 1, each member one higher, so TokenSessionId
 * is 12 and TokenOrigin is 17, matching the Win32 numbering.
 */
namespace IXVEVO.NetworkProxy
{
    enum TokenInformationEnum
    {
        TokenUser = 1,
        TokenGroups,
        TokenPrivileges,
        TokenOwner,
        TokenPrimaryGroup,
        TokenDefaultDacl,
        TokenSource,
        TokenType,
        TokenImpersonationLevel,
        TokenStatistics,
        TokenRestrictedSids,
        TokenSessionId,
        TokenGroupsAndPrivileges,
        TokenSessionReference,
        TokenSandBoxInert,
        TokenAuditPolicy,
        TokenOrigin,
    }
}
