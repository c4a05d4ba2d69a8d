/*
 * An int-backed enum of ten values, numbered 0 to 9 in the order listed.
 */
namespace BPM.Client
{
    public enum SIDType
    {
        Account,
        Role,
        RoleSchema,
        Group,
        OU,
        Script,
        Company,
        Office,
        UserTag,
        ResourceRole
    }
}
