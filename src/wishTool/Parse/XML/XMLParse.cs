/*
 * Checks whether a string is well-formed XML by trying to load it into an XmlDocument.
 */
namespace wishTool.Parse.XML
{
    public static class XmlParse
    {

        /// <param name="xmlContent">xml格式的字符串</param>
        public static void xmlParse(string xmlContent)
        {

        }
        /// <param name="xmlContent">想要解析的xml格式字符串</param>
        /// <returns></returns>
        public static bool checkXMLFormat(string xmlContent)
        {
            try
            {
                new System.Xml.XmlDocument().LoadXml(xmlContent);
                return true;
            }
            catch (System.Xml.XmlException)
            {
                // Only XmlException counts as malformed input here; any other exception from
                // LoadXml still propagates.
                return false;
            }
        }
    }
}
