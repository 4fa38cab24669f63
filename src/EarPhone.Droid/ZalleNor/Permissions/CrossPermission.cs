/*
 * Lists two permission kinds, recording and location, as enum values.
 */
namespace ZalleNor.Permissions
{
    public enum CrossPermission
    {
        Recording,                     
        Location                       
    }
}
