/*
 * Binds one online assortment element. Its member names match InAssortmentOnline exactly, so a
 * copy maps name to name, and the dates and times stay text.
 */
namespace MasterData.Data.Entities.Dtos
{
    public class AssortOnlineXmlDto
    {
        public string StoreNumber { get; set; }
        public string PrroductID { get; set; }
        public string Applicability { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
        public string Desc1 { get; set; }
        public string IntegInsDate { get; set; }
        public string IntegInsTime { get; set; }
        public string VMStatus { get; set; }
    }
}
