/*
 * Builds the MAPI proptag schema name for a tag, ending in 0x and eight uppercase hex digits; a
 * tag value of 0x1F ends in 0x0000001F.
 */
namespace VelreLia.AddIn.Express.Model
{
    public static class MAPIHelper
    {
        public static string SchemaName(this MAPI.PropTags prop)
        {
            return $"http://schemas.microsoft.com/mapi/proptag/0x{(uint) prop:X8}";
        }
    }
}
