/*
 * Maps the inactive and active states to stored values 0 and 1.
 */
namespace MasterData.Data.Enums
{
    public enum Status
    {
        InActive = 0,
        Active = 1
    }
}
