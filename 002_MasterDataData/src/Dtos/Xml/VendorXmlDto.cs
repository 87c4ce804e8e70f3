namespace MasterData.Data.Dtos.Xml
{
    /// <summary>
    /// The Vendor element of a vendor master message. MerchantContacts keeps every element it
    /// holds: one contact binds as an object, several as an array.
    /// </summary>
    public class VendorXmlDto
    {
        public string MerchantCode { get; set; }
        public string MerchantName { get; set; }
        public string CompanyName { get; set; }
        public string MerchantDescription { get; set; }
        public string PhoneNumber { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string BankOwner { get; set; }
        public string BankName { get; set; }
        public string BankNumber { get; set; }
        public string BankBranch { get; set; }
        public string TaxCode { get; set; }
        public string MerchantStatus { get; set; }
        public string MerchantType { get; set; }
        public string ParentMerchantId { get; set; }
        public string MerchantAddress { get; set; }
        public string DOCNO { get; set; }
        public object MerchantContacts { get; set; }
    }

    /// <summary>
    /// The Vendor element of a message with several MerchantContacts.
    /// </summary>
    public class VendorXmlDto2 : VendorXmlDto
    {
    }
}
