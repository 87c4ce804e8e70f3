/*
 * Declares a service class holding only a parameterless constructor.
 */
namespace MasterData.Interface.Inbound.AppServices
{
    public class OfferAppService
    {
        public OfferAppService() { }
    }
}
